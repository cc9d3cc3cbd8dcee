/*
 * Attacks the map tile at X, Y for the local player, first spending diamonds through the base
 * class when needed and stopping with that result if spending fails. After a successful attack the
 * diamond use is reported. Attacking a raid site also sends raid_site_attack analytics describing
 * the raid's state, module count and livestock reward.
 */
namespace WestModel
{
  using BaseModel;
  using System.Collections.Generic;

  public class AttackCommand : ConsumeCurrencyCommand
  {
    public AttackCommand() : base()
    {
    }

    public AttackCommand(MapModel map) : base(map)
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
     
      // The map is taken from dmm.Player rather than looked up by ModelId.
      MapModel map = dmm.Player.Map;
      result = map.Attack(this.X, this.Y);

      if (result == DrillModelResult.OK)
      {
        this.ReportDiamondsIfUsed(dmm, "Attack");

        MapTile tile = map.GetTile(X, Y);

        // entry analytics for raids
        if (dmm.Analytics != null && tile.TileType == MapTileType.RaidSite)
        {
          PlayerModel player = dmm.Player;
          Dictionary<string, string> parameters = new Dictionary<string, string>();
          parameters.Add("player_xp_level", player.Level.ToString());
          parameters.Add("wanted_score", player.Score.ToString());
          parameters.Add("raid_state", tile.RaidSiteInfo.RaidState.ToString());
          parameters.Add("module_base", tile.RaidSiteInfo.ModuleIds.Count.ToString());
          // Only the column for the reward type gets the amount, so a raid paying 5 horses reports
          // cows_reward 0 and horses_reward 5.
          parameters.Add("cows_reward", tile.RaidSiteInfo.RewardType == LivestockType.Cow ?  tile.RaidSiteInfo.RewardAmount.ToString() : "0" );
          parameters.Add("horses_reward", tile.RaidSiteInfo.RewardType == LivestockType.Horse ? tile.RaidSiteInfo.RewardAmount.ToString() : "0");
          
          dmm.Analytics.CreateEvent("raid_site_attack", parameters);
        }
      }

      return new DrillModelCommandRespond(this, result);
    }
  }
}
