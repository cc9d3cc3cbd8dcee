/*
 * Adds an inbox message to a posse through PosseModel.AddInboxChat. A send time of zero is
 * replaced with the command's Time before the message is stored.
 */
using BaseModel;

namespace WestModel
{
	public class PosseInboxChatCommand : GroupCommandBase
	{
		public PosseInboxChatCommand ()
		{
			
		}

		public InboxMessage Message { get; set; }

		public override GroupCommandBase Execute (ModelManager manager)
		{
			PosseModel posse = (PosseModel)manager.GetGroupModel(GroupId);
			if (this.Message.SendTime == 0)
			{
				this.Message.SendTime = Time;
			}

			posse.AddInboxChat(this.SenderId, this.Message);
			return this;
		}
	}
}
