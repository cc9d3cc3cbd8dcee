/*
 * Runs the saloon card-recruiting flow: a regular deck dealt hand by hand with a cooldown between
 * decks, instant decks such as those opened from queued reward packs, and one-off reward draws.
 * SetupDeck resets per-deck state. The parameterless DrawCards deals the next hand and raises
 * CurrentDrawCount. Recruit takes a card and deals again, and EndDraw closes a spent deck. Hands
 * come from the weighted DrawCards overload, which lowers weights for repeats, can steer a final
 * card toward a deck target value and can force a guaranteed card. Player must be set through
 * SetPlayer before Start or any draw.
 */
using System;
using System.Collections.Generic;

namespace WestModel
{
	public class RecruitModel : DrillModelObject
	{
		/// <summary>
		/// Pool selector for the weighted draw. Common to Legendary are rolled per slot when a deck
		/// hand is dealt. The other values reach the draw only through the type argument of
		/// DrawCardRewards. GetRarity maps each value to a per-card weight field, and None maps to
		/// zero.
		/// </summary>
		public enum DrawDeckType
		{
			None, 
			Common, 
			Rare, 
			Epic, 
			Legendary, 
			PVP, 
			PVE, 
			CampFull, 
			Ad
		}

		/// <summary>
		/// A queued reward pack: the deck it opens as an instant deck and an optional card id that
		/// OpenRewardPack copies into GuaranteedCardId.
		/// </summary>
		public class RewardPackData
		{
			public DeckName Pack;

			public string CardId;

			public RewardPackData(DeckName pack, string cardId)
			{
				this.Pack = pack;
				this.CardId = cardId;
			}
		}

		/// <summary>
		/// Remaining cooldown before the first hand of a fresh regular deck can be recruited from,
		/// in the same units as the deltaTime that Tick subtracts; EndDraw fills it with the Basic
		/// deck's DrawTime scaled by 1000.
		/// </summary>
		public long CooldownTime
		{
			get;
			set;
		}

		/// <summary>
		/// Full length of the current cooldown; it is set beside CooldownTime but Tick never counts
		/// it down.
		/// </summary>
		public long CooldownDuration
		{
			get;
			set;
		}

		/// <summary>
		/// Current hand of the regular deck; DrawCards clears and refills it while no instant deck
		/// is open.
		/// </summary>
		public List<string> Cards
		{
			get;
			set;
		}

		/// <summary>
		/// Current hand of an open instant deck; DrawCards recreates it if it is null.
		/// </summary>
		public List<string> InstantDeckCards
		{
			get;
			set;
		}

		/// <summary>
		/// Every card dealt since the regular deck was set up. SetupDeck nulls it and DrawCards
		/// recreates it. Its contents lower repeat weights and feed the target-value total.
		/// </summary>
		public List<string> DrawnCards
		{
			get;
			set;
		}

		/// <summary>
		/// Same record as DrawnCards, but for the open instant deck.
		/// </summary>
		public List<string> DrawnInstantDeckCards
		{
			get;
			set;
		}

		/// <summary>
		/// Cards offered by DrawCardRewards; GetCardReward grants one of them and clears the list.
		/// </summary>
		public List<string> CardRewards
		{
			get;
			set;
		}

		/// <summary>
		/// Cards taken from the current deck through Recruit; SetupDeck replaces it, and Start
		/// creates it when missing.
		/// </summary>
		public List<string> SelectedCards
		{
			get;
			set;
		}

		/// <summary>
		/// Excluded from JSON by the attribute; DrawCards sets it after dealing and Recruit clears
		/// it.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public bool HasUnseenCards
		{
			get;
			protected set;
		}

		/// <summary>
		/// Deck the regular hands come from; Initialize sets Basic, and a value of None at Start
		/// triggers MigrateDraw.
		/// </summary>
		public DeckName CurrentDeckType
		{
			get;
			set;
		}

		/// <summary>
		/// Instant deck in play, or None; while it is not None, Recruit, DrawCards and EndDraw work
		/// on InstantDeckCards instead of Cards.
		/// </summary>
		public DeckName CurrentInstantDeckType
		{
			get;
			set;
		}

		/// <summary>
		/// Hand number within the current deck. SetupDeck sets 0 and each DrawCards adds 1, so the
		/// first dealt hand is 1. Once the count exceeds GetDrawHands the deck is spent, unless an
		/// extra card was bought and not yet drawn.
		/// </summary>
		public int CurrentDrawCount
		{
			get;
			set;
		}

		/// <summary>
		/// Source for every roll in this class; Initialize seeds it from Manager.GetRandomSeed.
		/// </summary>
		public BaseModel.ModelRandom Random
		{
			get;
			set;
		}

		/// <summary>
		/// Set once the first fixed tutorial hand is dealt; while the tutorial step is non-negative
		/// and this is false, DrawCards deals that hand instead of a normal one.
		/// </summary>
		public bool TutorialCardDrawnAmman
		{
			get;
			set;
		}

		/// <summary>
		/// Same role for the second fixed tutorial hand, which is checked after the first.
		/// </summary>
		public bool TutorialCardDrawnSlinger
		{
			get;
			set;
		}

		/// <summary>
		/// Set by DrawMore after payment, letting Recruit go one hand past GetDrawHands; SetupDeck
		/// and the instant branch of EndDraw clear it.
		/// </summary>
		public bool ExtraCardBought
		{
			get;
			set;
		}

		/// <summary>
		/// Set by Recruit when a card is taken while ExtraCardBought holds, which uses up the extra
		/// allowance.
		/// </summary>
		public bool ExtraCardDrawn
		{
			get;
			set;
		}

		/// <summary>
		/// True while the instant deck came from OpenRewardPack; EndDraw clears it.
		/// </summary>
		public bool RewardPackOpen
		{
			get;
			set;
		}

		/// <summary>
		/// First-in, first-out queue: OpenRewardPack takes index 0 and removes it only after
		/// ChangeDeck succeeds.
		/// </summary>
		public List<RewardPackData> RewardPacks
		{
			get;
			set;
		}

		/// <summary>
		/// Card forced into the last slot of a final hand unless it turns up naturally first; set
		/// from a reward pack, and cleared by EndDraw or once it is dealt.
		/// </summary>
		public string GuaranteedCardId
		{
			get;
			set;
		}

		/// <summary>
		/// Not serialized; it must be supplied through SetPlayer before Start, IsValid or any draw.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public PlayerModel Player
		{
			get;
			protected set;
		}

		public RecruitModel()
		{
		}

