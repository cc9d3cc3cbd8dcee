/*
 * Removes a member from a posse through BanPosseMember on behalf of the sender. When the call
 * returns 0, the local player issued it and a server service exists, it asks that service to save
 * the posse.
 */
namespace WestModel
{
  using BaseModel;

  public class BanPosseMemberCommand : GroupCommandBase
  {
    public string MemberId
    {
      get; set;
    }

    public string LeaverNotification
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

      // An unset ModificationTime falls back to the command's Time.
      if (this.ModificationTime == 0)
      {
        this.ModificationTime = this.Time;
      }

      int result = posse.BanPosseMember(this.SenderId, this.MemberId, this.Notification, ModificationTime);
      
      if (result == 0 && dmm.ServerService != null 
        && dmm.Player.HashedId == this.SenderId)
      {
        dmm.ServerService.SaveGroupModel(posse.Id);
      }

      return this;
    }
  }
}
