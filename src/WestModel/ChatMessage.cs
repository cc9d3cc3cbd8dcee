namespace WestModel
{
	// A posse chat message or notification
	public class ChatMessage
	{
		public string PosseId;
		public string SenderId;
		public string SenderName;
		public string MessageValue;
		public string Message;
		public PosseMemberRole Role;
		public long SendTime;
		public bool IsNotification;
	}
}
