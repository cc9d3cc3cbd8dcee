/*
 * Reports the scouting of a raid site to analytics without changing any model. The tile at X and Y
 * is read from the local player's own map, not from the model named by ModelId. Only raid-site
 * tiles produce an event, and the command returns OK for every tile.
 */
using System.Collections.Generic;
using BaseModel;

namespace WestModel
{
	public class ScoutCommand : ModelCommand
	{
		public ScoutCommand ()
		{
			
		}

		public ScoutCommand (MapModel map) : base(map)
		{
			
		}

        public int X { get; set; }
        public int Y { get; set; }
                
        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager dmm = manager as DrillModelManager;
            MapModel map = dmm.Player.Map;            
            MapTile target = map.GetTile(X, Y);
            // Other tile types are skipped, so scouting them still succeeds without an event.
            if (target.TileType == MapTileType.RaidSite)
            {
                if (dmm.Analytics != null)
                {
                    PlayerModel player = dmm.Player;
                    Dictionary<string, string> analytics = new Dictionary<string, string>();
                    analytics.Add("player_xp_level", player.Level.ToString());
                    analytics.Add("wanted_score", player.Score.ToString());
                    analytics.Add("raid_state", target.RaidSiteInfo.RaidState.ToString());
                    // The count of module ids on the site is sent as module_base.
                    analytics.Add("module_base", target.RaidSiteInfo.ModuleIds.Count.ToString());
                    // The reward amount goes to the column matching the reward type, and the other
                    // column gets 0; for example, a Horse reward of 5 gives cows_reward 0 and
                    // horses_reward 5.
                    analytics.Add("cows_reward", target.RaidSiteInfo.RewardType == LivestockType.Cow ? target.RaidSiteInfo.RewardAmount.ToString() : "0");
                    analytics.Add("horses_reward", target.RaidSiteInfo.RewardType == LivestockType.Horse ? target.RaidSiteInfo.RewardAmount.ToString() : "0");
                    dmm.Analytics.CreateEvent("raid_site_scout", analytics);
                }
            }
            
            return new DrillModelCommandRespond(this, DrillModelResult.OK);
        }
	}
}
