/*
 * Buys a building of BuildingType at GridPosition for the local player after spending diamonds
 * through the base class when needed. While BuyBuilding runs, the command listens to the town's
 * Changed event, so a new building triggers a building-built push notification using
 * MessageTranslations. The handler reaches the manager through the dmm field set at the start of
 * Execute.
 */
namespace WestModel
{
  using BaseModel;
  using System.Collections.Generic;

  public class BuyBuildingCommand : ConsumeCurrencyCommand
  {
    public BuyBuildingCommand() : base()
    {
    }

    public BuyBuildingCommand(PlayerModel player) : base(player)
    {
    }

    public BuildingType BuildingType
    {
      get;
      set; 
    }

    public GridPosition GridPosition
    {
      get; 
      set; 
    }

    private DrillModelManager dmm;

    public Dictionary<string, string> MessageTranslations
    {
      get;
      set;
    }

    public override IModelCommandRespond Execute(ModelManager manager)
    {
      dmm = manager as DrillModelManager;

      DrillModelResult result = this.UseDiamondsIfNeeded(dmm);

      if (result != DrillModelResult.OK)
      {
        return new DrillModelCommandRespond(this, result);
      }

      // Subscribing only around BuyBuilding limits notifications to town changes made during this
      // purchase.
      dmm.Player.Town.Changed += this.OnTownChange;

      result = dmm.Player.BuyBuilding(this.BuildingType, this.GridPosition);

      dmm.Player.Town.Changed -= this.OnTownChange;

      if (result == DrillModelResult.OK)
      {
        ReportVirtualGoods(dmm, "Buy " + BuildingType + " from Build Menu");

        this.ReportDiamondsIfUsed(dmm, this.BuildingType + " buy");
      }

      return new DrillModelCommandRespond(this, result);
    }

    private void OnTownChange(ModelObject model, string changed, object args)
    {
      // Only changes named buildings are handled. args is cast with as, so a value that is not a
      // BuildingModel arrives as null.
      if (changed == "buildings")
      {
        BuildingModel buildingModel = args as BuildingModel;        
        dmm.PushNotificationHelper.NotifyBuildingBuilt(this.MessageTranslations, buildingModel);
      }
    }
  }
}
