namespace WestModel
{
	/// <summary>
	/// A daily quest; derived quests override CanComplete and IsValidForBonusStars to add their own
	/// conditions.
	/// </summary>
	public class DailyQuest : Achievement
	{
		// Any extra validation can be done in derived classes
		[Newtonsoft.Json.JsonIgnore]
		public virtual bool CanComplete {
			get {
				return true;
			}
		}
		public bool CanGiveChallengeBonus { get; set; }

		/// <summary>
		/// Hides the base Start, so callers holding an Achievement reference do not reach this
		/// version.
		/// </summary>
		public new void Start (PlayerModel player)
		{
			Player = player;
			Valid = true;
		}

		[Newtonsoft.Json.JsonIgnore]
		public virtual bool IsValidForBonusStars {
			get {
				return false;
			}
		}
	}
}
