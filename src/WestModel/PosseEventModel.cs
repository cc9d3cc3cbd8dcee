/*
 * Tracks one player's part in a posse event, named by Name, and the reward cards it pays out per
 * tier. Start looks up the event's data and, on first run, picks one reward card per objective
 * tier, with a matching unclaimed flag. ClaimReward checks the posse's points against a tier's
 * target and grants that tier's pack and card. EndEvent claims every reached tier not yet claimed.
 * Start must run before the other members, because they depend on the event data it caches.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WestModel
{
	public class PosseEventModel : DrillModelObject
	{
		public string Name { get; set; }
		public int SaloonLevelAtStart { get; set; }
		public List<string> RewardCards { get; set; }
		public List<bool> RewardClaimed { get; set; }
		public bool Participated { get; set; }
		public bool StartPopupShown { get; set; }
		public bool EndPopupShown { get; set; }
		/// <summary>
		/// Set only in Start; while null, the time properties return 0 and claiming or ending does
		/// nothing but return OK.
		/// </summary>
		private PosseEventInfo eventData;

		[JsonIgnore]
		public long EndTime {
			get { return eventData != null ? eventData.EndTime : 0; }
		}

		[JsonIgnore]
		public long StartTime {
			get { return eventData != null ? eventData.StartTime : 0; }
		}

		[JsonIgnore]
		public bool HasClaimedAllRewards {
			// With no posse, no event data or no participation there is nothing to claim, so this
			// counts as all claimed; otherwise every tier from 1 up to the one the current points
			// reach must be flagged.
			get {
				var posse = Manager.Player.GetPosseModelActuallyIn();
				if (posse == null || eventData == null || !Participated) {
					return true;
				}
				var points = posse.GetPosseEventPoints(Name);
				var highestTier = GameEconomyData.PosseEventRewardData.GetObjectiveTierByPoints(eventData.Objective, points);
				for (var tier = 1; tier <= highestTier; tier++) {
					if (!IsRewardClaimedForTier(tier))
						return false;
				}
				return true;
			}
		}

		public override bool IsValid()
		{
			return SaloonLevelAtStart > 0;
		}

		public DrillModelResult SetPopups(bool endPopup, bool startPopup)
		{
			StartPopupShown = startPopup;
			EndPopupShown = endPopup;
			return DrillModelResult.OK;
		}

		public override void Initialize()
		{
			RewardCards = new List<string>();
			RewardClaimed = new List<bool>();
		}

		public override void Start()
		{
			base.Start();
			eventData = GameEconomyData.PosseEventData.GetEventByName(Name);
			if (eventData == null) {
				return;
			}
			// Cards are picked only while the list is empty, so a later Start keeps the cards and
			// claimed flags already chosen.
			if (RewardCards.Count == 0) {
				var gameEco = GameEconomyData;
				var objectives = gameEco.PosseEventRewardData.GetObjectivesByName(eventData.Objective);
				for (var i = 0; i < objectives.Count; i++) {
					var cardId = CardData.GetId(CardName.Gunslinger, 1);
					var maxRank = gameEco.GetMaxRank(objectives[i].RewardCard, SaloonLevelAtStart);
					// Offset rank is floored at 1: a max rank of 3 with offset -1 gives rank 2,
					// and a max rank of 0 with offset -1 gives rank 1.
					var rankOffset = Math.Max(1, maxRank + objectives[i].RewardCardRankOffset);
					// A positive max rank at the saloon level the event started at uses the
					// objective's own card; otherwise GetFallbackCard picks one, which may be
					// null.
					if (maxRank > 0) {
						cardId = CardData.GetId(objectives[i].RewardCard, rankOffset);
					} else {
						cardId = GetFallbackCard(objectives[i].RewardCard, rankOffset, objectives[i].FallbackOption);
					}
					RewardCards.Add(cardId);
					RewardClaimed.Add(false);
				}
			}
		}

		/// <summary>
		/// Only KeepValue gives a card; every other option returns null. If no card qualifies, the
		/// result is Gunslinger rank 1.
		/// </summary>
		public string GetFallbackCard(CardName card, int rank, CardFallbackOption fallback)
		{
			if (fallback == CardFallbackOption.KeepValue) {
				var gameEco = GameEconomyData;
				var id = CardData.GetId(card, rank);
				var cardData = gameEco.GetCardData(id);
				var cardValue = cardData.CardValue;

				var value = 0;
				List<CardData> alternatives = new List<CardData>();
				for (var i = 0; i < gameEco.CardData.Count; i++) {
					// Candidates must be unlocked and not yet locked at the starting saloon level,
					// must not be instant, and must be recruitable by the player.
					if (gameEco.CardData[i].SaloonLevelUnlock > SaloonLevelAtStart ||
					    gameEco.CardData[i].SaloonLevelLock <= SaloonLevelAtStart ||
					    gameEco.CardData[i].IsInstantCard() ||
					    !Manager.Player.Troops.CanRecruit(gameEco.CardData[i].Id)) {
						continue;
					}
					// Finds the highest value not above the requested card's; for example, a
					// requested value of 50 with candidates worth 30, 50 and 40 gives 50.
					if (gameEco.CardData[i].CardValue <= cardValue) {
						value = Math.Max(gameEco.CardData[i].CardValue, value);
						alternatives.Add(gameEco.CardData[i]);
					}
				}
				// Among cards of that top value, those with a character type are preferred
				// whenever any of them has one.
				var mustHaveCharacter = false;
				for (var i = 0; i < alternatives.Count; i++) {
					if (alternatives[i].CardValue == value) {
						mustHaveCharacter = mustHaveCharacter || alternatives[i].CharacterType != CharacterType.None;
					}
				}
				var newCard = CardData.GetId(CardName.Gunslinger, 1);
				// The scan runs backward, so among equal matches the last one in list order wins.
				for (var i = alternatives.Count - 1; i >= 0; i--) {
					if (alternatives[i].CardValue == value && (
					    (mustHaveCharacter && alternatives[i].CharacterType != CharacterType.None) ||
					    (!mustHaveCharacter))) {
						newCard = alternatives[i].Id;
						break;
					}
				}
				return newCard;
			}
			return null;
		}

		public string GetCardRewardForTier(int tier)
		{
			// Tier is clamped into range: with 3 cards, tier 0 maps to index 0 and tier 5 maps to
			// index 2. With an empty list the index is 0 and the access throws.
			var ind = Math.Max(0, Math.Min(tier-1, RewardCards.Count-1));
			return RewardCards[ind];
		}

		public bool IsRewardClaimedForTier(int tier)
		{
			// Uses the count of RewardCards to index RewardClaimed, so the two lists must keep the
			// same length.
			var ind = Math.Max(0, Math.Min(tier-1, RewardCards.Count-1));
			return RewardClaimed[ind];
		}

		private void SetRewardClaimedForTier(int tier)
		{
			var ind = Math.Max(0, Math.Min(tier-1, RewardCards.Count-1));
			RewardClaimed[ind] = true;
		}

		public DrillModelResult ClaimReward(int tier)
		{
			if (eventData == null) {
				return DrillModelResult.OK;
			}
			var posse = Manager.Player.GetPosseModelActuallyIn();
			if (posse == null) {
				return DrillModelResult.NoPosse;
			}
			// Check order matters: an already-claimed tier gives Error before participation or
			// points are checked.
			if (IsRewardClaimedForTier(tier)) {
				return DrillModelResult.Error;
			}
			if (!Participated) {
				return DrillModelResult.OK;
			}
			var points = posse.GetPosseEventPoints(Name);
			var objective = GameEconomyData.PosseEventRewardData.GetObjectiveForTier(eventData.Objective, tier);
			if (points < objective.Target) {
				return DrillModelResult.NotEnoughPoints;
			}
			// The flag is set before the pack is added, so each tier pays out only once.
			SetRewardClaimedForTier(tier);
			// The card is chosen by the objective's own tier number, not by the tier that was
			// requested.
			var card = GetCardRewardForTier(objective.Tier);
			Manager.Player.Recruit.AddRewardPack(objective.RewardPack, card);
			Debug.Log("Rewarded for posse event: tier " + tier + ", posse points " + points + ", deck " + objective.RewardPack + ", card " + card);
			return DrillModelResult.OK;
		}

		public DrillModelResult EndEvent()
		{
			if (eventData == null) {
				return DrillModelResult.OK;
			}
			var posse = Manager.Player.GetPosseModelActuallyIn();
			if (posse == null) {
				return DrillModelResult.NoPosse;
			}
			if (!Participated) {
				return DrillModelResult.OK;
			}
			// If we're inside a posse and didn't join in it for the first time, we didn't participate
			var memberInfo = posse.GetMember(Manager.Player.HashedId);
			// A player who joined after the event started, and is not in their first posse, gets
			// no rewards.
			if (memberInfo.JoinTimeStamp > eventData.StartTime && !Manager.Player.IsInFirstPosse)  {
				return DrillModelResult.OK;
			}
			var points = posse.GetPosseEventPoints(Name);
			var highestTier = GameEconomyData.PosseEventRewardData.GetObjectiveTierByPoints(eventData.Objective, points);
			DrillModelResult result = DrillModelResult.OK;
			// Stops at the first result that is not OK and returns it; tiers after that stay
			// unclaimed.
			for (var tier = 1; tier <= highestTier && result == DrillModelResult.OK; tier++) {
				if (!IsRewardClaimedForTier(tier))
					result = ClaimReward(tier);
			}
			return result;
		}
	}
}
