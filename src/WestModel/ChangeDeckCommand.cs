/*
 * Changes a recruit's deck to DeckName, optionally instantly, after spending diamonds through the
 * base class when needed. If spending fails, that result is returned and the deck is untouched.
 * The recruit is looked up by ModelId, and virtual goods and diamond use are reported only when
 * ChangeDeck succeeds.
 */
namespace WestModel
{
  using BaseModel;

  public class ChangeDeckCommand : ConsumeCurrencyCommand
  {
    public ChangeDeckCommand() : base()
    {
    }

    public ChangeDeckCommand(RecruitModel recruit) : base(recruit)
    {
    }

    public DeckName DeckName { get; set; }
    public bool IsInstant { get; set; }

    public override IModelCommandRespond Execute(ModelManager manager)
    {
      DrillModelManager dmm = manager as DrillModelManager;
      DrillModelResult result = this.UseDiamondsIfNeeded(dmm);

      if (result != DrillModelResult.OK)
      {
        return new DrillModelCommandRespond(this, result);
      }

      RecruitModel recruit = manager.GetModel<RecruitModel>(ModelId);
      DrillModelResult changeDeckResult = recruit.ChangeDeck(this.DeckName, this.IsInstant);

      if (changeDeckResult == DrillModelResult.OK)
      {
        ReportVirtualGoods(dmm, "Deck Change");

        // this analytics should be called after changing of the deck was completed
        this.ReportDiamondsIfUsed(dmm, "Deck change: " + this.DeckName);
      }

      return new DrillModelCommandRespond(this, changeDeckResult);
    }
  }
}
