/*
 * Applies edits to a posse's description, join type, name, required level and notification,
 * passing the member limit from the game economy data along with them. The change is stamped with
 * the command's Time when no modification time was given.
 */
namespace WestModel
{
	public class ModifyPosseCommand : BaseModel.GroupCommandBase
	{
		public ModifyPosseCommand ()
		{
			
		}

        public string Description { get; set; }
        public PosseJoinType JoinType { get; set; }
        public string PosseName { get; set; }
        public int LevelRequired { get; set; }
        public string Notification { get; set; }
        public long ModificationTime { get; set; }

		public override BaseModel.GroupCommandBase Execute (BaseModel.ModelManager manager)
		{
			PosseModel posse = (PosseModel)manager.GetGroupModel(GroupId);
			DrillModelManager dmm = manager as DrillModelManager;
			if (this.ModificationTime == 0)
			{
				this.ModificationTime = Time;
			}

            int maxMembers = dmm.GameEconomyData.MaxMembersInPosse;
            int error = posse.ModifyPosse(dmm, this.SenderId, this.Description, this.JoinType, maxMembers, this.PosseName, this.LevelRequired, this.Notification, this.ModificationTime);
			// Saving is skipped on failure, without a server service, or when the local player is
			// not the sender.
			if (error == (int)DrillModelResult.OK && dmm.ServerService != null && dmm.Player.HashedId == this.SenderId)
			{
				dmm.ServerService.SaveGroupModel(posse.Id);
			}
			return this;
		}
	}
}
