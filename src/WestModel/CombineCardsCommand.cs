/*
 * Merges cards identified by CardId in the troops model found by ModelId, after spending diamonds
 * through the base class when needed; failed spending returns early. On success, the card's
 * economy data and its combined card describe the merge for virtual-goods reporting, naming the
 * card and its rank before and after, and the diamond use is reported.
 */
namespace WestModel
{
  using BaseModel;

  public class CombineCardsCommand : ConsumeCurrencyCommand
  {
    public CombineCardsCommand() : base()
    {
    }

    public CombineCardsCommand(DrillModelObject model) : base(model)
    {
    }

    public string CardId
    {
      get; set;
    }

    public override IModelCommandRespond Execute(ModelManager manager)
    {
      DrillModelManager dmm = manager as DrillModelManager;

      DrillModelResult result = this.UseDiamondsIfNeeded(dmm);

      if (result != DrillModelResult.OK)
      {
        return new DrillModelCommandRespond(this, result);
      }

      TroopsModel troops = manager.GetModel(this.ModelId) as TroopsModel;
      result = troops.CombineCards(this.CardId);

      if (result == DrillModelResult.OK)
      {
        CardData cardData = dmm.GameEconomyData.GetCardData(this.CardId);
        CardData combinedCardData = dmm.Player.Troops.GetCombinedCard(cardData);

        ReportVirtualGoods(dmm, "Merge " + cardData.Name + " from " + cardData.Rank + " to " + combinedCardData.Rank);

        ReportDiamondsIfUsed(dmm, "Merge " + cardData.Name);
      }

      return new DrillModelCommandRespond(this, result);
    }
  }
}
