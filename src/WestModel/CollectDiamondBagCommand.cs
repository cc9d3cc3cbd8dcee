/*
 * Collects the diamond bag on the map tile at X, Y and reports the collection to analytics with
 * both the tile's listed amount and the diamonds actually gained.
 */
namespace WestModel
{
  using BaseModel;
  using System.Collections.Generic;

  public class CollectDiamondBagCommand : ModelCommand
  {
    public CollectDiamondBagCommand() : base()
    {
    }

    public CollectDiamondBagCommand(MapModel map) : base(map)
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
      MapModel model = manager.GetModel<MapModel>(ModelId);

      // Both counts are read before CollectDiamondBag. Amount_of_diamonds is the change in the
      // player's balance, so going from 120 to 150 diamonds reports 30. The event is sent whatever
      // the collect's result.
      int diamondCount = dmm.Player.Diamonds.Value;
      int tileDiamondAmount = model.GetTile(X, Y).DiamondAmount;
      DrillModelResult result = model.CollectDiamondBag(this.X, this.Y);

      if (dmm.Analytics != null)
      {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("Tile_diamond_amount", tileDiamondAmount.ToString());
        parameters.Add("Player_xp_level", dmm.Player.Level.ToString());
        parameters.Add("Courthouse_level", dmm.Player.Town.GetBuilding(BuildingType.Courthouse).Level.ToString() );
        parameters.Add("Amount_of_diamonds", (dmm.Player.Diamonds.Value - diamondCount).ToString());
        dmm.Analytics.CreateEvent("collect_diamonds_from_map", parameters);
      }

      return new DrillModelCommandRespond(this, result);
    }
  }
}
