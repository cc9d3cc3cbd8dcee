/*
 * Runs a timed livestock-collection event for one player. StartEvent picks the raid site type and
 * level from economy data and sets a countdown. AddLivestock records delivered cows and horses and
 * pays currency for each newly filled wagon. EndEvent grants the reward pack if every wagon quota
 * was met, then resets the counts. Tick runs the countdown, holds back elapsed time while the
 * manager is in a visit mode, and sends an analytics event when the timer reaches zero. SetPlayer
 * must come first. All quota and reward data is looked up by RaidSiteType and EventLevel.
 */
using System.Collections.Generic;
using System;
using BaseModel;

namespace WestModel

{
	public class DailyEventModel : DrillModelObject
	{
		[Newtonsoft.Json.JsonIgnore]
		public PlayerModel Player { get; protected set; }

		/// <summary>
		/// Time received during visit mode, replayed in one step on the next normal tick.
		/// </summary>
		public long PendingTick { get; set; }

		public Livestock Livestock { get; set; }
		/// <summary>
		/// Counts animals already turned into wagon rewards, so RewardSoftCurrency never pays the
		/// same wagon twice.
		/// </summary>
		public Livestock ClaimedRewards { get; set; }
		public int EventLevel { get; set; }
		public DeckName RewardPack { get; set; }
		/// <summary>
		/// Remaining time in milliseconds; economy values in seconds are multiplied by 1000 before
		/// being stored or compared here.
		/// </summary>
		public long TimeAvailable { get; set; }
		public bool Running { get; set; }
		public RaidSiteType RaidSiteType { get; set; }
		public const string REWARD_PACK_KEY = "rewardPack";
		public const string REWARD_BASEPOINTS_KEY= "basePoints";
		public const string REWARD_EXTRAPOINTS_KEY = "extraPoints";
		public DailyEventModel ()
		{
		}

		public override bool IsValid ()
		{
			return Player != null;
		}

		public override void Tick (long deltaTime)
		{
			if (Manager.VisitMode != VisitMode.None) {
				PendingTick += deltaTime;
				return;
			}

			if (PendingTick > 0) {
				Debug.Log ("DailyEventModel.Tick PendingTick " + PendingTick);
				deltaTime += PendingTick;
				PendingTick = 0;
			}

			// The countdown is clamped at zero, and the guard then fails, so the timeout branch
			// runs only on the tick that reaches zero.
			if (Running && TimeAvailable > 0) {
				TimeAvailable = System.Math.Max (TimeAvailable - deltaTime, 0);
				if(TimeAvailable == 0 && RaidSiteType != RaidSiteType.None ) {
					DailyEventRewardLevelData levelData =  Manager.GameEconomyData.GetDailyEventRewardData(RaidSiteType).GetLevelData(EventLevel);
					if(Manager.Analytics != null && levelData != null) {
						Dictionary<string,string> statistics = new Dictionary<string, string> ();
						statistics.Add ("player_xp_level", Player.Level.ToString ());
						statistics.Add ("wanted_score", Player.Score.ToString ());
				
						int totalCowsCollected = Livestock.Get (LivestockType.Cow);
						int totalHorsesCollected = Livestock.Get (LivestockType.Horse);
						// For example, 25 cows with 10 per wagon and 3 wagons gives 2 filled
						// wagons, so 1 is reported uncompleted.
						int playerFilledCowWagons = GetCarsFilled (totalCowsCollected, levelData.CowAmountPerWagon, levelData.CowWagons);
						int playerFilledHorseWagons = GetCarsFilled (totalHorsesCollected, levelData.HorseAmountPerWagon, levelData.HorseWagons);
						statistics.Add("uncompleted_cow_wagons",(levelData.CowWagons - playerFilledCowWagons).ToString());
						statistics.Add("uncompleted_horse_wagons", (levelData.HorseWagons - playerFilledHorseWagons).ToString());

						int maxWagons = levelData.CowWagons+levelData.HorseWagons;
						int playerUncompletedWagons = maxWagons - playerFilledCowWagons - playerFilledHorseWagons;
						// Integer percentage of all wagons left unfilled: 3 of 5 gives 60.
						int uncompletedPercentage = playerUncompletedWagons * 100 / maxWagons;
						statistics.Add ("wagons_uncompleted_percentage",uncompletedPercentage.ToString());
						PosseModel posse = Player.GetPosseModelActuallyIn ();
						if (posse != null) {
							statistics.Add ("posse_id", posse.Id);
						}

						Manager.Analytics.CreateEvent ("daily_event_timeout", statistics);
					}
				}
			}
		}
		
		public override void Initialize() {
			base.Initialize();

			Livestock = new Livestock();
			ClaimedRewards = new Livestock ();
		}

