namespace WestModel
{
	/// <summary>
	/// An opponent's level as the client knows it, for refreshing opponent tiles while offline.
	/// </summary>
	public class OpponentInfo
	{
		public string HashedId { get; set; }
		public string Level { get; set; }
	}
}
