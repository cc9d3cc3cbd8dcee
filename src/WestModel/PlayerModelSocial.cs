namespace WestModel
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json;

	/// <summary>
	/// The player's links to others and rewards: posse and posse events, invites, news,
	/// achievements, raid results and revenge, video ads.
	/// </summary>
	public partial class PlayerModel
	{
		[JsonProperty]
		public string PosseId { get; protected set; }
		[JsonProperty]
		public string FirstPosseId { get; protected set; }
		public bool HasBeenInPosse { get; set; }
		public long LastReadChatTime { get; set; }
		public long LastReadInboxTime { get; set; }

		[JsonProperty]
		public InviteEntry Inviter { get; protected set; }
		[JsonProperty]
		public List<InviteEntry> InviteResponses { get; protected set; }

		[JsonProperty]
		public List<int> ReadArticles { get; protected set; }
		[JsonProperty]
		public int LatestRewardedNewsIssue { get; protected set; }

		[JsonProperty]
		public List<RaidResultData> RaidResults { get; protected set; }
		public bool HasNewRaidResults { get; set; }
		public int RaidSitesOpened { get; set; }

		/// <summary>
		/// Result of the player's last raid as attacker, until RewardRaid pays it.
		/// </summary>
		[JsonProperty]
		public RaidResultData RaidResultData { get; protected set; }
		[JsonProperty]
		protected bool raidRewarded;

		[JsonIgnore]
		public bool IsRevenging { get; protected set; }

		public bool PendingVideoAdReward { get; set; }
		public long VideoAdRewardTime { get; set; }
		public int VideoAdsServed { get; set; }

		public string GetPosseId()
		{
			return PosseId;
		}

		/// <summary>
		/// The first posse the player ever joins is remembered for the posse-event rules.
		/// </summary>
		public DrillModelResult SetPosseId(string posseId)
		{
			if (!string.IsNullOrEmpty(posseId) && !HasBeenInPosse)
			{
				FirstPosseId = posseId;
				HasBeenInPosse = true;
			}
			PosseId = posseId;
			NotifyChange("posse", posseId);
			return DrillModelResult.OK;
		}

		[JsonIgnore]
		public bool IsInFirstPosse
		{
			get { return !string.IsNullOrEmpty(PosseId) && PosseId == FirstPosseId; }
		}

		/// <summary>
		/// The posse of PosseId when it is loaded, whether or not the player is a full member yet.
		/// </summary>
		public PosseModel GetPosseModelMaybeIn()
		{
			if (string.IsNullOrEmpty(PosseId))
			{
				return null;
			}
			return Manager.GetGroupModel(PosseId) as PosseModel;
		}

		public PosseModel GetPosseModelActuallyIn()
		{
			PosseModel posse = GetPosseModelMaybeIn();
			return posse != null && posse.IsPosseMember(HashedId) ? posse : null;
		}

		public DrillModelResult SetChatTime(long time)
		{
			LastReadChatTime = time;
			NotifyChange("chat", time);
			return DrillModelResult.OK;
		}

		public DrillModelResult SetInboxTime(long time)
		{
			LastReadInboxTime = time;
			NotifyChange("inbox", time);
			return DrillModelResult.OK;
		}

		public long GetEventTime()
		{
			PosseModel posse = GetPosseModelActuallyIn();
			return posse == null ? TimeStamp : posse.TimeStamp;
		}

		/// <summary>
		/// The player's model of the posse event running now, if it has one.
		/// </summary>
		[JsonIgnore]
		public PosseEventModel CurrentPosseEventModel
		{
			get
			{
				PosseEventInfo info = GameEconomyData.PosseEventData.GetCurrentEvent(GetEventTime());
				return info != null ? GetPosseEvent(info.Name) : null;
			}
		}

		public PosseEventModel GetPosseEvent(string name)
		{
			for (int i = 0; PosseEvents != null && i < PosseEvents.Count; i++)
			{
				if (PosseEvents[i].Name == name)
				{
					return PosseEvents[i];
				}
			}
			return null;
		}

		public void AddPosseEvent(PosseEventModel posseEvent)
		{
			posseEvent.SetManager(Manager);
			posseEvent.Initialize();
			PosseEvents.Add(posseEvent);
			if (started)
			{
				posseEvent.Start();
			}
			NotifyChange("posse_event_start", posseEvent);
		}

		/// <summary>
		/// Drops the events that have ended, except the latest one, which StartPosseEventCommand
		/// would otherwise add again.
		/// </summary>
		public void RemoveObsoletePosseEvents()
		{
			long time = GetEventTime();
			string latest = GameEconomyData.PosseEventData.GetLatestEvent(time).Name;
			for (int i = PosseEvents.Count - 1; i >= 0; i--)
			{
				if (PosseEvents[i].Name != latest && PosseEvents[i].EndTime < time)
				{
					PosseEvents.RemoveAt(i);
				}
			}
			NotifyChange("posse_event_end");
		}

		public DrillModelResult SetInviter(string hashedId, string facebookId, string rewardId)
		{
			if (Inviter != null)
			{
				return DrillModelResult.Error;
			}
			Inviter = new InviteEntry() { HashedId = hashedId, FacebookId = facebookId, RewardId = rewardId };
			NotifyChange("inviter", Inviter);
			return DrillModelResult.OK;
		}

		public int GetUnclaimedInviteeReward()
		{
			if (Inviter == null || Inviter.Rewarded)
			{
				return 0;
			}
			InviteReward reward = GameEconomyData.GetInviteReward(Inviter.RewardId);
			return reward != null ? reward.InviteeDiamonds : 0;
		}

		/// <summary>
		/// The invited player's diamonds for having accepted the invite, given once.
		/// </summary>
		public DrillModelResult ClaimInviteeReward()
		{
			if (Inviter == null || Inviter.Rewarded)
			{
				return DrillModelResult.Error;
			}
			Diamonds.Add(GetUnclaimedInviteeReward(), false, true);
			Inviter.Rewarded = true;
			return DrillModelResult.OK;
		}

		public DrillModelResult AddInvitee(string hashedId, string name, string facebookId, string rewardId, int level, int score)
		{
			for (int i = 0; i < InviteResponses.Count; i++)
			{
				if (InviteResponses[i].HashedId == hashedId)
				{
					return DrillModelResult.Error;
				}
			}
			InviteResponses.Add(new InviteEntry()
			{
				HashedId = hashedId, Name = name, FacebookId = facebookId, RewardId = rewardId, Level = level, Score = score
			});
			NotifyChange("invites");
			return DrillModelResult.OK;
		}

		public List<InviteEntry> GetUnclaimedInvitations()
		{
			List<InviteEntry> unclaimed = new List<InviteEntry>();
			for (int i = 0; InviteResponses != null && i < InviteResponses.Count; i++)
			{
				if (!InviteResponses[i].Rewarded)
				{
					unclaimed.Add(InviteResponses[i]);
				}
			}
			return unclaimed;
		}

		/// <summary>
		/// The inviter's diamonds for the friends who accepted and are not yet paid for.
		/// </summary>
		public int GetUnclaimedInvitationsSum()
		{
			int sum = 0;
			List<InviteEntry> unclaimed = GetUnclaimedInvitations();
			for (int i = 0; i < unclaimed.Count; i++)
			{
				InviteReward reward = GameEconomyData.GetInviteReward(unclaimed[i].RewardId);
				if (reward != null)
				{
					sum += reward.InviterDiamonds;
				}
			}
			return sum;
		}

		public DrillModelResult ClaimInviteRewards()
		{
			List<InviteEntry> unclaimed = GetUnclaimedInvitations();
			if (unclaimed.Count == 0)
			{
				return DrillModelResult.Error;
			}
			Diamonds.Add(GetUnclaimedInvitationsSum(), false, true);
			for (int i = 0; i < unclaimed.Count; i++)
			{
				unclaimed[i].Rewarded = true;
			}
			NotifyChange("invites");
			return DrillModelResult.OK;
		}

		public bool HasReadArticle(int article)
		{
			return ReadArticles != null && ReadArticles.Contains(article);
		}

		public DrillModelResult SetArticleRead(int article)
		{
			if (HasReadArticle(article))
			{
				return DrillModelResult.Error;
			}
			if (ReadArticles == null)
			{
				ReadArticles = new List<int>();
			}
			ReadArticles.Add(article);
			NotifyChange("news", article);
			return DrillModelResult.OK;
		}

		public int GetLatestRewardedNewsIssue()
		{
			return LatestRewardedNewsIssue;
		}

		/// <summary>
		/// Each news issue pays its diamonds once; older issues than the last rewarded one pay nothing.
		/// </summary>
		public DrillModelResult RewardNews(int issue)
		{
			if (issue <= LatestRewardedNewsIssue)
			{
				return DrillModelResult.Error;
			}
			for (int i = 0; i < GameEconomyData.NewsIssues.Count; i++)
			{
				NewsIssue news = GameEconomyData.NewsIssues[i];
				if (news.IssueNumber == issue)
				{
					Diamonds.Add(news.DiamondReward, false, true);
					LatestRewardedNewsIssue = issue;
					NotifyChange("news", issue);
					return DrillModelResult.OK;
				}
			}
			return DrillModelResult.InvalidType;
		}

		/// <summary>
		/// Pays a completed achievement once; its reward reads "CurrencyName=amount".
		/// </summary>
		public DrillModelResult ClaimAchievement(string achievementDefinitionId)
		{
			DrillModelResult result = AchievementManager.Claim(achievementDefinitionId);
			if (result != DrillModelResult.OK)
			{
				return result;
			}

			string rewards = AchievementManager.GetAchievement(achievementDefinitionId).GetRewards();
			if (!string.IsNullOrEmpty(rewards))
			{
				string[] reward = rewards.Split('=');
				CurrencyType type;
				int amount;
				if (reward.Length == 2 && Enum.TryParse(reward[0].Trim(), out type) && int.TryParse(reward[1].Trim(), out amount) && GetCurrency(type) != null)
				{
					GetCurrency(type).Add(amount, false, false);
				}
			}
			NotifyChange("achievement", achievementDefinitionId);
			return DrillModelResult.OK;
		}

		public int GetUnseenRaidResultCount()
		{
			int count = 0;
			for (int i = 0; RaidResults != null && i < RaidResults.Count; i++)
			{
				if (RaidResults[i].IsNew)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// End time of the latest raid on this player with that outcome; 0 when there was none.
		/// </summary>
		public long GetLatestRaidResultTime(bool attackerWon)
		{
			long time = 0;
			for (int i = 0; i < RaidResults.Count; i++)
			{
				if (RaidResults[i].AttackerWon == attackerWon)
				{
					time = Math.Max(time, RaidResults[i].RaidTargetEndTime);
				}
			}
			return time;
		}

		/// <summary>
		/// Replays no longer match after a data change, so saved results lose their replay.
		/// </summary>
		public void ResetReplays()
		{
			for (int i = 0; RaidResults != null && i < RaidResults.Count; i++)
			{
				RaidResults[i].ReplayGuid = null;
			}
		}

		/// <summary>
		/// Stores the finished raid for RewardRaid; the raid also ends any revenge.
		/// </summary>
		public void SetRaidResultData(RaidResultData data)
		{
			RaidResultData = data;
			raidRewarded = false;
			IsRevenging = false;
			NotifyChange("raidresult", data);
		}

		/// <summary>
		/// Pays a won raid once: loot, score, recruit time and event livestock.
		/// </summary>
		public DrillModelResult RewardRaid()
		{
			RaidResultData data = RaidResultData;
			if (data == null || raidRewarded)
			{
				return DrillModelResult.Error;
			}
			raidRewarded = true;
			if (data.AttackerWon)
			{
				Coins.Add(data.AttackerBonusCoins, false, true);
				Goods.Add(data.AttackerBonusGoods, false, true);
				Steel.Add(data.AttackerBonusSteel, false, true);
				SetScore(Score + data.BonusScore);
				if (data.BonusDrawTime > 0)
				{
					Recruit.BoostCooldown(data.BonusDrawTime);
				}
				if (data.AttackerCattleBonusAmount > 0 && DailyEventModel != null)
				{
					DailyEventModel.AddLivestock(data.AttackerCattleBonusType, data.AttackerCattleBonusAmount);
				}
			}
			return DrillModelResult.OK;
		}

		public int GetClaimDefenceRewardAmount(string guid)
		{
			RaidResultData data = GetRaidResult(guid);
			return data != null && !data.DefenceDiamondsClaimed ? data.BonusDiamondsForDefence : 0;
		}

		public DrillModelResult ClaimDefenceReward(string guid)
		{
			RaidResultData data = GetRaidResult(guid);
			if (data == null || data.DefenceDiamondsClaimed)
			{
				return DrillModelResult.Error;
			}
			Diamonds.Add(data.BonusDiamondsForDefence, false, true);
			data.DefenceDiamondsClaimed = true;
			return DrillModelResult.OK;
		}

		protected RaidResultData GetRaidResult(string guid)
		{
			for (int i = 0; i < RaidResults.Count; i++)
			{
				if (RaidResults[i].Guid == guid)
				{
					return RaidResults[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Targets the attacker of RaidResults[revengeIndex] through the map's revenge tile, until
		/// the next raid result is set.
		/// </summary>
		public DrillModelResult SetRevenge(int revengeIndex)
		{
			if (revengeIndex < 0 || revengeIndex >= RaidResults.Count || !RaidResults[revengeIndex].CanRevenge)
			{
				return DrillModelResult.Error;
			}
			Map.CreateRevengeTile(RaidResults[revengeIndex], revengeIndex);
			IsRevenging = true;
			return DrillModelResult.OK;
		}

		/// <summary>
		/// A video ad reward is available again VideoAdTimeInterval seconds after the last one.
		/// </summary>
		public bool IsVideoAdRewardAvailable()
		{
			return LifeTime >= VideoAdRewardTime + GameEconomyData.VideoAdTimeInterval * 1000L;
		}
	}
}
