/*
 * Passes the requested Level to PosseModel.ModifyPosseMemberLevel, stamping the change with the
 * command's Time when no modification time was supplied. After a success, the device whose player
 * sent the command asks the server service to save the group. Failures, and devices of other
 * players, save nothing.
 */
namespace WestModel
{
    public class ModifyPosseMemberLevelCommand : BaseModel.GroupCommandBase
    {
        public ModifyPosseMemberLevelCommand()
        {
        }

        public int Level { get; set; }
        public string Notification { get; set; }
        public long ModificationTime { get; set; }

        public override BaseModel.GroupCommandBase Execute(BaseModel.ModelManager manager)
        {
            PosseModel posse = (PosseModel)manager.GetGroupModel(GroupId);
            DrillModelManager dmm = manager as DrillModelManager;
            if (ModificationTime == 0)
            {
                ModificationTime = Time;
            }

            int error = posse.ModifyPosseMemberLevel(this.SenderId, this.Level, this.Notification, this.ModificationTime);
            if (error == (int)DrillModelResult.OK && dmm.ServerService != null && dmm.Player.HashedId == this.SenderId)
            {
                dmm.ServerService.SaveGroupModel(posse.Id);
            }
            return this;
        }
    }
}
