/*
 * Applies a member's departure to a posse group model and, on the device whose player sent it,
 * saves that group. The command's Time becomes the modification time when none was set, and the
 * leave result is stored in Error for the caller.
 */
namespace WestModel
{
	public class LeavePosseCommand : BaseModel.GroupCommandBase
	{
		public LeavePosseCommand ()
		{
			
		}

        public string LeaverId { get; set; }
        public string Notification { get; set; }
        public string LeaverNotification { get; set; }
        public long ModificationTime { get; set; }
		public PosseLeaveType LeaveType { get; set; }

		public override BaseModel.GroupCommandBase Execute (BaseModel.ModelManager manager)
		{
			PosseModel posse = (PosseModel)manager.GetGroupModel(GroupId);
			// Zero means unset, so the command's own Time stamps the change.
			if (this.ModificationTime == 0)
			{
				this.ModificationTime = Time;
			}
			
			DrillModelManager dmm = manager as DrillModelManager;
			int error = posse.LeavePosse(this.SenderId, this.LeaverId, this.Notification, this.ModificationTime);
			// Saving happens only on success, only when a server service exists, and only when the
			// local player is the sender.
			if (error == (int)DrillModelResult.OK && dmm.ServerService != null && dmm.Player.HashedId == this.SenderId)
			{
				dmm.ServerService.SaveGroupModel(posse.Id);
			}

			Error = error;
			return this;
		}
	}
}
