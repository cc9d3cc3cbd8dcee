/*
 * Applies a client's acceptance of a personal posse invitation to the posse model looked up by
 * GroupId. When the posse model reports success, a server service is present and the sender is
 * this manager's own player, it saves the posse and records analytics events.
 */
namespace WestModel
{
    // Client sends this command to accept a personal invitation to a posse
    public class AcceptPosseInviteCommand : BaseModel.GroupCommandBase
	{
		public AcceptPosseInviteCommand()
		{
		}

		// attributes \\

		public string Notification
		{
			get; set;
		}
		
		public long ModificationTime
		{
			get; set;
		}
		
		public override BaseModel.GroupCommandBase Execute( BaseModel.ModelManager manager )
		{
			PosseModel posseModel = (PosseModel) manager.GetGroupModel( GroupId );
            DrillModelManager dMM = manager as DrillModelManager;
            // A ModificationTime left at zero is replaced by the command's Time before it is
            // passed to the posse model.
            if ( ModificationTime == 0 ) ModificationTime = Time;
            int accepted = posseModel.AcceptInviteToJoin( SenderId, Notification, ModificationTime );

            // A result of 0 from AcceptInviteToJoin is the success case, and only then are the
            // save and analytics considered.
            if ( accepted == 0 && dMM.ServerService != null && dMM.Player.HashedId == SenderId )
            {
            //  the posse member list is updated,
                dMM.ServerService.SaveGroupModel( posseModel.Id );
                if ( dMM.Analytics != null )
                {
                    PlayerModel player = dMM.Player;
                    // Both analytics events are sent with the same dictionary of player level,
                    // wanted score and posse id.
                    var data = new System.Collections.Generic.Dictionary<string, string>();
                    data.Add( "player_xp_level", player.Level.ToString() );
                    data.Add( "wanted_score", player.Score.ToString() );
                    data.Add( "posse_id", GroupId );
                    dMM.Analytics.CreateEvent( "join_invite_accepted", data );
                    dMM.Analytics.CreateEvent( "posse_joined", data );
                }
            }
            return this;
		}
	}
}