		public void SetPlayer (PlayerModel playerModel)
		{
			Player = playerModel;
		}

		public DrillModelResult StartEvent ()
		{
			// Uses the posse's timestamp when the player is in a posse, otherwise the player's
			// own.
			long timestamp = Player.GetPosseModelActuallyIn () == null ? Player.TimeStamp : Player.GetPosseModelActuallyIn ().TimeStamp;;
			long nextEvent = GameEconomyData.PosseEventData.GetNextEvent (timestamp).StartTime;
			
			// Once events are introduced, a start is refused when the next posse event begins
			// within the last-call window.
			if (Player.Tutorial.EventsIntroduced && (nextEvent - timestamp) < GameEconomyData.RaidSiteAttackLastCall * 1000) {
				return DrillModelResult.CooldowndInProgress;
			}
			
			BuildingModel courthouse = Player.Town.GetBuilding(BuildingType.Courthouse);


			// With no courthouse or no level data, the event does not start: TimeAvailable is
			// zeroed and Error is returned.
			if (courthouse != null) {
				EventLevel = Player.RaidSitesOpened;
				// The first, tutorial run always uses level 0 and marks the train station tutorial
				// steps as done.
				if(!Player.Tutorial.EventsIntroduced) {
					RaidSiteType = GameEconomyData.PosseEventData.GetLatestEvent(Player.TimeStamp).RaidSiteType;
					EventLevel = 0;
					Player.Tutorial.TrainStationTeased = true;
					Player.Tutorial.TrainStationIntroduced = true;
				} else {
					RaidSiteType = GameEconomyData.PosseEventData.GetLatestEvent(Player.TimeStamp).RaidSiteType;
				}
				
				DailyEventRewardLevelData eventData = GameEconomyData.GetDailyEventRewardData(RaidSiteType).GetLevelData (EventLevel);
				
				if (eventData != null) {
					if(Player.Tutorial.EventsIntroduced) {
						// The event is cut short so it ends before the dispatch last call that
						// comes before the next posse event. Event 3600 s, next event 2000000 ms
						// away and last call 600 s give min(3600000, 1400000) = 1400000 ms.
						long nextCooldownStart = nextEvent - timestamp - GameEconomyData.TrainDispatchLastCall * 1000;
						TimeAvailable = Math.Min(eventData.EventTime * 1000, nextCooldownStart);
					} else {
						TimeAvailable = eventData.EventTime * 1000;
					}
					RewardPack = eventData.DeckName;
					Running = true;
					NotifyChange ("started");
					return DrillModelResult.OK;
				}
			}

			TimeAvailable = 0;
			return DrillModelResult.Error;
		}

		public void EndEvent ()
		{
			bool rewarded = false;
			int basePoints = 0;
			int extraPoints = 0;
			// This runs before Running and TimeAvailable are cleared, because the quota check
			// needs Running and the extra score needs the remaining time.
			if (HasPlayerEnoughDailyEventResource()) {
				rewarded = true;
				basePoints = CalculateDailyEventBaseScore();
				extraPoints = CalculateDailyEventExtraScore();
				Player.Recruit.AddRewardPack (RewardPack);
				Player.Tutorial.EventsIntroduced = true;
			}
			
			Running = false;
			TimeAvailable = 0;
			Livestock.Clear ();
			ClaimedRewards.Clear ();
			Dictionary<string, object> parameters = new Dictionary<string, object> ();
			// Listeners get whether the pack was granted and both point values under these keys.
			parameters.Add (REWARD_PACK_KEY, rewarded);
			parameters.Add (REWARD_BASEPOINTS_KEY, basePoints);
			parameters.Add (REWARD_EXTRAPOINTS_KEY, extraPoints);
			NotifyChange ("ended", parameters);
		}
		
		public int CalculateDailyEventExtraScore() {
			// Whole minutes remaining, truncated: 150000 ms is 2 minutes, multiplied by
			// MinuteTimeBonus.
			int minutes = (int)(TimeAvailable / 1000 / 60);
			DailyEventRewardLevelData levelData = Manager.GameEconomyData.GetDailyEventRewardData (RaidSiteType).GetLevelData (EventLevel);
			return minutes * levelData.MinuteTimeBonus;
		}
		
		/// <summary>
		/// Gives the same total EndEvent computes, so it can be shown before the event ends. It is
		/// zero unless every quota is met.
		/// </summary>
		public int CalculateDailyEventRewardPoints() {
			int rewardPoints = 0;
			if (HasPlayerEnoughDailyEventResource()) {
				rewardPoints += CalculateDailyEventBaseScore();
				rewardPoints += CalculateDailyEventExtraScore();
			}
			return rewardPoints;
		}
		
