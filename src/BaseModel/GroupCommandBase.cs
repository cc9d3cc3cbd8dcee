using System;

namespace BaseModel
{
	/// <summary>
	/// A command on a group model, executed alike by every member's client. Time is in the group's
	/// clock (ms since the group was created); Error holds the outcome code.
	/// </summary>
	[Serializable]
	public abstract class GroupCommandBase
	{
		public string GroupId { get; set; }

		public string SenderId { get; set; }

		public long Time { get; set; }

		public int Error { get; set; }

		public abstract GroupCommandBase Execute(ModelManager manager);
	}
}