		/// <summary>
		/// Fresh-state setup: empty hands and reward lists, a newly seeded Random, tutorial flags
		/// off and Basic as the regular deck. No hand is dealt here.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			this.Cards = new List<string>();
			this.InstantDeckCards = new List<string>();
			this.Random = new BaseModel.ModelRandom(Manager.GetRandomSeed());
			this.TutorialCardDrawnAmman = false;
			this.TutorialCardDrawnSlinger = false;
			this.CurrentDeckType = DeckName.Basic;
			this.CardRewards = new List<string>();
			this.RewardPacks = new List<RewardPackData>();
		}

		/// <summary>
		/// Fills in a missing SelectedCards, rebuilds a regular deck when CurrentDeckType is None,
		/// and closes a deck whose hands are all used.
		/// </summary>
		public override void Start()
		{
			if (this.SelectedCards == null)
			{
				this.SelectedCards = new List<string>();
			}
			if (this.CurrentDeckType == DeckName.None)
			{
				this.MigrateDraw();
			}
			else if (this.CurrentDrawCount > this.GetDrawHands((this.CurrentInstantDeckType != DeckName.None) ? this.CurrentInstantDeckType : this.CurrentDeckType) && (!this.ExtraCardBought || (this.ExtraCardBought && this.ExtraCardDrawn)) && !this.Player.Tutorial.InPremium)
			{
				// Reached when the hands are used up, counted against the instant deck if one is
				// open, with no bought extra card pending and the premium tutorial not running.
				// For example, GetDrawHands 3 and CurrentDrawCount 4 with no extra card bought
				// ends the draw.
				this.EndDraw();
			}
			base.Start();
		}

		/// <summary>
		/// Only checks that Player and Cards are set; Player is not serialized, so a loaded model
		/// stays invalid until SetPlayer is called.
		/// </summary>
		public override bool IsValid()
		{
			return this.Player != null && this.Cards != null;
		}

		/// <summary>
		/// Counts the cooldown down by deltaTime, clamped at zero, and notifies "cooldown" only on
		/// the tick that reaches zero; with no cooldown running it returns without notifying.
		/// </summary>
		public override void Tick(long deltaTime)
		{
			if (this.CooldownTime <= 0)
			{
				return;
			}
			this.CooldownTime = Math.Max(this.CooldownTime - deltaTime, 0L);
			if (this.CooldownTime == 0)
			{
				this.NotifyChange("cooldown");
			}
		}

		public void SetPlayer(PlayerModel player)
		{
			this.Player = player;
		}

		/// <summary>
		/// Redeals the regular deck from its first hand and, if an instant deck was open, sets that
		/// deck up and deals it again, then clears the cooldown.
		/// </summary>
		public void Reset()
		{
			// Captured first because SetupDeck for the regular deck resets CurrentInstantDeckType
			// to None.
			DeckName currentInstantDeckType = this.CurrentInstantDeckType;
			// Written back after the redeal so the reward-pack flag keeps its value.
			bool rewardPackOpen = this.RewardPackOpen;
			this.SetupDeck(this.CurrentDeckType);
			this.DrawCards();
			if (currentInstantDeckType != DeckName.None)
			{
				this.SetupDeck(currentInstantDeckType, true);
				this.DrawCards();
			}
			this.RewardPackOpen = rewardPackOpen;
			this.CooldownTime = 0L;
			this.CooldownDuration = 0L;
			this.NotifyChange("cooldown");
		}

		/// <summary>
		/// Level of the Saloon building, or 1 when the town has none; deck data is looked up by
		/// this level.
		/// </summary>
		private int GetSaloonLevel()
		{
			BuildingModel building = this.Player.Town.GetBuilding(BuildingType.Saloon);
			if (building != null)
			{
				return building.Level;
			}
			return 1;
		}

		/// <summary>
		/// Closes the current deck. For the regular deck it counts the pack, starts a cooldown from
		/// the Basic deck's DrawTime whatever deck was used, and deals a new Basic or Silver deck
		/// depending on the SilverPack booster. For an instant deck it counts train packs and drops
		/// the instant hand. Both paths then open the next queued reward pack.
		/// </summary>
		public DrillModelResult EndDraw()
		{
			if (this.CurrentInstantDeckType == DeckName.None)
			{
				if (this.CurrentDeckType == DeckName.Basic)
				{
					this.Player.Blackboard.IncreaseCounter("Counter.BasicPacks.Collected", 1);
				}
				else if (this.CurrentDeckType == DeckName.Silver)
				{
					this.Player.Blackboard.IncreaseCounter("Counter.SilverPacks.Collected", 1);
					// With the SilverPack booster, a Silver pack also counts as a Basic one.
					if (this.Player.HasBooster(BoosterType.SilverPack))
					{
						this.Player.Blackboard.IncreaseCounter("Counter.BasicPacks.Collected", 1);
					}
				}
				// For example, a DrawTime of 300 gives a cooldown of 300000.
				this.CooldownTime = this.GameEconomyData.GetDeckData(DeckName.Basic, this.GetSaloonLevel()).DrawTime * 1000;
				this.CooldownDuration = this.GameEconomyData.GetDeckData(DeckName.Basic, this.GetSaloonLevel()).DrawTime * 1000;
				this.NotifyChange("cooldown");
				this.SetupDeck((!this.Player.HasBooster(BoosterType.SilverPack)) ? DeckName.Basic : DeckName.Silver);
				this.DrawCards();
			}
			else
			{
				if (this.CurrentInstantDeckType == DeckName.TrainPack1 || this.CurrentInstantDeckType == DeckName.TrainPackGR1)
				{
					this.Player.Blackboard.IncreaseCounter("Counter.BasicPacks.Collected", 1);
				}
				else if (this.CurrentInstantDeckType == DeckName.TrainPack2 || this.CurrentInstantDeckType == DeckName.TrainPackGR2)
				{
					this.Player.Blackboard.IncreaseCounter("Counter.SilverPacks.Collected", 1);
				}
				// The regular Cards hand is kept. CurrentDrawCount goes back to 1 because setting
				// up the instant deck had set it to 0, so the regular deck resumes at its first
				// hand.
				this.InstantDeckCards.Clear();
				this.CurrentInstantDeckType = DeckName.None;
				this.ExtraCardBought = false;
				this.ExtraCardDrawn = false;
				this.SelectedCards.Clear();
				this.CurrentDrawCount = 1;
			}
			this.RewardPackOpen = false;
			// Cleared before the next pack opens, which sets its own value.
			this.GuaranteedCardId = null;
			if (this.RewardPacks.Count > 0)
			{
				this.OpenRewardPack();
			}
			return DrillModelResult.OK;
		}

