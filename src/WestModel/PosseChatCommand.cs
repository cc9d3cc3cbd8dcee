/*
 * Adds a chat message to a posse. A send time of zero is replaced with the command's Time first,
 * so the message this command stores carries a timestamp.
 */
using BaseModel;

namespace WestModel
{
	public class PosseChatCommand : GroupCommandBase
	{
		public PosseChatCommand ()
		{
			
		}

		public ChatMessage Message { get; set; }

		public override GroupCommandBase Execute (ModelManager manager)
		{
			PosseModel posse = (PosseModel)manager.GetGroupModel(GroupId);
			if (this.Message.SendTime == 0)
			{
				this.Message.SendTime = Time;
			}

			posse.AddChat(this.SenderId, this.Message);
			return this;
		}
	}
}
