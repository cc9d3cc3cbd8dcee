/*
 * Buys a booster for the local player. The booster's economy data must have a nonzero price,
 * diamonds are spent through the base class when needed, and virtual goods and diamond use are
 * reported only after a successful BuyBooster.
 */
namespace WestModel
{
  using BaseModel;

  public class BuyBoosterCommand : ConsumeCurrencyCommand
  {
    public BuyBoosterCommand() : base()
    {
    }

    public BuyBoosterCommand(PlayerModel player) : base(player)
    {
    }

    public BoosterType BoosterId
    {
      get;
      set;
    }

    /// <summary>
    /// Assigned at the start of Execute, so it holds the manager from the latest Execute call.
    /// </summary>
    private DrillModelManager dmm;

    public override IModelCommandRespond Execute(ModelManager manager)
    {
      dmm = manager as DrillModelManager;

      var boosterData = dmm.GameEconomyData.GetBoosterData(BoosterId);
        
      // A zero price is treated as not purchasable and returns Error before any diamonds are
      // spent.
      if (boosterData.Price == 0)
      {
        return new DrillModelCommandRespond(this, DrillModelResult.Error);
      }

      DrillModelResult result = this.UseDiamondsIfNeeded(dmm);
      
      if (result != DrillModelResult.OK)
      {
        return new DrillModelCommandRespond(this, result);
      }
              
      result = dmm.Player.BuyBooster(this.BoosterId);

      if (result == DrillModelResult.OK)
      {
        ReportVirtualGoods(dmm, "Buy " + BoosterId + " from Booster Shop");

        this.ReportDiamondsIfUsed(dmm, "Buy booster " + BoosterId);
      }

      return new DrillModelCommandRespond(this, result);
    }
  }
}
