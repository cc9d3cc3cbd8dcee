/*
 * Keeps a player's troop and town cards in Cards, grouped by character type in game-economy order
 * with higher ranks first within a type. From Cards it builds the healing queue of injured used
 * troops and the Defenders list, which places troops in camps. SetPlayer must be called before
 * most methods because they read Player. Start resolves each card's CardData and then builds the
 * queue and the defenders. In battle UseCard spends DeploymentPoints, StartHealing then queues the
 * injured, and Tick counts down their PartyTime, holding time back while the manager is not in its
 * Normal state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WestModel
{
    /// <summary>
    /// Members without JsonIgnore are serialized; the JsonIgnore members are runtime state that
    /// Start rebuilds or that is set during play.
    /// </summary>
    public class TroopsModel
        : DrillModelObject
    {
        // public fields
        public List<TroopCard> Cards { get; set; }
        /// <summary>
        /// Holds the time passed to Tick while the manager is not Normal; the next normal Tick adds
        /// it to deltaTime and resets it to zero.
        /// </summary>
        public long PendingTick { get; set; }
        /// <summary>
        /// Holds the effect "group" ids of combine sets that have already been used; CanRecruit
        /// refuses any combine card whose group is listed here.
        /// </summary>
        public List<int> UsedCombineGroups { get; set; }

        /// <summary>
        /// UseCard spends this budget and EarnDeploymentPoints raises it; GetAvailableTroopAmount
        /// caps its counts by it.
        /// </summary>
        [JsonIgnore]
        public int DeploymentPoints { get; set; }
        /// <summary>
        /// A second budget that rises with DeploymentPoints but is drawn down only by
        /// ReserveTroopsByCharacterType, so reserving troops never lowers the points UseCard
        /// checks.
        /// </summary>
        [JsonIgnore]
        public int ReservedDeploymentPoints { get; set; }
        /// <summary>
        /// Holds the sum of PartyTime over the healing queue. TickHealing lowers it, never below
        /// zero. BoostParty and FinishParty treat zero as nothing to heal.
        /// </summary>
        [JsonIgnore]
        public long TotalHealingTime { get; protected set; }
        [JsonIgnore]
        public List<TroopCard> HealingQueue { get; protected set; }
        [JsonIgnore]
        public List<TroopCard> Defenders { get; protected set; }
        [JsonIgnore]
        public PlayerModel Player { get; protected set; }

        public TroopsModel()
            : base()
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // Only these two lists are created here; HealingQueue and Defenders are built in
            // Start.
            Cards = new List<TroopCard>();
            UsedCombineGroups = new List<int>();
        }

        public override bool IsValid()
        {
            return Player != null
                && Cards != null;
        }

        public override void Start()
        {
            base.Start();
            // CardData must be resolved from CardId before the setup calls below, because both of
            // them read CardData.
            for (int i = 0; i < Cards.Count; ++i)
                Cards[i].CardData = GameEconomyData.GetCardData(Cards[i].CardId);
            SetupHealingQueue();
            SetupDefenders();
        }

        /// <summary>
        /// Clears only Cards. HealingQueue and Defenders keep their entries, and no change is
        /// notified.
        /// </summary>
        public void RemoveAllCards()
        {
            Cards.Clear();
        }

        // card_id += amount_to_add
        public void AddFakeCard(string cardId, int amount)
        {
            // Each copy goes through the ordered insert with no housing check, source, CreateTime,
            // notification or defender rebuild; an amount of zero or less adds nothing.
            for (int i = 0; i < amount; ++i)
            {
                TroopCard card = new TroopCard(GameEconomyData.GetCardData(cardId));
                AddCardToList(card);
            }
        }

        /// <summary>
        /// Counts distinct owned card ids with no character type that can be combined now. The
        /// next-rank card must exist, the unused copies must reach its CombineCount, and the saloon
        /// must meet its SaloonLevelUnlock. Example: 3 unused copies, CombineCount 3, unlock level
        /// 2 and saloon level 2 add one. Returns 0 without a saloon.
        /// </summary>
        public int GetCombineCardTownAmount()
        {
            BuildingModel saloonModel = Player.Town.GetBuilding(BuildingType.Saloon);
            if (ReferenceEquals(saloonModel, null))
                return 0;

            int available = 0;
            List<string> cardTypes = GetAvailableCardTypes();
            for (int t = 0; t < cardTypes.Count; t++)
            {
                string cardId = cardTypes[t];
                CardData cardData = GameEconomyData.GetCardData(cardId);

                if (cardData.CharacterType != CharacterType.None)
                    continue;
                
                int amount = GetAvailableCardAmount(cardId);
                int combineCount = 0;
                // The int.MaxValue default and combineCount 0 together make a card with no next
                // rank fail the test below.
                int saloonLevelUnlock = int.MaxValue;
                CardData combinedCardData = GetCombinedCard(cardData);
                if (!ReferenceEquals(combinedCardData, null))
                {
                    combineCount = combinedCardData.CombineCount;
                    saloonLevelUnlock = combinedCardData.SaloonLevelUnlock;
                }

                if (amount >= combineCount
                    && combineCount > 0
                    && saloonModel.Level >= saloonLevelUnlock)
                    available++;
            }

            return available;
        }

        /// <summary>
        /// Same count as GetCombineCardTownAmount, but only for cards that have a character type.
        /// </summary>
        public int GetCombineCardBattleAmount()
        {
            BuildingModel saloonModel = Player.Town.GetBuilding(BuildingType.Saloon);
            if (ReferenceEquals(saloonModel, null))
                return 0;

            int available = 0;
            List<string> cardTypes = GetAvailableCardTypes();
            for (int t = 0; t < cardTypes.Count; t++)
            {
                string cardId = cardTypes[t];
                CardData cardData = GameEconomyData.GetCardData(cardId);
                
                if (cardData.CharacterType == CharacterType.None)
                    continue;

                int amount = GetAvailableCardAmount(cardId);
                int combineCount = 0;
                int saloonLevelUnlock = int.MaxValue;
                CardData combinedCardData = GetCombinedCard(cardData);
                if (!ReferenceEquals(combinedCardData, null))
                {
                    combineCount = combinedCardData.CombineCount;
                    saloonLevelUnlock = combinedCardData.SaloonLevelUnlock;
                }

                if (amount >= combineCount
                    && combineCount > 0
                    && saloonModel.Level >= saloonLevelUnlock)
                    available++;
            }

            return available;
        }

        /// <summary>
        /// Counts only Defenders entries, so copies that SetupDefenders did not place in a camp are
        /// not included.
        /// </summary>
        public int GetTroopAmountInCamp(string cardId, int campId)
        {
            int result = 0;
            for (int i = 0; i < Defenders.Count; ++i)
            {
                TroopCard card = Defenders[i];
                if (card.CampId == campId && card.CardId == cardId)
                    result++;
            }
            return result;
        }

        /// <summary>
        /// Returns the first defender found for each distinct card id in the camp and skips cards
        /// without a character type.
        /// </summary>
        public List<TroopCard> GetTroopTypesInCamp(int campId)
        {
            List<TroopCard> matches = new List<TroopCard>();

            List<string> cardIds = new List<string>();

            for (int i = 0; i < Defenders.Count; ++i)
            {
                TroopCard card = Defenders[i];
                if (card.CampId == campId)
                {
                    if (!cardIds.Contains(card.CardId))
                    {
                        if (card.CardData.CharacterType != CharacterType.None)
                        {
                            cardIds.Add(card.CardId);
                            matches.Add(card);
                        }
                    }
                }
            }

            return matches;
        }

        /// <summary>
        /// Example: if 500 was held while the manager was not Normal, a later Tick(100) in Normal
        /// state heals with 600.
        /// </summary>
        public override void Tick(long deltaTime)
        {
            if (Manager.State != DrillModelManagerState.Normal)
            {
                PendingTick += deltaTime;
                return;
            }
            else if (PendingTick > 0)
            {
                Debug.Log("TroopsModel.Tick PendingTick " + PendingTick);
                deltaTime += PendingTick;
                PendingTick = 0;
            }

            TickHealing(deltaTime);
        }

        /// <summary>
        /// Has two modes. With CharacterType.None, time drains the queue head first. With a type
        /// given, every queued card of that type finishes at once.
        /// </summary>
        protected void TickHealing(long deltaTime, CharacterType characterType = CharacterType.None)
        {
            // The whole delta comes off the total in both modes, clamped at zero.
            TotalHealingTime = Math.Max(TotalHealingTime - deltaTime, 0);

            if (characterType == CharacterType.None)
            {
                // Only the head card counts down, and leftover time carries on to the next card.
                // Example: PartyTimes 300 and 500 with elapsed 400 finish the first card and leave
                // the second at 400.
                long elapsed = deltaTime;
                while (HealingQueue.Count > 0)
                {
                    TroopCard card = HealingQueue[0];

                    if (card.PartyTime <= elapsed)
                    {
                        elapsed -= card.PartyTime;
                        card.PartyTime = 0;
                        card.Used = false;
                        card.Reserved = false;
                        card.Injured = false;
                        // Change events are sent only when the visit mode is None or Visit.
                        if ((Manager.VisitMode == BaseModel.VisitMode.None) || (Manager.VisitMode == BaseModel.VisitMode.Visit))
                        {
                            NotifyChange("end-party", card);
                        }

                        // Moves every queued healing character up one display position, including
                        // the finishing card's own character, before that card is removed.
                        for (int i = 0; i < HealingQueue.Count; ++i)
                        {
                            CharacterModel model = HealingQueue[i].QueueCharacter;
                            if (model != null && model.IsHealing)
                            {
                                model.CharacterController.SetHealingQueuePosition(model.CharacterController.HealingQueuePosition - 1);
                            }
                        }
                        if (card.QueueCharacter != null)
                        {
                            card.QueueCharacter.IsHealing = false;
                        }
                        card.QueueCharacter = null;
                        HealingQueue.RemoveAt(0);
                        // After each removal, "start-healing" is sent for the next head or
                        // "healing-completed" when the queue is empty.
                        if (HealingQueue.Count > 0)
                        {
                            if ((Manager.VisitMode == BaseModel.VisitMode.None) || (Manager.VisitMode == BaseModel.VisitMode.Visit))
                            {
                                NotifyChange("start-healing");
                            }
                        }
                        if (HealingQueue.Count == 0)
                        {
                            if ((Manager.VisitMode == BaseModel.VisitMode.None) || (Manager.VisitMode == BaseModel.VisitMode.Visit))
                            {
                                NotifyChange("healing-completed");
                            }
                        }
                    }
                    else
                    {
                        // Partial progress is stored on the head card, and the loop stops there.
                        card.PartyTime -= elapsed;
                        break;
                    }
                }
            }
            else
            {
                // In this mode cards finish no matter how much PartyTime they have left; deltaTime
                // only changes TotalHealingTime above.
                long elapsed = deltaTime;
                // The matches are collected first so that removing them from HealingQueue does not
                // disturb the scan.
                List<TroopCard> healed = new List<TroopCard>();

                for(int i = 0; i < HealingQueue.Count; i ++)
                {
                    if (HealingQueue[i].CardData.CharacterType == characterType)
                    {
                        healed.Add(HealingQueue[i]);
                    }
                }

                for (int i = 0; i < healed.Count; ++i)
                {
                    TroopCard card = healed[i];
                    elapsed -= card.PartyTime;
                    card.PartyTime = 0;
                    card.Used = false;
                    card.Reserved = false;
                    card.Injured = false;
                    if (card.QueueCharacter != null)
                    {
                        // The healed character gets position -1, and each card behind it in the
                        // queue moves up one.
                        card.QueueCharacter.CharacterController.SetHealingQueuePosition(-1);

                        for (int j = HealingQueue.IndexOf(card) + 1; j < HealingQueue.Count; ++j)
                        {
                            HealingQueue[j].QueueCharacter.CharacterController.SetHealingQueuePosition(HealingQueue[j].QueueCharacter.CharacterController.HealingQueuePosition - 1);
                        }
                    }
                    if (card.QueueCharacter != null)
                    {
                        card.QueueCharacter.IsHealing = false;
                    }
                    card.QueueCharacter = null;
                    HealingQueue.Remove(card);
                }
                // The same end events as in the normal mode are sent once, after all cards of the
                // type are removed.
                if (HealingQueue.Count > 0)
                {
                    if ((Manager.VisitMode == BaseModel.VisitMode.None) || (Manager.VisitMode == BaseModel.VisitMode.Visit))
                    {
                        NotifyChange("start-healing");
                    }
                }
                if (HealingQueue.Count == 0)
                {
                    if ((Manager.VisitMode == BaseModel.VisitMode.None) || (Manager.VisitMode == BaseModel.VisitMode.Visit))
                    {
                        NotifyChange("healing-completed");
                    }
                }
            }
        }


        public void SetPlayer(PlayerModel player)
        {
            Player = player;
        }

        /// <summary>
        /// Sums HousingSpace over every card, including used cards and town cards.
        /// </summary>
        public int GetHousingSpace()
        {
            int housingSpace = 0;
            for (int i = 0; i < Cards.Count; ++i)
            {
                housingSpace += Cards[i].CardData.HousingSpace;
            }
            return housingSpace;
        }

        /// <summary>
        /// Needs Player to be set. Adds a card with no housing check, rebuilds defenders, notifies
        /// "add" and always returns OK.
        /// </summary>
        public DrillModelResult AddBoughtCard(string cardId)
        {
            CardData cardData = GameEconomyData.GetCardData(cardId);
            TroopCard result = new TroopCard(cardData);
            result.CardSource = CardSource.Bought;
            result.CreateTime = Player.LifeTime;
            AddCardToList(result);
            SetupDefenders();
            NotifyChange("add", result);
            return DrillModelResult.OK;
        }

        /// Teruggeeft DrillModelResult of het gelukt is een personage toe te voegen aan de speler.
        public DrillModelResult AddCard(string cardId, CardSource cardSource)
        {
            CardData cardData = GameEconomyData.GetCardData(cardId);
            int addedHousingSpace = cardData.HousingSpace;
            // The capacity check is skipped when there is no Player or during Tutorial.InPremium.
            // Example: 18 space used plus a card of 3 against a capacity of 20 gives
            // NotEnoughCapacity.
            if (Player != null && false == Player.Tutorial.InPremium)
            {
                if (GetHousingSpace() + addedHousingSpace > Player.GetHousingSpace())
                {
                    Debug.LogError("Not enough housing space for character " + cardId);
                    return DrillModelResult.NotEnoughCapacity;
                }
            }

            TroopCard result = new TroopCard(cardData);
            result.CardSource = cardSource;
            if (Player != null)
            {
                result.CreateTime = Player.LifeTime;
                // Only rank 5 cards raise the legendary counter.
                if (cardData.Rank == 5)
                    Player.Blackboard.IncreaseCounter("Counter.Legendary.Merged", 1);
            }
            AddCardToList(result);
            // The card_housing_space property sends the player's housing capacity, not the space
            // already in use.
            if (Manager.Analytics != null && Player != null)
            {
                int housingSpace = Player != null ? Player.GetHousingSpace() : 0; 
                Dictionary < string, string > properties = new Dictionary<string, string>();
                properties.Add("card_name", cardData.Name.ToString());
                properties.Add("card_rank", cardData.Rank.ToString());
                properties.Add("card_troop_count", Cards.Count.ToString());
                properties.Add("card_housing_space", housingSpace.ToString());
                properties.Add("card_source", cardSource.ToString());
                properties.Add("player_xp_level", Player.Level.ToString());
                Manager.Analytics.CreateEvent("carddraw", properties);
            }

            // Defenders are rebuilt after every add so camp placement reflects the new card.
            SetupDefenders();
            NotifyChange("add", result);
            return DrillModelResult.OK;
        }

        /// <summary>
        /// Inserts the card before the first card whose type comes later in
        /// GameEconomyData.CardData, or which has the same type and a lower rank. Otherwise the
        /// card is appended. Example: adding A rank 2 to [A r3, A r2, B r1] skips both A cards,
        /// because neither rank is lower, and lands at index 2 before B.
        /// </summary>
        public void AddCardToList(TroopCard troop)
        {
            int placeIndex = Cards.Count;
            for (int i = 0; i < Cards.Count; i++)
            {
                if (RelativeOrderInGED(troop.CardData.CharacterType, Cards[i].CardData.CharacterType) <= 0)
                {
                    if ((troop.CardData.CharacterType == Cards[i].CardData.CharacterType && Cards[i].CardData.Rank < troop.CardData.Rank) ||
                        troop.CardData.CharacterType != Cards[i].CardData.CharacterType)
                    {
                        placeIndex = i;
                        break;
                    }
                }
            }
            Cards.Insert(placeIndex, troop);
        }

        /// <summary>
        /// Removes one copy at a time and stops at the first failure; copies removed before the
        /// failure stay removed.
        /// </summary>
        public DrillModelResult RemoveCards(string cardId, int amount)
        {
            for (int i = 0; i < amount; ++i)
            {
                DrillModelResult result = RemoveCard(cardId);
                if (result != DrillModelResult.OK)
                    return result;
            }
            return DrillModelResult.OK;
        }

        /// <summary>
        /// Only unused copies can be removed, and the first one found is taken. Defenders are not
        /// rebuilt here.
        /// </summary>
        public DrillModelResult RemoveCard(string cardId)
        {
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.CardId == cardId && card.Used == false)
                {
                    bool result = Cards.Remove(card);
                    Debug.Log("Remove result: " + result);
                    NotifyChange("remove", card);
                    return DrillModelResult.OK;
                }
            }
            Debug.LogError("Failed to remove card " + cardId);
            return DrillModelResult.InvalidType;
        }

        /// <summary>
        /// Checks run in this order: next rank exists, saloon level, enough unused copies, then all
        /// three currencies. Currencies are spent before the copies are removed and the merged card
        /// is added through AddCard. Example: CombineCount 3 with 2 unused copies returns
        /// NotEnoughCards.
        /// </summary>
        public DrillModelResult CombineCards(string cardId)
        {
            CardData combinedCardData = GetCombinedCard(GameEconomyData.GetCardData(cardId));
            if (ReferenceEquals(combinedCardData, null))
                return DrillModelResult.InvalidType;

            BuildingModel saloonModel = Player.Town.GetBuilding(BuildingType.Saloon);
            if (combinedCardData.SaloonLevelUnlock > saloonModel.Level)
                return DrillModelResult.SaloonLevelTooLow;

            int available = GetAvailableCardAmount(cardId);

            if (available < combinedCardData.CombineCount)
                return DrillModelResult.NotEnoughCards;

            CurrencyModel coins = Player.GetCurrency(CurrencyType.Coins);
            CurrencyModel goods = Player.GetCurrency(CurrencyType.Goods);
            CurrencyModel steel = Player.GetCurrency(CurrencyType.Steel);
            if (coins.Value < combinedCardData.CombineCostCoins || goods.Value < combinedCardData.CombineCostGoods || steel.Value < combinedCardData.CombineCostSteel)
                return DrillModelResult.NotEnoughCurrency;
            coins.Subtract(combinedCardData.CombineCostCoins);
            goods.Subtract(combinedCardData.CombineCostGoods);
            steel.Subtract(combinedCardData.CombineCostSteel);

            DrillModelResult removeResult = RemoveCards(cardId, combinedCardData.CombineCount);
            if (removeResult != DrillModelResult.OK)
                return removeResult;

            return AddCard(combinedCardData.Id, CardSource.Merge);
        }

        /// <summary>
        /// Returns the first economy entry with the same Name and the next Rank, or null when none
        /// exists.
        /// </summary>
        public CardData GetCombinedCard(CardData cardData)
        {
            for (int i = 0; i < GameEconomyData.CardData.Count; ++i)
            {
                CardData data = GameEconomyData.CardData[i];
                if (data.Name == cardData.Name && data.Rank == cardData.Rank + 1)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the first unused copy. If it costs more than DeploymentPoints, the call returns
        /// NotEnoughPoints at once. A used card stays in Cards marked Used, unlike instant and
        /// combine cards.
        /// </summary>
        public DrillModelResult UseCard(string cardId)
        {
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.CardId == cardId && false == card.Used)
                {
                    if (DeploymentPoints >= card.CardData.DeploymentCost)
                    {
                        DeploymentPoints -= card.CardData.DeploymentCost;
                        card.Used = true;
                        NotifyChange("use", card);
                        return DrillModelResult.OK;
                    }
                    else
                    {
                        return DrillModelResult.NotEnoughPoints;
                    }
                }
            }
            Debug.LogError("Failed to use card " + cardId);
            return DrillModelResult.InvalidType;
        }

        /// <summary>
        /// Raises both budgets by the destroyed building's reward.
        /// </summary>
        public void EarnDeploymentPoints(BuildingModel destroyedModel)
        {
            DeploymentPoints += destroyedModel.LevelData.DeploymentPointReward;
            ReservedDeploymentPoints += destroyedModel.LevelData.DeploymentPointReward;
            NotifyChange("earn", destroyedModel);
        }

        /// <summary>
        /// Acts on the first card with the id, without checking Used. It needs the whole set,
        /// applies the effect with that card's data, records the group and removes every card in
        /// the set from Cards.
        /// </summary>
        public DrillModelResult UseCombineCard(string cardId, DrillModelObject model)
        {
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.CardId == cardId)
                {
                    DrillModelResult result = DrillModelResult.Error;
                    List<TroopCard> toBeRemoved;
                    if (HasWholeSet(cardId, out toBeRemoved))
                    {
                        result = CardEffects.ApplyInstantEffect(model, card.CardData);

                        if (result == DrillModelResult.OK)
                        {
                            int groupId = card.CardData.GetEffectParamInt("group");
                            UsedCombineGroups.Add(groupId);

                            for (int j = 0; j < toBeRemoved.Count; ++j)
                            {
                                TroopCard setCard = toBeRemoved[j];
                                Cards.Remove(setCard);
                                setCard.Used = true;
                                NotifyChange("use", setCard);
                            }
                        }
                    }
                    else
                    {
                        result = DrillModelResult.Error;
                    }

                    return result;
                }
            }
            Debug.LogError("Failed to use card " + cardId);
            return DrillModelResult.InvalidType;
        }

        /// <summary>
        /// Uses the first card with the id: a non-combine card returns false. Otherwise it collects
        /// cards whose "group" parameter matches and returns true once the count reaches
        /// GetCombineSetSize. troopCards may hold partial matches when false is returned.
        /// </summary>
        public bool HasWholeSet(string cardId, out List<TroopCard> troopCards)
        {
            troopCards = new List<TroopCard>();
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.CardId == cardId)
                {
                    if (card.CardData.EffectType != CardEffectType.Combine)
                        return false;

                    int combineIndicesAmount = 0;
                    for (int j = 0; j < Cards.Count; ++j)
                    {
                        if (card.CardData.EffectParams != null && Cards[j].CardData.EffectParams != null &&
                            card.CardData.GetEffectParamInt("group") == Cards[j].CardData.GetEffectParamInt("group"))
                        {
                            combineIndicesAmount++;
                            troopCards.Add(Cards[j]);
                        }

                        if (combineIndicesAmount == GetCombineSetSize(card.CardId))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts economy entries with effect parameters that share this card's group. Example:
        /// three entries in group 4 give 3. Non-combine cards give 0.
        /// </summary>
        public int GetCombineSetSize(string cardId)
        {
            CardData cardData = GameEconomyData.GetCardData(cardId);
            if (cardData.EffectType != CardEffectType.Combine)
                return 0;
            int combineIndicesAmount = 0;
            for (int j = 0; j < GameEconomyData.CardData.Count; ++j)
            {
                CardData curCard = GameEconomyData.CardData[j];
                if (curCard.EffectParams != null &&
                    curCard.GetEffectParamInt("group") == GameEconomyData.GetCardData(cardId).GetEffectParamInt("group"))
                {
                    combineIndicesAmount++;
                }
            }
            return combineIndicesAmount;
        }

        /// <summary>
        /// Looks only at owned cards, so it returns null when no copy is held.
        /// </summary>
        public CardData GetCardData(string cardId)
        {
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.CardId == cardId)
                {
                    return card.CardData;
                }
            }
            return null;
        }

        /// <summary>
        /// On OK the first card with the id is removed from Cards, marked Used and counted as an
        /// activated town card; on other results the card stays.
        /// </summary>
        public DrillModelResult UseInstantCard(string cardId, DrillModelObject model)
        {
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.CardId == cardId)
                {
                    DrillModelResult result = CardEffects.ApplyInstantEffect(model, card.CardData);

                    if (result == DrillModelResult.OK)
                    {
                        Cards.Remove(card);
                        card.Used = true;
                        Player.Blackboard.IncreaseCounter("Counter.TownCards.Activated", 1);
                        NotifyChange("use", card);
                    }

                    return result;
                }
            }
            Debug.LogError("Failed to use card " + cardId);
            return DrillModelResult.InvalidType;
        }

        public int GetCardAmount(string cardId)
        {
            int amount = 0;
            for (int i = 0; i < Cards.Count; ++i)
            {
                if (Cards[i].CardId == cardId)
                {
                    amount++;
                }
            }
            return amount;
        }

        /// <summary>
        /// Unlike GetCardAmount, copies marked Used are not counted.
        /// </summary>
        public int GetAvailableCardAmount(string cardId)
        {
            int amount = 0;
            for (int i = 0; i < Cards.Count; ++i)
            {
                if (Cards[i].CardId == cardId && Cards[i].Used == false)
                {
                    amount++;
                }
            }
            return amount;
        }

        public int GetTotalTroopAmount()
        {
            int amount = 0;
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.CardData.CharacterType != CharacterType.None)
                    amount++;
            }
            return amount;
        }

        /// <summary>
        /// A null cardId matches every card; only unused cards add their HousingSpace.
        /// </summary>
        public int GetTakenTroopHousingSpace(string cardId)
        {
            int amount = 0;
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.CardId == cardId || cardId == null)
                {
                    if (card.Used == false)
                        amount += card.CardData.HousingSpace;
                }
            }
            return amount;
        }

        /// <summary>
        /// Returns the smaller of the unused copies and what DeploymentPoints can pay for. Example:
        /// 5 copies costing 3 with 10 points give 15 &gt; 10, so 10 / 3 = 3. A cost of 0 never
        /// passes the test, so the division is not reached.
        /// </summary>
        public int GetAvailableTroopAmount(string cardId)
        {
            CardData cardData = GameEconomyData.GetCardData(cardId);
            if (cardData.CharacterType == CharacterType.None)
                return 0;

            int amount = 0;
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.CardId == cardId && card.Used == false)
                {
                    amount++;
                }
            }

            if (amount * cardData.DeploymentCost > DeploymentPoints)
            {
                amount = DeploymentPoints / cardData.DeploymentCost;
            }
            return amount;
        }

        /// <summary>
        /// Counts unused cards that have a character type; a null cardId matches all cards.
        /// </summary>
        public int GetAvailableTroopAmountNoInstant(string cardId)
        {
            int amount = 0;
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.CardId == cardId || cardId == null)
                {
                    if (card.Used == false && card.CardData.CharacterType != CharacterType.None)
                        amount++;
                }
            }
            return amount;
        }

        /// <summary>
        /// When includeUsed is true, both the Used and the Reserved flags are ignored.
        /// </summary>
        public string GetAvailableTroopByCharacterType(CharacterType type, bool includeUsed = false)
        {
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.CardData.CharacterType == type)
                {
                    if (includeUsed || false == card.Used)
                    {
                        if (includeUsed || false == card.Reserved)
                        {
                            return card.CardId;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The cap is DeployAmount from the type's level-1 data. Cards are marked Reserved while
        /// ReservedDeploymentPoints can pay, stopping at the first card it cannot. Example: cap 2,
        /// cost 2 and 5 points reserve two cards and leave 1.
        /// </summary>
        public List<TroopCard> ReserveTroopsByCharacterType(CharacterType type)
        {
            int availableByType = GameEconomyData.GetCharacterData(type).GetLevelData(1).DeployAmount;

            List<TroopCard> availableCards = new List<TroopCard>();
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.CardData.CharacterType == type && false == card.Used && false == card.Reserved)
                {
                    if (card.CardData.DeploymentCost > ReservedDeploymentPoints)
                        break;

                    ReservedDeploymentPoints -= card.CardData.DeploymentCost;
                    card.Reserved = true;
                    availableCards.Add(card);

                    availableByType--;
                    if (availableByType < 1)
                        break;
                }
            }
            return availableCards;
        }

        /// <summary>
        /// Returns distinct types in Cards order and skips cards with no character type.
        /// </summary>
        public List<CharacterType> GetAvailableTroopCharacterTypes(bool includeUsed = false)
        {
            List<CharacterType> availableTypes = new List<CharacterType>();
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (!availableTypes.Contains(card.CardData.CharacterType))
                {
                    if (card.CardData.CharacterType != CharacterType.None)
                    {
                        if (includeUsed || false == card.Used)
                        {
                            availableTypes.Add(card.CardData.CharacterType);
                        }
                    }
                }
            }
            return availableTypes;
        }

        public int GetAvailableTroopCharacterCount(CharacterType type, bool includeUsed = false)
        {
            int amount = 0;
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.CardData.CharacterType == type)
                {
                    if (includeUsed || false == card.Used)
                    {
                        if (includeUsed || false == card.Reserved)
                        {
                            amount++;
                        }
                    }
                }
            }
            return amount;
        }

        /// <summary>
        /// Returns distinct ids in Cards order, including used cards and town cards.
        /// </summary>
        public List<string> GetAvailableCardTypes()
        {
            List<string> availableCards = new List<string>();
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (!availableCards.Contains(card.CardId))
                {
                    availableCards.Add(card.CardId);
                }
            }
            return availableCards;
        }

        public int GetTroopsHealingAmount()
        {
            return HealingQueue.Count;
        }

        /// <summary>
        /// Handles used cards that have no time left. Injured ones get a fresh duration, others
        /// become unused, and all lose Reserved. Used injured cards that still have PartyTime keep
        /// their current timers. "begin-healing" is sent only when the queue is not empty, and the
        /// attack target is always cleared.
        /// </summary>
        public DrillModelResult StartHealing()
        {
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.Used && card.PartyTime == 0)
                {
                    if (card.Injured)
                    {
                        card.PartyDuration = GetHealingDuration(card);
                        card.PartyTime = card.PartyDuration;
                    }
                    else
                    {
                        card.Used = false;
                    }
                    card.Reserved = false;
                }
            }
            SetupHealingQueue();
            TotalHealingTime = GetHealingQueueTime();
            if (HealingQueue.Count > 0)
            {
                NotifyChange("begin-healing", null);
            }
            NotifyChange("healing-change", null);

            Manager.Player.Map.SetAttackTarget(null);
            
            return DrillModelResult.OK;
        }

        /// <summary>
        /// Leaves PartyTime and queue membership as they are; only the Injured flag and each queued
        /// character's IsHealing change.
        /// </summary>
        public void ClearInjured()
        {
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                card.Injured = false;
                if (card.QueueCharacter != null)
                {
                    card.QueueCharacter.IsHealing = false;
                }
            }
        }

        /// <summary>
        /// Marks at most one card: the first used, uninjured card whose type matches and whose Rank
        /// equals level.
        /// </summary>
        public void SetInjured(CharacterType type, int level)
        {
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.Used && card.Injured == false && card.CardData.CharacterType == type && card.CardData.Rank == level)
                {
                    card.Injured = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Advances the queue in the normal head-first mode; returns NotBuilding when nothing is
        /// pending.
        /// </summary>
        public DrillModelResult BoostParty(long time)
        {
            if (TotalHealingTime > 0)
            {
                TickHealing(time, CharacterType.None);
                return DrillModelResult.OK;
            }
            return DrillModelResult.NotBuilding;
        }

        /// <summary>
        /// Charges one unit per matching queued card plus TimeToDiamonds of the remaining time.
        /// Example: two queued cards with type None cost 2 + TimeToDiamonds(TotalHealingTime).
        /// </summary>
        public int GetPartyFinishCost(CharacterType characterType)
        {
            int cost = 0;

            for (int i = 0; i < HealingQueue.Count; i++)
            {
                TroopCard card = HealingQueue[i];

                if (characterType == card.CardData.CharacterType || characterType == CharacterType.None)
                {
                    cost ++;
                }
            }

            if (characterType != CharacterType.None)
            {
                cost += Manager.GameEconomyData.TimeToDiamonds(GetCharacterTypeHealingTimeLeft(characterType));
            }
            else
            {
                cost += Manager.GameEconomyData.TimeToDiamonds(TotalHealingTime);
            }

            return cost;
        }

        public DrillModelResult FinishParty(CharacterType characterType)
        {
            // TotalHealingTime is the only test for pending healing, so a queue whose total is
            // zero cannot be finished.
            if (TotalHealingTime == 0)
            {
                return DrillModelResult.NotBuilding;
            }
            
            // Check diamonds.
            CurrencyModel diamondModel = Player.Diamonds;
            int diamonds = GetPartyFinishCost(characterType);
            if (diamondModel.Value < diamonds)
            {
                return DrillModelResult.NotEnoughCurrency;
            }

            // Subtract diamonds.
            diamondModel.Subtract(diamonds);

            // Instant complete everything.
            if (characterType == CharacterType.None)
            {
                for (int i = 0; i < HealingQueue.Count; ++i)
                {
                    TroopCard card = HealingQueue[i];
                    if (card.QueueCharacter != null)
                        card.QueueCharacter.CharacterController.HealingQueueCompletePosition = card.QueueCharacter.CharacterController.HealingQueuePosition;
                }
                // Ticking by the full total drains every queued card in the normal mode.
                TickHealing(TotalHealingTime, characterType);
            }
            else
            {
                TickHealing(GetCharacterTypeHealingTimeLeft(characterType), characterType);
            }
            return DrillModelResult.OK;
        }

        /// <summary>
        /// A combine card is refused if its group was already used or a copy is already owned;
        /// every other card is always allowed.
        /// </summary>
        public bool CanRecruit(string cardId)
        {
            CardData cardData = GameEconomyData.GetCardData(cardId);

            if (cardData.EffectType == CardEffectType.Combine)
            {
                int groupId = cardData.GetEffectParamInt("group");
                if (UsedCombineGroups.Contains(groupId))
                {
                    return false;
                }

                for (int i = 0; i < Cards.Count; i ++)
                {
                    if (Cards[i].CardId == cardId)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Clears only Used and Reserved; Injured and PartyTime stay as they are.
        /// </summary>
        public void MarkAllUnused()
        {
            for (int i = 0; i < Cards.Count; ++i)
            {
                Cards[i].Used = false;
                Cards[i].Reserved = false;
            }
        }

        protected int GetHealingDuration(TroopCard character)
        {
            // Scales the level's PartyTime by 1000 and divides by the town recovery multiplier,
            // truncating to int. Example: 30 with multiplier 1.5 gives 20000. The level is the
            // card's Rank.
            int result = (int)(GameEconomyData.GetCharacterData(character.CardData.CharacterType).GetLevelData(character.CardData.Rank).PartyTime * 1000.0f * 1.0f / Player.Town.GetRecoveryMultiplier());
            return result;
        }

        public List<CharacterType> GetCharacterTypesInHealingQueue()
        {
            List<CharacterType> result = new List<CharacterType>();
            for (int i = 0; i < HealingQueue.Count; i ++)
            {
                TroopCard card = HealingQueue[i];
                if (!result.Contains(card.CardData.CharacterType))
                {
                    result.Add(card.CardData.CharacterType);
                }
            }
            return result;
        }

        public int GetCharacterTypeAmountInHealingQueue(CharacterType characterType)
        {
            int result = 0;
            for (int i = 0; i < HealingQueue.Count; i ++)
            {
                TroopCard card = HealingQueue[i];
                if (characterType == card.CardData.CharacterType)
                {
                    result ++;
                }
            }
            return result;
        }

        /// <summary>
        /// Sums the remaining PartyTime of queued cards of one type; FinishParty and
        /// GetPartyFinishCost use it for single-type finishes.
        /// </summary>
        public long GetCharacterTypeHealingTimeLeft(CharacterType characterType)
        {
            long result = 0;
            for (int i = 0; i < HealingQueue.Count; i++)
            {
                TroopCard card = HealingQueue[i];
                if (characterType == card.CardData.CharacterType)
                    result += card.PartyTime;
            }
            return result;
        }

        /// <summary>
        /// Adds used, injured cards that have time left and are not yet queued, with QueueCharacter
        /// cleared. It then sorts the queue, sets display positions for cards that already have a
        /// character and recomputes the total.
        /// </summary>
        protected void SetupHealingQueue()
        {
            if (HealingQueue == null)
            {
                HealingQueue = new List<TroopCard>();
            }

            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                if (card.Used && card.Injured && card.PartyTime > 0 && !HealingQueue.Contains(card))
                {
                    card.QueueCharacter = null;
                    HealingQueue.Add(card);
                }
            }

            HealingQueue.CoctailSort();
            
            for (int i = 0; i < HealingQueue.Count; ++i)
            {
                if (HealingQueue[i].QueueCharacter != null)
                {
                    HealingQueue[i].QueueCharacter.CharacterController.SetHealingQueuePosition(i);
                }
            }

            TotalHealingTime = GetHealingQueueTime();
        }

        /// <summary>
        /// Re-applies each queued character's current position without changing it.
        /// </summary>
        public void UpdateHealingQueue()
        {
            for (int i = 0; i < HealingQueue.Count; ++i)
            {
                if (HealingQueue[i].QueueCharacter != null)
                {
                    HealingQueue[i].QueueCharacter.CharacterController.SetHealingQueuePosition(HealingQueue[i].QueueCharacter.CharacterController.HealingQueuePosition);
                }
            }
        }

        protected long GetHealingQueueTime()
        {
            long time = 0;
            for (int i = 0; i < HealingQueue.Count; ++i)
            {
                TroopCard card = HealingQueue[i];
                time += card.PartyTime;
            }
            return time;
        }

        /// <summary>
        /// Picks the camp with the fewest assigned cards among camps still below their
        /// HousingSpace; ties keep the earlier camp. Example: camps holding 3 of 10 and 1 of 5 give
        /// the second camp. Returns 0 before start or when every camp is full.
        /// </summary>
        protected int GetFreeCampId()
        {
            if (!started)
                return 0;
            
            BuildingModel maxishCampModel = null;
            int maxishAmount = int.MaxValue;
            BaseModel.ModelList<BuildingModel> buildings = Player.Town.Buildings;
            for (int i = 0; i < buildings.Count; ++i)
            {
                if (buildings[i].Type != BuildingType.Camp)
                    continue;

                int numCampTroops = GetNumCampTroops(buildings[i]);
                if (numCampTroops < maxishAmount && numCampTroops < buildings[i].LevelData.HousingSpace)
                {
                    maxishCampModel = buildings[i];
                    maxishAmount = numCampTroops;
                }
            }

            return maxishCampModel != null ? maxishCampModel.BuildingId : 0;
        }

        /// <summary>
        /// Counts cards by CampId, not by their housing space.
        /// </summary>
        protected int GetNumCampTroops(BuildingModel camp)
        {
            int numTroops = 0;
            for (int i = 0; i < Cards.Count; ++i)
            {
                if (Cards[i].CampId == camp.BuildingId)
                {
                    numTroops++;
                }
            }
            return numTroops;
        }

        /// <summary>
        /// Does nothing before start. Jim, Shaman and BarrelRoller types are left out. Counts
        /// include used and reserved cards.
        /// </summary>
        protected void SetupDefenders()
        {
            if (!started)
                return;

            List<DefendingCharacter> availableTypes = new List<DefendingCharacter>();
            List<CharacterType> characterTypes = GetAvailableTroopCharacterTypes(true);
            for (int i = 0; i < characterTypes.Count; ++i)
            {
                CharacterType type = characterTypes[i];
                string cardId = GetAvailableTroopByCharacterType(type, true);
                if (cardId == null || type == CharacterType.Jim || type == CharacterType.Shaman || type == CharacterType.BarrelRoller)
                    continue;
                CardData cardData = GameEconomyData.GetCardData(cardId);
                DefendingCharacter dc = new DefendingCharacter();
                dc.characterType = type;
                dc.deploymentCost = cardData.DeploymentCost;
                dc.available = GetAvailableTroopCharacterCount(type, true);
                availableTypes.Add(dc);
            }
            // The loop below stops at the first type it cannot afford, so the list must run from
            // cheapest to most expensive, the order DefendingCharacter.CompareTo defines.
            availableTypes.CoctailSort();

            int maxConstrainedFreePoints = Player.GetMaxDeploymentPoints();
            bool changed = true;
            // Each pass gives one more troop to each affordable type that still has copies.
            // Example: costs 1 and 3, two copies each, 6 points: the first pass leaves 2 points,
            // and the second adds one cost-1 troop and stops at cost 3, giving two and one.
            while (changed)
            {
                changed = false;
                for (int i = 0; i < availableTypes.Count; ++i)
                {
                    DefendingCharacter dc = availableTypes[i];
                    if (dc.deploymentCost > maxConstrainedFreePoints)
                        break;
                    if (dc.available > 0)
                    {
                        dc.available--;
                        dc.amount++;
                        maxConstrainedFreePoints -= dc.deploymentCost;
                        changed = true;
                    }
                }
            }

            List<TroopCard> workingCards = new List<TroopCard>();
            for (int i = 0; i < Cards.Count; ++i)
            {
                TroopCard card = Cards[i];
                // Every card's camp is reset, so cards not chosen below end up in no camp, and
                // GetFreeCampId counts only cards placed in this run.
                card.CampId = 0;
                if (card.CardData.CharacterType != CharacterType.None)
                {
                    workingCards.Add(card);
                }
            }

            Defenders = new List<TroopCard>();
            for (int i = 0; i < availableTypes.Count; ++i)
            {
                DefendingCharacter dc = availableTypes[i];
                for (int count = 0; count < dc.amount; ++count)
                {
                    for (int j = 0; j < workingCards.Count; ++j)
                    {
                        TroopCard card = workingCards[j];
                        if (dc.characterType == card.CardData.CharacterType)
                        {
                            // A camp is chosen for each card in turn, which spreads defenders
                            // across camps.
                            card.CampId = GetFreeCampId();
                            Defenders.Add(card);
                            workingCards.RemoveAt(j);
                            break;
                        }
                    }
                }
            }
        }

        private int RelativeOrderInGED(CharacterType a, CharacterType b)
        {
            // Uses the index of the first economy entry for each type; a type with no entry gets
            // -1 and sorts first.
            int indexA = GameEconomyData.CardData.FindIndex(x => x.CharacterType == a);
            int indexB = GameEconomyData.CardData.FindIndex(x => x.CharacterType == b);

            return indexA.CompareTo(indexB);
        }
    }
}

/// <summary>
/// Holds the per-type tally that SetupDefenders uses; CompareTo orders tallies by deploymentCost,
/// smallest first.
/// </summary>
public class DefendingCharacter : IComparable<DefendingCharacter>
{
    public WestModel.CharacterType characterType;
    public int deploymentCost;
    /// <summary>
    /// Copies of this type not yet given a defender slot.
    /// </summary>
    public int available;
    /// <summary>
    /// Defender slots given to this type so far.
    /// </summary>
    public int amount;

    public int CompareTo(DefendingCharacter other)
    {
        if (deploymentCost < other.deploymentCost)
            return -1;
        if (deploymentCost > other.deploymentCost)
            return 1;
        return 0;
    }
}
