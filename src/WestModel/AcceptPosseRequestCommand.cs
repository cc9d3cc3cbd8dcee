/*
 * Applies one posse member's acceptance of another player's join request to the shared posse
 * model, and when AcceptRequestToJoin returns 0, the local player sent the command and a server
 * service exists, asks that service to save the posse.
 */
namespace WestModel
{
  using BaseModel;

  public class AcceptPosseRequestCommand : GroupCommandBase
  {
    public string MemberId 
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
      DrillModelManager dmm = manager as DrillModelManager;

      // An unset ModificationTime is replaced by the command's own Time before the stamp is passed
      // to the posse.
      if (this.ModificationTime == 0)
      {
        this.ModificationTime = this.Time;
      }

      int result = posse.AcceptRequestToJoin(this.SenderId, this.MemberId, this.Notification, ModificationTime);

      if (result == 0 && dmm.ServerService != null 
        && dmm.Player.HashedId == this.SenderId)
      {
        dmm.ServerService.SaveGroupModel(posse.Id);
      }

      return this;
    }
  }
}
