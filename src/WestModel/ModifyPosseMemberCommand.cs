/*
 * Changes a posse member's role: the promotion or demotion is first reported to analytics, and the
 * change is then applied to the posse. The event name compares the member's current role with the
 * requested one, so it is chosen before ModifyPosseMember runs, while the old role is still
 * readable. A success on the sender's own device saves the group.
 */
using System;
using System.Collections.Generic;

namespace WestModel
{
	public class ModifyPosseMemberCommand : BaseModel.GroupCommandBase
	{
		public ModifyPosseMemberCommand ()
		{
			
		}

        public string MemberId { get; set; }
        public PosseMemberRole Role { get; set; }
        public string Notification { get; set; }
        public long ModificationTime { get; set; }

        public override BaseModel.GroupCommandBase Execute(BaseModel.ModelManager manager)
        {
            PosseModel posse = (PosseModel)manager.GetGroupModel(GroupId);
            DrillModelManager dmm = manager as DrillModelManager;
            if (this.ModificationTime == 0)
            {
                this.ModificationTime = Time;
            }

            PosseMemberInfo memberInfo = posse.GetMember(MemberId);

            // No event is sent when analytics is absent, the member is not found, or the role is
            // unchanged.
            if (dmm.Analytics != null && memberInfo != null && memberInfo.Role != Role)
            {
                string eventName = string.Empty;
                // From Member, every other role counts as a promotion named after it; for example,
                // a Role of Deputy gives posse_promoted_deputy.
                if (memberInfo.Role == PosseMemberRole.Member)
                {
                    eventName = "posse_promoted_" + Role.ToString().ToLower();
                }
                else if (memberInfo.Role == PosseMemberRole.Deputy)
                {
                    // From Deputy, only Member is a demotion; any other role is a promotion.
                    if (Role == PosseMemberRole.Member)
                    {
                        eventName = "posse_demoted";
                    }
                    else
                    {
                        eventName = "posse_promoted_" + Role.ToString().ToLower();
                    }
                }
                else if (memberInfo.Role == PosseMemberRole.CoLeader)
                {
                    // From CoLeader, only Leader is a promotion; any other role is a demotion.
                    if (Role == PosseMemberRole.Leader)
                    {
                        eventName = "posse_promoted_" + Role.ToString().ToLower();
                    }
                    else
                    {
                        eventName = "posse_demoted";
                    }
                }
                else if (memberInfo.Role == PosseMemberRole.Leader)
                {
                    // From Leader, every change is a demotion. A current role not listed above
                    // leaves the name empty and sends nothing.
                    eventName = "posse_demoted";
                }

                if (!string.IsNullOrEmpty(eventName))
                {
                    // The event carries the local player's level and score, not the member's.
                    PlayerModel player = dmm.Player;
                    Dictionary<string, string> analytics = new Dictionary<string, string>();
                    analytics.Add("player_xp_level", player.Level.ToString());
                    analytics.Add("wanted_score", player.Score.ToString());
                    analytics.Add("posse_id", GroupId);
                    dmm.Analytics.CreateEvent(eventName, analytics);
                }
            }


            int error = posse.ModifyPosseMember(this.SenderId, this.Role, MemberId, this.Notification, this.ModificationTime);
            // Saving happens only on success, with a server service, on the sender's own device.
            if (error == (int)DrillModelResult.OK && dmm.ServerService != null && dmm.Player.HashedId == this.SenderId)
            {
                dmm.ServerService.SaveGroupModel(posse.Id);
            }
            return this;
        }
    }
}