		public bool HasPlayerEnoughDailyEventResource() {
			if (Running) {
				int cows = Livestock.Get (LivestockType.Cow);
				int horses = Livestock.Get (LivestockType.Horse);
				DailyEventRewardLevelData levelData = Manager.GameEconomyData.GetDailyEventRewardData (RaidSiteType).GetLevelData (EventLevel);
				if (levelData != null) {
					// Both quotas must be full: 2 cow wagons of 10 need at least 20 cows.
					return cows >= levelData.CowAmountPerWagon * levelData.CowWagons && horses >= levelData.HorseAmountPerWagon * levelData.HorseWagons;
				}
			}
			return false;
		}
		private int CalculateDailyEventBaseScore() {
			DailyEventRewardLevelData levelData = Manager.GameEconomyData.GetDailyEventRewardData (RaidSiteType).GetLevelData (EventLevel);
			if(levelData!=null) {
				return levelData.PossePoints;
			}
			return 0;

		}

		private int GetBaseScoreForType (int playerAnimals, int animalsNeededPerCar, int carAmount, int pointsPerCar)
		{
			// Filled cars times points per car, or zero when a car needs no animals.
			if (animalsNeededPerCar > 0) {
				return GetCarsFilled (playerAnimals, animalsNeededPerCar, carAmount) * pointsPerCar;
			}
			return 0;
		}

		public int GetCarsFilled(int playerAnimals, int animalsNeededPerCar, int carAmount) {
			if (animalsNeededPerCar > 0) {
				// Integer division, capped at carAmount, so surplus animals do not count. A
				// non-positive per-car amount returns 0 before any division.
				int maybeAmount = playerAnimals / animalsNeededPerCar;
				return Math.Min (maybeAmount, carAmount);
			}
			return 0;
		}


		public void AddLivestock (LivestockType type, int amount)
		{
			// Livestock must be updated first, because RewardSoftCurrency gets the count before
			// this delivery by subtracting amount from the new total.
			Livestock.Add (type, amount);
			RewardSoftCurrency (type, amount);
		}

		public int GetLivestock (LivestockType type)
		{
			return Livestock.Get (type);
		}

		private void RewardSoftCurrency (LivestockType type, int amount)
		{
			int maxWagons = 0;
			int amountPerWagon = 0;
			int rewardAmount = 0;
			CurrencyType rewardType = CurrencyType.None;

			DailyEventRewardLevelData desiredData = Manager.GameEconomyData.GetDailyEventRewardData (RaidSiteType).GetLevelData (EventLevel);
			if (desiredData != null) {
				if (type == LivestockType.Cow) {
					maxWagons = desiredData.CowWagons;
					amountPerWagon = desiredData.CowAmountPerWagon;
					rewardAmount = desiredData.CowWagonRewardAmount;
					rewardType = desiredData.CowWagonRewardType;
				} else if (type == LivestockType.Horse) {
					maxWagons = desiredData.HorseWagons;
					amountPerWagon = desiredData.HorseAmountPerWagon;
					rewardAmount = desiredData.HorseWagonRewardAmount;
					rewardType = desiredData.HorseWagonRewardType;
				}
			}


			// Claims are stored in animals. Once all wagons of this type are paid, later
			// deliveries pay nothing.
			int rewardedAmount = ClaimedRewards.Get(type);
			if (rewardedAmount >= maxWagons*amountPerWagon) {
				return;
			}
			
			// get already collected ones
			int totalCollected = Livestock.Get (type) - amount - rewardedAmount;
			// new amount of animals collected
			
			int filledWagons = (totalCollected + amount) / amountPerWagon;
			// already rewarded wagons
			int rewaredWagons = rewardedAmount/amountPerWagon;
			int newFilledWagons = 0;
			if (filledWagons > 0) {
				// The result is capped at the wagons still unpaid. With 10 per wagon and 3 wagons,
				// 1 wagon already claimed, and 15 added to reach 35, the count before this
				// delivery is 10 and filledWagons is 2, so 2 are paid. With 2 already claimed and
				// 25 added to reach 45, only 1 is paid.
				newFilledWagons = rewaredWagons + filledWagons > maxWagons ? maxWagons - rewaredWagons : filledWagons;
			}
			if (newFilledWagons > 0) {
				int currencyReward = newFilledWagons * rewardAmount;
				// Paid wagons are recorded as whole wagonloads of animals, so the next call starts
				// counting after them.
				ClaimedRewards.Add(type, newFilledWagons*amountPerWagon);
				// Paid without overflow, so any amount above capacity is lost, and it counts
				// toward the collected counters.
				Player.GetCurrency (rewardType).Add (currencyReward, false,true);
			}
		}
	}
}
