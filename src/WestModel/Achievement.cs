using Newtonsoft.Json;

namespace WestModel
{
	/// <summary>
	/// Progress on one achievement of the economy data. Subclasses read their target from
	/// AchievementDefinition.Params in Init and their progress from the player's blackboard.
	/// </summary>
	public class Achievement
	{
		public string AchievementDefinitionID { get; set; }

		public bool RewardClaimed { get; set; }

		[JsonIgnore]
		public PlayerModel Player { get; set; }

		/// <summary>
		/// False when the definition is missing or Init rejected it; such an achievement never completes.
		/// </summary>
		[JsonIgnore]
		public bool Valid { get; set; }

		[JsonIgnore]
		public AchievementDefinition AchievementDefinition { get; protected set; }

		[JsonIgnore]
		protected BlackboardModel Blackboard
		{
			get { return Player.Blackboard; }
		}

		public void Start(PlayerModel player)
		{
			Player = player;
			AchievementDefinition = player.Manager.GameEconomyData.GetAchievementDefinition(AchievementDefinitionID);
			Valid = AchievementDefinition != null && Init();
		}

		protected virtual bool Init()
		{
			return true;
		}

		public virtual int GetProgressStep()
		{
			return 0;
		}

		public virtual int GetProgressTarget()
		{
			return 0;
		}

		protected virtual bool InternalIsCompleted
		{
			get { return false; }
		}

		[JsonIgnore]
		public bool IsCompleted
		{
			get { return Valid && InternalIsCompleted; }
		}

		/// <summary>
		/// Percent done, 0 to 100.
		/// </summary>
		public float GetProgress()
		{
			int target = GetProgressTarget();
			if (target <= 0)
				return IsCompleted ? 100f : 0f;
			return System.Math.Min(100f, GetProgressStep() * 100f / target);
		}

		/// <summary>
		/// "RewardName=amount", e.g. "Diamonds=10".
		/// </summary>
		public string GetRewards()
		{
			return AchievementDefinition != null ? AchievementDefinition.Rewards : null;
		}
	}
}
