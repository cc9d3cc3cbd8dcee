/*
 * Marks a posse member's latest state change as seen by copying State into PreviousState, after
 * sending analytics for the local player's own transitions. The posse is looked up by GroupId and
 * the member by SenderId. A missing posse logs an error and returns the command, while a missing
 * member logs a warning and returns null. The posse is saved only when the sender is the local
 * player and a server service exists.
 */
namespace WestModel
{
  using BaseModel;
  using System.Collections.Generic;

  public class AcknowledgeStateChangePosseCommand : GroupCommandBase
  {
    public override GroupCommandBase Execute(ModelManager manager)
    {
      PosseModel posse = (PosseModel)manager.GetGroupModel(this.GroupId);
      DrillModelManager dmm = manager as DrillModelManager;

      if (posse == null)
      {
        dmm.Debug.LogError("No group model found for player: " + dmm.Player.HashedId + " groupId: " + this.GroupId);
        return this;
      }

      PosseMemberInfo member =  posse.GetMember(this.SenderId);

      if (member == null)
      {
        dmm.Debug.LogWarning("AcknowledgeStateChangePosseCommand player " + this.SenderId + " not in posse " + posse.Id);
        return null;
      }

      // only analysts player posses
      if (member != null && dmm.Analytics != null && this.SenderId == dmm.Player.HashedId)
      {
        // Analytics fire for just two transitions. PendingRequest to Normal sends both
        // join_request_accepted and posse_joined, and Normal to PendingInvite sends
        // join_invite_received; any other change is acknowledged without an event.
        if (member.State != member.PreviousState)
        {          
          if ( (member.State == PosseMemberState.Normal && member.PreviousState == PosseMemberState.PendingRequest) ||
              (member.State == PosseMemberState.PendingInvite && member.PreviousState == PosseMemberState.Normal ))
          {
            PlayerModel player = dmm.Player;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("player_xp_level", player.Level.ToString());
            parameters.Add("wanted_score", player.Score.ToString());
            parameters.Add("posse_id", player.GetPosseId());

            if (member.State == PosseMemberState.Normal)
            {
              dmm.Analytics.CreateEvent("join_request_accepted", parameters);
              dmm.Analytics.CreateEvent("posse_joined", parameters);
            }
            else if (member.State == PosseMemberState.PendingInvite)
            {
              dmm.Analytics.CreateEvent("join_invite_received", parameters);
            }
          }        
        }
      }

      // This runs whether or not analytics fired, so acknowledging again finds State equal to
      // PreviousState and sends no second event.
      member.PreviousState = member.State;

      if (SenderId == dmm.Player.HashedId && dmm.ServerService != null)
      {
        dmm.ServerService.SaveGroupModel(posse.Id);
      }
        
      return this;
    }
  }
}
