namespace WestModel
{
	/// <summary>
	/// One side of a friend invite: the player's inviter, or a friend who answered an invite.
	/// </summary>
	public class InviteEntry
	{
		public string HashedId { get; set; }
		public string Name { get; set; }
		public string FacebookId { get; set; }
		public string RewardId { get; set; }
		public int Level { get; set; }
		public int Score { get; set; }
		public bool Rewarded { get; set; }
	}
}
