/*
 * Connects the railroad at map tile X, Y after spending diamonds through the base class when
 * needed, returning early if spending fails. On success it reports diamond use labelled with the
 * tile's distance from the railroad root. It also sends rail_node_purchase analytics with the
 * player's level, score, steel price and PonyExpress building level.
 */
namespace WestModel
{
  using BaseModel;
  using System.Collections.Generic;

  public class ConnectRailroadCommand : ConsumeCurrencyCommand
  {
    public ConnectRailroadCommand() : base()
    {
    }

    public ConnectRailroadCommand(MapModel map) : base(map)
    {
    }

    public int X
    {
      get; set;
    }

    public int Y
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

      MapModel map = manager.GetModel<MapModel>(ModelId);

      result = map.ConnectRailroad(this.X, this.Y);

      if (result == DrillModelResult.OK)
      {
        int steps = map.Railroad.GetDistanceFromRoot(this.X, this.Y);

        // this analytics should be called after connection was made succesfully
        ReportDiamondsIfUsed(dmm, "Railroad connect " + steps.ToString());

        if (dmm.Analytics != null)
        {
          PlayerModel player = dmm.Player;          
          BuildingModel building = player.Town.GetBuilding(BuildingType.PonyExpress);
          // A town without a PonyExpress building reports level 0 instead of reading Level from a
          // null building.
          int ponyExpressLevel = building != null ? building.Level : 0;

          Dictionary<string, string> parameters = new Dictionary<string, string>();
          parameters.Add("player_xp_level", player.Level.ToString());
          parameters.Add("wanted_score", player.Score.ToString());
          parameters.Add("price_in_steel", this.CostSteel.ToString());
          parameters.Add("pony_express_level", ponyExpressLevel.ToString());

          dmm.Analytics.CreateEvent("rail_node_purchase", parameters);
        }
      }

      return new DrillModelCommandRespond(this, result);
    }
  }
}
