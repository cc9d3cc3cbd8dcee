/*
 * Asks the server to disband a posse, returning NoPosse when the group model is not loaded
 * locally. The disband call and its posse_disbanded analytics event both happen only when a server
 * service exists; without one, the command returns OK having done nothing.
 */
using BaseModel;
using System.Collections.Generic;

namespace WestModel
{
	public class RequestDisbandPosseCommand : ModelCommand
	{
		public RequestDisbandPosseCommand ()
		{
			
		}

		public string PosseId { get; set; }

		public JsonCommand Command { get; set; }

		public override IModelCommandRespond Execute (ModelManager manager)
		{
			DrillModelManager dmm = manager as DrillModelManager;
			if (dmm.GetGroupModel(this.PosseId) == null)
			{
				return new DrillModelCommandRespond (this, DrillModelResult.NoPosse);
			}

			if (dmm.ServerService != null)
			{
				dmm.ServerService.DisbandGroup(this.PosseId, this.Command);
				if (dmm.Analytics != null)
				{
					PlayerModel player = dmm.Player;
					Dictionary<string, string> analytics = new Dictionary<string, string>();
					analytics.Add("player_xp_level", player.Level.ToString());
					analytics.Add("wanted_score", player.Score.ToString());
					analytics.Add("posse_id", this.PosseId);
					dmm.Analytics.CreateEvent("posse_disbanded", analytics);
				}
			}

			return new DrillModelCommandRespond (this, DrillModelResult.OK);
		}
	}
}