		/// <summary>
		/// Rebuilds a regular deck with no cooldown, choosing Silver when the SilverPack booster is
		/// active; Start calls it when CurrentDeckType is None.
		/// </summary>
		public void MigrateDraw()
		{
			Debug.Log("RecruitModel.MigrateDraw");
			this.CooldownTime = 0L;
			this.CooldownDuration = 0L;
			this.SetupDeck((!this.Player.HasBooster(BoosterType.SilverPack)) ? DeckName.Basic : DeckName.Silver);
			this.DrawCards();
		}

		/// <summary>
		/// Number of hands a deck deals at the current saloon level, plus the ExtraDraw booster
		/// amount when active; for example, DrawHands 3 and EffectAmount 1 give 4. Missing deck
		/// data logs an error and counts as one hand.
		/// </summary>
		public int GetDrawHands(DeckName deckName)
		{
			if (this.GameEconomyData.GetDeckData(deckName, this.GetSaloonLevel()) == null)
			{
				Debug.LogError("No deckdata in ged for " + deckName + " level " + this.GetSaloonLevel());
				return 1;
			}
			int drawHands = this.GameEconomyData.GetDeckData(deckName, this.GetSaloonLevel()).DrawHands;
			if (this.Player.HasBooster(BoosterType.ExtraDraw))
			{
				return drawHands + this.GameEconomyData.GetBoosterData(BoosterType.ExtraDraw).EffectAmount;
			}
			return drawHands;
		}

		/// <summary>
		/// Buys one extra hand for DrawOneMorePrice diamonds. It only sets ExtraCardBought and
		/// deals nothing; Recruit's limit check applies the allowance.
		/// </summary>
		public DrillModelResult DrawMore()
		{
			CurrencyModel currency = this.Player.GetCurrency(CurrencyType.Diamonds);
			if (currency.Value < this.GameEconomyData.DrawOneMorePrice)
			{
				return DrillModelResult.NotEnoughCurrency;
			}
			currency.Subtract(this.GameEconomyData.DrawOneMorePrice);
			this.ExtraCardBought = true;
			return DrillModelResult.OK;
		}

		/// <summary>
		/// Takes cardId from the current hand, or passes over the hand when cardId is null, then
		/// clears the hand and deals the next one.
		/// </summary>
		public DrillModelResult Recruit(string cardId)
		{
			List<string> hand;
			DeckName deckName;
			if (this.CurrentInstantDeckType == DeckName.None)
			{
				hand = this.Cards;
				deckName = this.CurrentDeckType;
				// The first hand of a regular deck is locked while the cooldown from EndDraw runs;
				// instant decks ignore the cooldown.
				if (this.CooldownTime > 0 && this.CurrentDrawCount == 1)
				{
					return DrillModelResult.CooldowndInProgress;
				}
			}
			else
			{
				hand = this.InstantDeckCards;
				deckName = this.CurrentInstantDeckType;
			}
			// Worked limit with GetDrawHands 3: hands 1 to 3 are free. At hand 4 the call succeeds
			// only if ExtraCardBought is set, and it then sets ExtraCardDrawn. At hand 5, with
			// ExtraCardDrawn set, it fails.
			if ((this.CurrentDrawCount > this.GetDrawHands(deckName) && !this.ExtraCardBought) || (this.CurrentDrawCount > this.GetDrawHands(deckName) + 1 && this.ExtraCardDrawn))
			{
				return DrillModelResult.AlreadyMaxAmount;
			}
			// A null cardId skips the card grant and goes straight to clearing and redealing.
			if (cardId != null)
			{
				if (!hand.Contains(cardId))
				{
					return DrillModelResult.InvalidType;
				}
				CardSource cardSource = CardSource.None;
				// Decks other than Basic, Silver and Premium1 report CardSource.None.
				switch (deckName)
				{
				case DeckName.Basic:
					cardSource = CardSource.BasicPack;
					break;
				case DeckName.Silver:
					cardSource = CardSource.SilverPack;
					break;
				case DeckName.Premium1:
					cardSource = CardSource.PremiumPack;
					break;
				}
				DrillModelResult drillModelResult = this.Player.Troops.AddCard(cardId, cardSource);
				// Any nonzero result from AddCard is returned, and the hand is left unchanged.
				if (drillModelResult != 0)
				{
					return drillModelResult;
				}
				this.Player.Blackboard.IncreaseCounter("Counter.Cards.Collected", 1);
				CardData cardData = this.GameEconomyData.GetCardData(cardId);
				switch (cardData.CharacterType)
				{
				case CharacterType.Gunslinger:
					this.Player.Blackboard.IncreaseCounter("Counter.Gunslingers.Collected", 1);
					break;
				case CharacterType.TinMan:
					this.Player.Blackboard.IncreaseCounter("Counter.Tinmen.Collected", 1);
					break;
				case CharacterType.FortyNiner:
					this.Player.Blackboard.IncreaseCounter("Counter.FortyNiners.Collected", 1);
					break;
				case CharacterType.Wrangler:
					this.Player.Blackboard.IncreaseCounter("Counter.Wranglers.Collected", 1);
					break;
				case CharacterType.Bigfoot:
					this.Player.Blackboard.IncreaseCounter("Counter.Bigfoots.Collected", 1);
					break;
				case CharacterType.GatlingGun:
					this.Player.Blackboard.IncreaseCounter("Counter.GatlingGuns.Collected", 1);
					break;
				case CharacterType.Shaman:
					this.Player.Blackboard.IncreaseCounter("Counter.Shamans.Collected", 1);
					break;
				case CharacterType.Mercenary:
					this.Player.Blackboard.IncreaseCounter("Counter.Mercenaries.Collected", 1);
					break;
				case CharacterType.Ranger:
					this.Player.Blackboard.IncreaseCounter("Counter.Rangers.Collected", 1);
					break;
				}
				if (this.SelectedCards != null)
				{
					this.SelectedCards.Add(cardId);
				}
			}
			hand.Clear();
			this.HasUnseenCards = false;
			if (this.ExtraCardBought)
			{
				this.ExtraCardDrawn = true;
			}
			// Deals the next hand even after the last one; the count checks above and in Start
			// detect a spent deck.
			this.DrawCards();
			return DrillModelResult.OK;
		}

		/// <summary>
		/// Diamond price of skipping the remaining cooldown, converted by TimeToDiamonds.
		/// </summary>
		public int GetFinishCost()
		{
			return this.GameEconomyData.TimeToDiamonds(this.CooldownTime);
		}

