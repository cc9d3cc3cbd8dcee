/*
 * Applies a join to a posse through JoinPosse, using the joiner's id, name and level carried by
 * the command, then records analytics and saves the posse for the local player. The int result
 * from JoinPosse is copied into Error so the caller can see a failed join, though the command
 * itself is still returned.
 */
namespace WestModel
{
  using System.Collections.Generic;
  using BaseModel;
  using WestModel;

  public class AddMemberToPosseCommand : GroupCommandBase
  {
    public string JoinerName
    {
      get; set;
    }

    public int JoinerLevel
    {
      get; set;
    }

    public string JoinerId
    {
      get; set;
    }

    public string Notification
    {
      get; set;
    }

    public long ModificationTime
    {
      get; set;
    }

    public override GroupCommandBase Execute(ModelManager manager)
    {
      PosseModel posse = (PosseModel)manager.GetGroupModel(this.GroupId);

      // An unset ModificationTime takes the command's Time so the posse receives a stamp.
      if (this.ModificationTime == 0)
      {
        this.ModificationTime = this.Time;
      }

      DrillModelManager dmm = manager as DrillModelManager;
      int result = posse.JoinPosse(this.SenderId, this.JoinerId, this.JoinerName, this.JoinerLevel, this.Notification, ModificationTime);


      // analysis only for "self" choices   
      if (result == 0 && dmm.Analytics != null)
      {
        if (this.SenderId == dmm.Player.HashedId)
        {
          // event name
          string eventName = posse.JoinType == PosseJoinType.Open ? "posse_joined" : string.Empty;
          eventName = posse.JoinType == PosseJoinType.Request ? "join_request_sent" : eventName;

          if (string.IsNullOrEmpty(eventName) == false)
          {
            PlayerModel player = dmm.Player;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("player_xp_level", player.Level.ToString());
            parameters.Add("wanted_score", player.Score.ToString());
            parameters.Add("posse_id", this.GroupId);

            dmm.Analytics.CreateEvent(eventName, parameters);
          }
        }
      }

      // This save does not depend on result, so the local player's posse is saved after any join
      // attempt.
      if (dmm.ServerService != null 
        && dmm.Player.HashedId == this.SenderId)
      {
        dmm.ServerService.SaveGroupModel(posse.Id);
      }

      this.Error = result;
      return this;
    }
  }
}
