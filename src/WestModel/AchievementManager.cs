using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WestModel
{
	/// <summary>
	/// The player's achievements: one per definition in the economy data, built again on every Start.
	/// Only the claimed ids are saved.
	/// </summary>
	public class AchievementManager
	{
		public List<string> ClaimedIds { get; set; }

		[JsonIgnore]
		public List<Achievement> Achievements { get; protected set; }

		public AchievementManager()
		{
			ClaimedIds = new List<string>();
			Achievements = new List<Achievement>();
		}

		/// <summary>
		/// A definition whose Type names no Achievement class gets a plain Achievement, which never completes.
		/// </summary>
		public void Start(PlayerModel player)
		{
			if (ClaimedIds == null)
				ClaimedIds = new List<string>();
			Achievements = new List<Achievement>();
			List<AchievementDefinition> definitions = player.Manager.GameEconomyData.AchievementDefinitions;
			for (int i = 0; definitions != null && i < definitions.Count; i++)
			{
				Type type = string.IsNullOrEmpty(definitions[i].Type) ? null : typeof(Achievement).Assembly.GetType("WestModel." + definitions[i].Type);
				Achievement achievement = type != null && typeof(Achievement).IsAssignableFrom(type)
					? (Achievement)Activator.CreateInstance(type) : new Achievement();
				achievement.AchievementDefinitionID = definitions[i].Id;
				achievement.RewardClaimed = ClaimedIds.Contains(definitions[i].Id);
				achievement.Start(player);
				Achievements.Add(achievement);
			}
		}

		public Achievement GetAchievement(string id)
		{
			for (int i = 0; i < Achievements.Count; i++)
			{
				if (Achievements[i].AchievementDefinitionID == id)
					return Achievements[i];
			}
			return null;
		}

		/// <summary>
		/// Marks a completed achievement as claimed; the caller hands out its reward.
		/// </summary>
		public DrillModelResult Claim(string id)
		{
			Achievement achievement = GetAchievement(id);
			if (achievement == null || !achievement.IsCompleted || achievement.RewardClaimed)
				return DrillModelResult.Error;
			achievement.RewardClaimed = true;
			ClaimedIds.Add(id);
			return DrillModelResult.OK;
		}

		/// <summary>
		/// Completed achievements whose reward has not been claimed yet.
		/// </summary>
		public int GetClaimCount()
		{
			int count = 0;
			for (int i = 0; i < Achievements.Count; i++)
			{
				if (Achievements[i].IsCompleted && !Achievements[i].RewardClaimed)
					count++;
			}
			return count;
		}
	}
}