		/// <summary>
		/// Ends a running cooldown, charging GetFinishCost diamonds when useDiamonds is true and
		/// nothing otherwise; a zero cooldown returns NotBuilding.
		/// </summary>
		public DrillModelResult FinishCooldown(bool useDiamonds)
		{
			if (this.CooldownTime == 0)
			{
				return DrillModelResult.NotBuilding;
			}
			if (useDiamonds)
			{
				CurrencyModel diamonds = this.Player.Diamonds;
				int finishCost = this.GetFinishCost();
				if (diamonds.Value < finishCost)
				{
					return DrillModelResult.NotEnoughCurrency;
				}
				diamonds.Subtract(finishCost);
			}
			// Ticking by the whole remaining time zeroes the cooldown and sends the cooldown
			// notification.
			this.Tick(this.CooldownTime);
			return DrillModelResult.OK;
		}

		/// <summary>
		/// Shortens a running cooldown through Tick, which clamps at zero; for example, a time of
		/// 60000 against a remaining 45000 ends it.
		/// </summary>
		public DrillModelResult BoostCooldown(long time)
		{
			if (this.CooldownTime <= 0)
			{
				return DrillModelResult.NotBuilding;
			}
			this.Tick(time);
			return DrillModelResult.OK;
		}

		/// <summary>
		/// Queues a pack and opens it at once only when no instant deck is open and the regular
		/// deck is on its first hand; otherwise the pack waits for EndDraw.
		/// </summary>
		public void AddRewardPack(DeckName pack, string cardId = null)
		{
			Debug.Log("AddRewardPack");
			this.RewardPacks.Add(new RewardPackData(pack, cardId));
			if (this.CurrentInstantDeckType == DeckName.None && this.CurrentDrawCount == 1)
			{
				this.OpenRewardPack();
			}
		}

		/// <summary>
		/// Opens the head of the queue as an instant deck through ChangeDeck, which may charge the
		/// deck's costs. On failure the pack stays queued. GuaranteedCardId is set after ChangeDeck
		/// has dealt the first hand, so it only affects later hands.
		/// </summary>
		public DrillModelResult OpenRewardPack()
		{
			Debug.Log("OpenRewardPack");
			if (this.RewardPacks.Count == 0)
			{
				return DrillModelResult.NotEnoughCards;
			}
			RewardPackData rewardPackData = this.RewardPacks[0];
			DrillModelResult drillModelResult = this.ChangeDeck(rewardPackData.Pack, true);
			if (drillModelResult != 0)
			{
				return drillModelResult;
			}
			this.RewardPacks.RemoveAt(0);
			this.RewardPackOpen = true;
			this.GuaranteedCardId = rewardPackData.CardId;
			return DrillModelResult.OK;
		}

		/// <summary>
		/// Pays the deck's gold, goods and diamond costs unless the premium tutorial is running,
		/// then sets up and deals the deck as regular or instant. Missing deck data at this saloon
		/// level returns SaloonLevelTooLow before anything is charged.
		/// </summary>
		public DrillModelResult ChangeDeck(DeckName deckName, bool isInstant)
		{
			Debug.Log("ChangeDeck");
			CurrencyModel coins = this.Player.GetCurrency(CurrencyType.Coins);
			CurrencyModel goods = this.Player.GetCurrency(CurrencyType.Goods);
			CurrencyModel diamonds = this.Player.GetCurrency(CurrencyType.Diamonds);
			DeckData deckData = this.GameEconomyData.GetDeckData(deckName, this.GetSaloonLevel());
			if (deckData == null)
			{
				return DrillModelResult.SaloonLevelTooLow;
			}
			// All three balances are checked before any is subtracted, so a shortfall charges
			// nothing.
			if (!this.Player.Tutorial.InPremium && (coins.Value < deckData.GoldCost || goods.Value < deckData.GoodsCost || diamonds.Value < deckData.DiamondCost))
			{
				return DrillModelResult.NotEnoughCurrency;
			}
			if (!this.Player.Tutorial.InPremium)
			{
				coins.Subtract(deckData.GoldCost);
				goods.Subtract(deckData.GoodsCost);
				diamonds.Subtract(deckData.DiamondCost);
			}
			this.SetupDeck(deckName, isInstant);
			this.DrawCards();
			return DrillModelResult.OK;
		}

		/// <summary>
		/// Starts a deck by clearing its drawn list, the extra-card flags, CurrentDrawCount and
		/// SelectedCards. Setting up a regular deck also closes any instant deck. Without a saloon
		/// it returns with nothing changed.
		/// </summary>
		protected void SetupDeck(DeckName deckName, bool isInstant = false)
		{
			BuildingModel building = this.Player.Town.GetBuilding(BuildingType.Saloon);
			if (building == null)
			{
				return;
			}
			if (isInstant)
			{
				this.DrawnInstantDeckCards = null;
				this.CurrentInstantDeckType = deckName;
			}
			else
			{
				this.DrawnCards = null;
				this.CurrentDeckType = deckName;
				this.CurrentInstantDeckType = DeckName.None;
			}
			this.ExtraCardBought = false;
			this.ExtraCardDrawn = false;
			this.CurrentDrawCount = 0;
			this.SelectedCards = new List<string>();
			Debug.Log("Created a " + deckName);
		}

		/// <summary>
		/// ExtraDraw keeps the current count, since the decrement and DrawCards' increment cancel
		/// out, but redeals the hand so the larger GetDrawHands applies, including final-hand
		/// steering. ExtraCard and SilverPack end the cooldown and restart the regular deck, and
		/// SilverPack switches it to Silver. Other boosters do nothing.
		/// </summary>
		public void EnableBooster(BoosterType id)
		{
			if (id == BoosterType.ExtraDraw)
			{
				this.CurrentDrawCount--;
				this.DrawCards();
				return;
			}
			if (id != BoosterType.ExtraCard && id != BoosterType.SilverPack)
			{
				return;
			}
			if (id == BoosterType.SilverPack)
			{
				this.CurrentDeckType = DeckName.Silver;
			}
			this.CooldownTime = 0L;
			this.CooldownDuration = 0L;
			this.SetupDeck(this.CurrentDeckType);
			this.DrawCards();
		}

