/*
 * Reports to analytics how the local player left a posse or was removed from one; it changes no
 * model state. The leave type maps to an event name, and only when MemberId matches the local
 * player is the event sent, tagged with level, score and posse id.
 */
using System;
using System.Collections.Generic;

namespace WestModel
{
	public class LeftPosseCommand : BaseModel.GroupCommandBase
	{
		public LeftPosseCommand ()
		{
		
		}

        public string MemberId { get; set; }
        public string Reason { get; set; }
		public PosseLeaveType LeaveType { get; set; }

		public override BaseModel.GroupCommandBase Execute (BaseModel.ModelManager manager)
		{
			DrillModelManager dmm = manager as DrillModelManager;

			PlayerModel player = dmm.Player;
			if (dmm.Analytics != null && this.MemberId == player.HashedId)
			{
				// Chained conditionals pick the name for the matching leave type; a type not
				// listed leaves the name empty, and no event is sent.
				string eventName = this.LeaveType == PosseLeaveType.Kick ? "posse_kicked" : string.Empty;
				eventName = this.LeaveType == PosseLeaveType.RejectInvite ? "join_invite_rejected" : eventName;
				eventName = this.LeaveType == PosseLeaveType.MemberLeave ? "posse_left" : eventName;
				eventName = this.LeaveType == PosseLeaveType.Ban ? "posse_banned" : eventName;
				eventName = this.LeaveType == PosseLeaveType.RejectRequest ? "join_request_rejected" : eventName;
				if (!String.IsNullOrEmpty(eventName))
				{
					Dictionary<string, string> analytics = new Dictionary<string, string>();
					analytics.Add("player_xp_level", player.Level.ToString());
					analytics.Add("wanted_score", player.Score.ToString());
					analytics.Add("posse_id", this.GroupId);
					dmm.Analytics.CreateEvent(eventName, analytics);
				}
			}

			return this;
		}
	}
}
