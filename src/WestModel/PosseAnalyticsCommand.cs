/*
 * Sends an analytics event named by EventName on behalf of the local player, tagged with level,
 * score and posse id. The event is skipped when analytics is absent, the player has no posse id,
 * or the name is empty. The command returns OK either way.
 */
using BaseModel;
using System;
using System.Collections.Generic;

namespace WestModel
{
	public class PosseAnalyticsCommand : ModelCommand
	{
		public PosseAnalyticsCommand ()
		{
			
		}


		public string EventName { get; set; }
		public override IModelCommandRespond Execute (ModelManager manager)
		{
			DrillModelManager dmm = manager as DrillModelManager;
			PlayerModel player = dmm.Player;
			if (dmm.Analytics != null && !String.IsNullOrEmpty(player.GetPosseId()) && !string.IsNullOrEmpty(EventName))
			{
				Dictionary<string, string> analytics = new Dictionary<string, string>();
				analytics.Add("player_xp_level", player.Level.ToString());
				analytics.Add("wanted_score", player.Score.ToString());
				analytics.Add("posse_id", player.GetPosseId());
				dmm.Analytics.CreateEvent(this.EventName, analytics);
			}

			return new DrillModelCommandRespond (this, DrillModelResult.OK);
		}
	}
}