		/// <summary>
		/// Number of entries equal to cardId; string == compares by value.
		/// </summary>
		public int DrawnCount(List<string> cards, string cardId)
		{
			int count = 0;
			for (int i = 0; i < cards.Count; i++)
			{
				if (cards[i] == cardId)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Grants one card from CardRewards. Instant cards apply their effect, either currency
		/// through AddInstantCardReward or a cooldown boost of the "boost" parameter times 1000,
		/// and log an analytics event when Analytics is present. Other cards go to Troops. A null
		/// cardId grants nothing and just clears the offer.
		/// </summary>
		public DrillModelResult GetCardReward(string cardId, bool DiamondsAsBought, CardSource cardSource)
		{
			List<string> cardRewards = this.CardRewards;
			if (cardId != null)
			{
				if (!cardRewards.Contains(cardId))
				{
					return DrillModelResult.InvalidType;
				}
				CardData cardData = this.GameEconomyData.GetCardData(cardId);
				if (cardData.IsInstantCard())
				{
					if (cardData.EffectType == CardEffectType.GiveCurrency)
					{
						int amount = cardData.GetEffectParamInt("amount");
						if (amount > 0)
						{
							string currencyType = cardData.EffectParams["type"];
							this.AddInstantCardReward(currencyType, amount, DiamondsAsBought);
						}
					}
					else if (cardData.EffectType == CardEffectType.RecruitCooldownBoost)
					{
						int boostSeconds = cardData.GetEffectParamInt("boost");
						if (boostSeconds > 0)
						{
							this.BoostCooldown(boostSeconds * 1000);
						}
					}
					this.Player.Blackboard.IncreaseCounter("Counter.Cards.Collected", 1);
					this.Player.Blackboard.IncreaseCounter("Counter.MysteryPacks.Collected", 1);
					if (Manager.Analytics != null)
					{
						Dictionary<string, string> eventParams = new Dictionary<string, string>();
						eventParams.Add("card_name", cardData.Name.ToString());
						eventParams.Add("card_rank", cardData.Rank.ToString());
						eventParams.Add("card_troop_count", this.Player.Troops.Cards.Count.ToString());
						eventParams.Add("card_housing_space", this.Player.GetHousingSpace().ToString());
						eventParams.Add("card_source", cardSource.ToString());
						eventParams.Add("player_xp_level", this.Player.Level.ToString());
						Manager.Analytics.CreateEvent("carddraw", eventParams);
					}
				}
				else
				{
					// If AddCard fails, its result is returned and the offer stays in CardRewards.
					DrillModelResult drillModelResult = this.Player.Troops.AddCard(cardId, cardSource);
					if (drillModelResult != 0)
					{
						return drillModelResult;
					}
					this.Player.Blackboard.IncreaseCounter("Counter.Cards.Collected", 1);
					this.Player.Blackboard.IncreaseCounter("Counter.MysteryPacks.Collected", 1);
					switch (cardData.CharacterType)
					{
					case CharacterType.Gunslinger:
						this.Player.Blackboard.IncreaseCounter("Counter.Gunslingers.Collected", 1);
						break;
					case CharacterType.TinMan:
						this.Player.Blackboard.IncreaseCounter("Counter.Tinmen.Collected", 1);
						break;
					case CharacterType.FortyNiner:
						this.Player.Blackboard.IncreaseCounter("Counter.FortyNiners.Collected", 1);
						break;
					case CharacterType.Wrangler:
						this.Player.Blackboard.IncreaseCounter("Counter.Wranglers.Collected", 1);
						break;
					case CharacterType.Bigfoot:
						this.Player.Blackboard.IncreaseCounter("Counter.Bigfoots.Collected", 1);
						break;
					case CharacterType.GatlingGun:
						this.Player.Blackboard.IncreaseCounter("Counter.GatlingGuns.Collected", 1);
						break;
					case CharacterType.Shaman:
						this.Player.Blackboard.IncreaseCounter("Counter.Shamans.Collected", 1);
						break;
					case CharacterType.Mercenary:
						this.Player.Blackboard.IncreaseCounter("Counter.Mercenaries.Collected", 1);
						break;
					case CharacterType.Ranger:
						this.Player.Blackboard.IncreaseCounter("Counter.Rangers.Collected", 1);
						break;
					}
				}
			}
			cardRewards.Clear();
			return DrillModelResult.OK;
		}

		/// <summary>
		/// Adds the amount to the currency named by the string; null and unrecognized names add
		/// nothing. With DiamondsAsBought, diamonds go through AddBought.
		/// </summary>
		private void AddInstantCardReward(string instantEffectType, int amount, bool DiamondsAsBought)
		{
			if (instantEffectType == null)
			{
				return;
			}
			if (instantEffectType == "Coins")
			{
				this.Player.Coins.Add(amount, false, true);
				return;
			}
			if (instantEffectType == "Goods")
			{
				this.Player.Goods.Add(amount, false, true);
				return;
			}
			if (instantEffectType == "Steel")
			{
				this.Player.Steel.Add(amount, false, true);
				return;
			}
			if (instantEffectType == "Diamonds")
			{
				if (DiamondsAsBought)
				{
					this.Player.Diamonds.AddBought(amount, true);
				}
				else
				{
					this.Player.Diamonds.Add(amount, false, true);
				}
			}
		}

		/// <summary>
		/// Deals the next hand for whichever deck is current. CurrentDrawCount rises before the
		/// saloon check, so it rises even when nothing is dealt. Tutorial cases deal fixed hands.
		/// Otherwise each slot rolls a rarity from the deck's weights and takes one card from the
		/// weighted overload.
		/// </summary>
		protected void DrawCards()
		{
			this.CurrentDrawCount++;
			BuildingModel building = this.Player.Town.GetBuilding(BuildingType.Saloon);
			if (building == null)
			{
				return;
			}
			if (this.CurrentInstantDeckType == DeckName.None)
			{
				this.Cards.Clear();
			}
			else
			{
				if (this.InstantDeckCards == null)
				{
					this.InstantDeckCards = new List<string>();
				}
				this.InstantDeckCards.Clear();
			}
			// While the tutorial step is non-negative, the first two deals are fixed hands added
			// to Cards, and each deal marks the extra card as bought and drawn.
			if (this.Player.GetTutorialStep() >= 0 && !this.TutorialCardDrawnAmman)
			{
				string cardId = CardData.GetId(CardName.JakobAmmann, 1);
				this.Cards.Add(cardId);
				cardId = CardData.GetId(CardName.MrGoodyGoods, 1);
				this.Cards.Add(cardId);
				cardId = CardData.GetId(CardName.WealthyWilliam, 1);
				this.Cards.Add(cardId);
				this.TutorialCardDrawnAmman = true;
				this.ExtraCardBought = true;
				this.ExtraCardDrawn = true;
				Debug.Log("Draw count:" + this.CurrentDrawCount + " draws" + this.GetDrawHands(this.CurrentDeckType));
				return;
			}
			if (this.Player.GetTutorialStep() >= 0 && !this.TutorialCardDrawnSlinger)
			{
				string cardId = CardData.GetId(CardName.Gunslinger, 1);
				this.Cards.Add(cardId);
				cardId = CardData.GetId(CardName.MrGoodyGoods, 1);
				this.Cards.Add(cardId);
				cardId = CardData.GetId(CardName.WealthyWilliam, 1);
				this.Cards.Add(cardId);
				this.TutorialCardDrawnSlinger = true;
				this.ExtraCardBought = true;
				this.ExtraCardDrawn = true;
				Debug.Log("Draw count:" + this.CurrentDrawCount + " draws" + this.GetDrawHands(this.CurrentDeckType));
				return;
			}
			// The premium tutorial deals a fixed hand per draw count into InstantDeckCards: one
			// hand each for counts 1, 2 and 3, and the same hand for every count from 4 on. The
			// ExtraCard booster adds a fourth card.
			if (this.Player.Tutorial.InPremium)
			{
				if (this.CurrentDrawCount == 1)
				{
					string cardId = CardData.GetId(CardName.Gunslinger, 3);
					this.InstantDeckCards.Add(cardId);
					cardId = CardData.GetId(CardName.Gunslinger, 1);
					this.InstantDeckCards.Add(cardId);
					cardId = CardData.GetId(CardName.TinMan, 1);
					this.InstantDeckCards.Add(cardId);
					if (this.Player.HasBooster(BoosterType.ExtraCard))
					{
						cardId = CardData.GetId(CardName.WealthyWilliam, 2);
						this.InstantDeckCards.Add(cardId);
					}
				}
				else if (this.CurrentDrawCount == 2)
				{
					string cardId = CardData.GetId(CardName.MrGoodyGoods, 3);
					this.InstantDeckCards.Add(cardId);
					cardId = CardData.GetId(CardName.WealthyWilliam, 3);
					this.InstantDeckCards.Add(cardId);
					cardId = CardData.GetId(CardName.Gunslinger, 2);
					this.InstantDeckCards.Add(cardId);
					if (this.Player.HasBooster(BoosterType.ExtraCard))
					{
						cardId = CardData.GetId(CardName.TinMan, 1);
						this.InstantDeckCards.Add(cardId);
					}
				}
				else if (this.CurrentDrawCount == 3)
				{
					string cardId = CardData.GetId(CardName.GatlingGun, 1);
					this.InstantDeckCards.Add(cardId);
					cardId = CardData.GetId(CardName.WealthyWilliam, 2);
					this.InstantDeckCards.Add(cardId);
					cardId = CardData.GetId(CardName.Gunslinger, 2);
					this.InstantDeckCards.Add(cardId);
					if (this.Player.HasBooster(BoosterType.ExtraCard))
					{
						cardId = CardData.GetId(CardName.Gunslinger, 1);
						this.InstantDeckCards.Add(cardId);
					}
				}
				else
				{
					string cardId = CardData.GetId(CardName.Gunslinger, 3);
					this.InstantDeckCards.Add(cardId);
					cardId = CardData.GetId(CardName.WealthyWilliam, 3);
					this.InstantDeckCards.Add(cardId);
					cardId = CardData.GetId(CardName.TinMan, 1);
					this.InstantDeckCards.Add(cardId);
					if (this.Player.HasBooster(BoosterType.ExtraCard))
					{
						cardId = CardData.GetId(CardName.TinMan, 1);
						this.InstantDeckCards.Add(cardId);
					}
				}
				this.ExtraCardBought = true;
				this.ExtraCardDrawn = true;
				Debug.Log("Draw count:" + this.CurrentDrawCount + " draws" + this.GetDrawHands(this.CurrentInstantDeckType));
				return;
			}
			List<string> hand;
			List<string> drawn;
			DeckName deckName;
			if (this.CurrentInstantDeckType == DeckName.None)
			{
				hand = this.Cards;
				if (this.DrawnCards == null)
				{
					this.DrawnCards = new List<string>();
				}
				drawn = this.DrawnCards;
				deckName = this.CurrentDeckType;
			}
			else
			{
				hand = this.InstantDeckCards;
				if (this.DrawnInstantDeckCards == null)
				{
					this.DrawnInstantDeckCards = new List<string>();
				}
				drawn = this.DrawnInstantDeckCards;
				deckName = this.CurrentInstantDeckType;
			}
			// drawHands == CurrentDrawCount marks the last hand; only its last slot is passed
			// finalDraw, which enables target-value steering and the guaranteed card.
			int drawHands = this.GetDrawHands(deckName);
			DeckData deckData = this.GameEconomyData.GetDeckData(deckName, this.GetSaloonLevel());
			// Hand size is CardsPerHand plus the ExtraCard booster amount when that booster is
			// active.
			int handSize = deckData.CardsPerHand + ((!this.Player.HasBooster(BoosterType.ExtraCard)) ? 0 : this.GameEconomyData.GetBoosterData(BoosterType.ExtraCard).EffectAmount);
			for (int i = 0; i < handSize; i++)
			{
				// Example: CommonCards 70, RareCards 20, EpicCards 8 and LegendaryCards 2 give a
				// total of 100. A roll of 75 is not below 70 but is below 90, so the slot draws
				// from the Rare pool.
				int roll = (int)((deckData.CommonCards + deckData.RareCards + deckData.EpicCards + deckData.LegendaryCards) * this.Random.Next());
				if (roll < deckData.CommonCards)
				{
					this.AddFirstDrawn(hand, this.DrawCards(DrawDeckType.Common, 1, i == handSize - 1 && drawHands == this.CurrentDrawCount, hand, drawn, deckData.TargetValue, deckName));
				}
				else if (roll < deckData.CommonCards + deckData.RareCards)
				{
					this.AddFirstDrawn(hand, this.DrawCards(DrawDeckType.Rare, 1, i == handSize - 1 && drawHands == this.CurrentDrawCount, hand, drawn, deckData.TargetValue, deckName));
				}
				else if (roll < deckData.CommonCards + deckData.RareCards + deckData.EpicCards)
				{
					this.AddFirstDrawn(hand, this.DrawCards(DrawDeckType.Epic, 1, i == handSize - 1 && drawHands == this.CurrentDrawCount, hand, drawn, deckData.TargetValue, deckName));
				}
				else if (roll < deckData.CommonCards + deckData.RareCards + deckData.EpicCards + deckData.LegendaryCards)
				{
					this.AddFirstDrawn(hand, this.DrawCards(DrawDeckType.Legendary, 1, i == handSize - 1 && drawHands == this.CurrentDrawCount, hand, drawn, deckData.TargetValue, deckName));
				}
			}
			// The last slot may hold a steered card, so when the deck has a target value that card
			// is swapped into a randomly chosen slot.
			if (deckData.TargetValue > 0)
			{
				int slot = (int)(hand.Count * this.Random.Next());
				int index = hand.Count - 1;
				if (slot < index)
				{
					string value = hand[index];
					hand[index] = hand[slot];
					hand[slot] = value;
				}
			}
			this.HasUnseenCards = true;
		}

		/// <summary>
		/// An empty draw adds nothing, so the hand can come out short.
		/// </summary>
		private void AddFirstDrawn(List<string> hand, List<string> drawn)
		{
			if (drawn.Count > 0)
			{
				hand.Add(drawn[0]);
			}
		}

		/// <summary>
		/// Per-card weight for the given pool; None maps to 0.
		/// </summary>
		private int GetRarity(RecruitCard card, DrawDeckType type)
		{
			int result = 0;
			switch (type)
			{
			case DrawDeckType.Common:
				result = card.CardData.CommonDeck;
				break;
			case DrawDeckType.Rare:
				result = card.CardData.RareDeck;
				break;
			case DrawDeckType.Epic:
				result = card.CardData.EpicDeck;
				break;
			case DrawDeckType.Legendary:
				result = card.CardData.LegendaryDeck;
				break;
			case DrawDeckType.PVP:
				result = card.CardData.PVPDeck;
				break;
			case DrawDeckType.PVE:
				result = card.CardData.PVEDeck;
				break;
			case DrawDeckType.CampFull:
				result = card.CardData.CampFullDeck;
				break;
			case DrawDeckType.Ad:
				result = card.CardData.AdDeck;
				break;
			}
			return result;
		}

		/// <summary>
		/// Fills CardRewards with drawCount cards from the chosen pool. GuaranteedCardId is set
		/// aside during the draw, so the reward draw neither forces it in nor clears it, and it is
		/// restored afterwards. A short result returns Error and leaves CardRewards unchanged.
		/// </summary>
		public DrillModelResult DrawCardRewards(DrawDeckType type, int drawCount)
		{
			string guaranteedCardId = this.GuaranteedCardId;
			this.GuaranteedCardId = null;
			List<string> rewards = this.DrawCards(type, drawCount, true, null, null, 0, DeckName.None);
			this.GuaranteedCardId = guaranteedCardId;
			if (rewards != null && rewards.Count == drawCount)
			{
				this.CardRewards = rewards;
				return DrillModelResult.OK;
			}
			return DrillModelResult.Error;
		}

		/// <summary>
		/// True when deckName appears in the card's ExcludeFromDecks; a null list excludes nothing.
		/// </summary>
		protected bool IsExcluded(DeckName deckName, CardData cardData)
		{
			if (cardData.ExcludeFromDecks != null)
			{
				int i = 0;
				for (int count = cardData.ExcludeFromDecks.Count; i < count; i++)
				{
					if (deckName == cardData.ExcludeFromDecks[i])
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Weighted draw of drawCount cards from one pool. The pool holds cards unlocked at the
		/// saloon level and not yet locked, recruitable, not excluded for deckName, and with a
		/// nonzero weight for type. Each card's weight is its pool weight minus its copies in
		/// drawnCards, and every pick is appended to drawnCards, so repeats within a deck grow
		/// rarer.
		/// </summary>
		protected List<string> DrawCards(DrawDeckType type, int drawCount, bool finalDraw, List<string> currentCards = null, List<string> drawnCards = null, int deckTargetValue = 0, DeckName deckName = DeckName.None)
		{
			List<string> result = new List<string>();
			BuildingModel building = this.Player.Town.GetBuilding(BuildingType.Saloon);
			if (building == null)
			{
				return result;
			}
			List<RecruitCard> pool = new List<RecruitCard>();
			for (int i = 0; i < this.GameEconomyData.CardData.Count; i++)
			{
				CardData cardData = this.GameEconomyData.CardData[i];
				// A card is in range when SaloonLevelUnlock <= level < SaloonLevelLock.
				if (building.Level < cardData.SaloonLevelUnlock || building.Level >= cardData.SaloonLevelLock || !this.Player.Troops.CanRecruit(cardData.Id) || this.IsExcluded(deckName, cardData))
				{
					continue;
				}
				if (type == DrawDeckType.Common && cardData.CommonDeck == 0)
				{
					continue;
				}
				if (type == DrawDeckType.Rare && cardData.RareDeck == 0)
				{
					continue;
				}
				if (type == DrawDeckType.Epic && cardData.EpicDeck == 0)
				{
					continue;
				}
				if (type == DrawDeckType.Legendary && cardData.LegendaryDeck == 0)
				{
					continue;
				}
				if (type == DrawDeckType.PVE && cardData.PVEDeck == 0)
				{
					continue;
				}
				if (type == DrawDeckType.PVP && cardData.PVPDeck == 0)
				{
					continue;
				}
				if (type == DrawDeckType.CampFull && cardData.CampFullDeck == 0)
				{
					continue;
				}
				if (type != DrawDeckType.Ad || cardData.AdDeck != 0)
				{
					pool.Add(new RecruitCard(cardData));
				}
			}
			if (currentCards == null)
			{
				currentCards = new List<string>();
			}
			if (drawnCards == null)
			{
				if (deckTargetValue > 0)
				{
					Debug.LogError("DrawCards must not be called with deckTargetValue AND drawnCards null!");
				}
				drawnCards = new List<string>();
			}
			// Sum of CardValue over every card already drawn in this deck; it is the base for the
			// target-value check.
			int drawnValue = 0;
			for (int j = 0; j < drawnCards.Count; j++)
			{
				drawnValue += this.GameEconomyData.GetCardData(drawnCards[j]).CardValue;
			}
			for (int k = 0; k < drawCount; k++)
			{
				string steeredCardId = null;
				// Only the last pick of a final draw with a target value is steered.
				if (deckTargetValue > 0 && finalDraw && k == drawCount - 1)
				{
					// Example: a target of 100 and a drawnValue of 70 leave 30, so the candidates
					// are non-instant cards worth more than 30.
					int remainingValue = deckTargetValue - drawnValue;
					if (remainingValue > 0)
					{
						List<RecruitCard> candidates = new List<RecruitCard>();
						for (int l = 0; l < pool.Count; l++)
						{
							if (!pool[l].CardData.IsInstantCard() && pool[l].CardData.CardValue > remainingValue)
							{
								candidates.Add(pool[l]);
							}
						}
						// When no card exceeds the remainder, fall back to every non-instant card
						// that shares the highest value.
						if (candidates.Count == 0)
						{
							for (int m = 0; m < pool.Count; m++)
							{
								if (!pool[m].CardData.IsInstantCard())
								{
									candidates.Add(pool[m]);
								}
							}
							if (candidates.Count > 0)
							{
								// Sorts by value in descending order; the loop then counts how
								// many cards share the top value.
								candidates.CoctailSort(delegate(RecruitCard a, RecruitCard b)
								{
									return b.CardData.CardValue - a.CardData.CardValue;
								});
								int cardValue = candidates[0].CardData.CardValue;
								int count;
								for (count = 1; count < candidates.Count && candidates[count].CardData.CardValue == cardValue; count++)
								{
								}
								Debug.Log("Not enough high ranking cards got " + count + " with value " + cardValue);
								candidates = candidates.GetRange(0, count);
							}
							else
							{
								Debug.Log("Card filtering failed, no cards available.");
							}
						}
						if (candidates.Count > 0)
						{
							// The remainder cancels out in this comparison, so candidates end up
							// in ascending value order; with values 35, 40 and 50, the 35 card
							// comes first.
							candidates.CoctailSort((RecruitCard a, RecruitCard b) => a.CardData.CardValue - remainingValue - (b.CardData.CardValue - remainingValue));
							int closestValue = candidates[0].CardData.CardValue;
							int tiedCount;
							for (tiedCount = 1; tiedCount < candidates.Count && candidates[tiedCount].CardData.CardValue == closestValue; tiedCount++)
							{
							}
							// One of the cards tied at the lowest value is moved to the front at
							// random. The first candidate with fewer than two copies in the
							// current hand then becomes the steered card.
							int index = (int)(tiedCount * this.Random.Next());
							RecruitCard value = candidates[0];
							candidates[0] = candidates[index];
							candidates[index] = value;
							for (int n = 0; n < candidates.Count; n++)
							{
								if (this.DrawnCount(currentCards, candidates[n].CardId) < 2)
								{
									steeredCardId = candidates[n].CardId;
									break;
								}
							}
						}
					}
				}
				// Total weight over the pool; for example, a card with weight 5 already drawn
				// twice contributes 3.
				int totalWeight = 0;
				for (int poolIndex = 0; poolIndex < pool.Count; poolIndex++)
				{
					RecruitCard recruitCard = pool[poolIndex];
					totalWeight += this.GetRarity(recruitCard, type);
					totalWeight -= this.DrawnCount(drawnCards, recruitCard.CardId);
				}
				// No weight left in the pool: a Common draw returns what it has, and other types
				// replace this pick with one Common card.
				if (totalWeight <= 0)
				{
					if (type == DrawDeckType.Common)
					{
						Debug.LogError("No available common cards lvl:" + building.Level);
						return result;
					}
					Debug.LogWarning("No available " + type + " cards lvl:" + building.Level);
					List<string> commonDraw = this.DrawCards(DrawDeckType.Common, 1, k == drawCount - 1 && finalDraw, currentCards, drawnCards, 0, deckName);
					if (commonDraw.Count == 0)
					{
						return result;
					}
					string commonCardId = commonDraw[0];
					result.Add(commonCardId);
					drawnCards.Add(commonCardId);
					continue;
				}
				int roll = (int)(totalWeight * this.Random.Next());
				int skippedIndex = -1;
				// With a target value, each card already held twice in the current hand has its
				// weight taken out and the roll is redrawn over the rest. skippedIndex keeps the
				// last such card, which the selection loop below passes over.
				if (deckTargetValue > 0 && pool.Count > 1)
				{
					for (int poolIndex = 0; poolIndex < pool.Count; poolIndex++)
					{
						RecruitCard recruitCard = pool[poolIndex];
						if (this.DrawnCount(currentCards, recruitCard.CardId) >= 2)
						{
							skippedIndex = poolIndex;
							totalWeight -= this.GetRarity(recruitCard, type);
							totalWeight += this.DrawnCount(drawnCards, recruitCard.CardId);
							Debug.Log("Already had two of same, removed " + recruitCard.CardId);
							roll = (int)(totalWeight * this.Random.Next());
						}
					}
				}
				// Walks the cumulative weights, and the first card whose running total exceeds the
				// roll is picked.
				totalWeight = 0;
				for (int poolIndex = 0; poolIndex < pool.Count; poolIndex++)
				{
					RecruitCard recruitCard = pool[poolIndex];
					if (skippedIndex != -1 && poolIndex == skippedIndex)
					{
						continue;
					}
					totalWeight += this.GetRarity(recruitCard, type);
					totalWeight -= this.DrawnCount(drawnCards, recruitCard.CardId);
					if (roll < totalWeight)
					{
						// The steered card replaces the pick only when the pick would leave the
						// drawn value below the deck target. For example, a drawnValue of 70 plus
						// a pick worth 20 gives 90, which is below a target of 100, so the steered
						// card is used.
						if (steeredCardId != null && drawnValue + recruitCard.CardData.CardValue < deckTargetValue)
						{
							Debug.Log("CardDraw instead of " + recruitCard.CardId);
							Debug.Log("CardDraw selected " + steeredCardId + " to reach deck target value");
							result.Add(steeredCardId);
							drawnCards.Add(steeredCardId);
						}
						else
						{
							result.Add(recruitCard.CardId);
							drawnCards.Add(recruitCard.CardId);
							drawnValue += recruitCard.CardData.CardValue;
						}
						break;
					}
				}
			}
			// A guaranteed card is cleared once it turns up naturally. Otherwise, on the final
			// draw, it overwrites a random slot; this picks an index from result.Count, so an empty
			// list reaches Random.Next with zero.
			if (this.GuaranteedCardId != null)
			{
				if (result.Contains(this.GuaranteedCardId))
				{
					Debug.Log("Guaranteed card in hand");
					this.GuaranteedCardId = null;
				}
				if (finalDraw && this.GuaranteedCardId != null)
				{
					Debug.Log("Guaranteed card forced in to hand");
					int slot = this.Random.Next(result.Count);
					result[slot] = this.GuaranteedCardId;
				}
			}
			return result;
		}

		/// <summary>
		/// Lets callers mark the current hand as seen or unseen.
		/// </summary>
		public void SetHasUnseenCards(bool hasUnseenCards)
		{
			this.HasUnseenCards = hasUnseenCards;
		}

		/// <summary>
		/// Fills Cards with every card whose SaloonLevelUnlock is below 99, ignoring deck weights
		/// and draw counts.
		/// </summary>
		protected void SetupTestCards()
		{
			this.Cards.Clear();
			List<CardData> cardData = this.GameEconomyData.CardData;
			for (int i = 0; i < cardData.Count; i++)
			{
				if (cardData[i].SaloonLevelUnlock < 99)
				{
					this.Cards.Add(cardData[i].Id);
				}
			}
			Debug.Log("test cards " + this.Cards.Count);
			this.HasUnseenCards = true;
		}
	}
}
