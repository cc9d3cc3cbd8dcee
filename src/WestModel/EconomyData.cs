using System;
using System.Collections.Generic;
using BaseModel;

namespace WestModel
{
    /// <summary>
    /// The game economy data ("GED"): every cost, level, card, deck, map tile and reward, read from
    /// one JSON document with the MessageSerializer settings (enums by name, defaults left out).
    /// </summary>
    public class GameEconomyData : IGameEconomyData
    {
        public string AssetVersion { get; set; }
        public string CDNBaseUrl { get; set; }

        public int CarpenterStartingCount { get; set; }
        public long DeploymentDelayInMillis { get; set; }
        /// <summary>
        /// Diamonds.
        /// </summary>
        public int DrawOneMorePrice { get; set; }
        public float BuildingBoostMultiplier { get; set; }
        public int MaxWagonLootPercentage { get; set; }
        public float MinTroopChargeRange { get; set; }
        public float RallyFlagChargeRange { get; set; }
        public float BattleInterruptRange { get; set; }
        /// <summary>
        /// Seconds, like the other times below unless named in milliseconds.
        /// </summary>
        public int PVPBattleTime { get; set; }
        public int PVPDeploymentAreaSizeX { get; set; }
        public int PVPDeploymentAreaSizeY { get; set; }
        public int PVPDeploymentAreaStartX { get; set; }
        public int PVPDeploymentAreaStartY { get; set; }
        public int RaidSiteAttackLastCall { get; set; }
        public int TrainDispatchLastCall { get; set; }
        public int BonusDiamondsForDefenceCap { get; set; }
        public float LootMultiplierMin { get; set; }
        public float LootMultiplierMax { get; set; }
        public int MaxMembersInPosse { get; set; }
        public long VideoAdTimeInterval { get; set; }
        public int BoosterBannerInterval { get; set; }
        public int BoosterBannerSaloonLevel { get; set; }
        public bool FBInviteEnabled { get; set; }
        public bool XPlatformLinkEnabled { get; set; }
        public int LowEndCharacterCountCap { get; set; }
        public int MaxInviteRewards { get; set; }
        public int NewOpponentWaitTime { get; set; }
        public int RankCacheRefreshTime { get; set; }
        public int TutorialReminderCourthouseLevel { get; set; }
        public int TutorialReminderInterval { get; set; }

        /// <summary>
        /// Exchange rates of the diamond conversions: each started unit costs one diamond.
        /// </summary>
        public int CoinsPerDiamond { get; set; }
        public int SteelPerDiamond { get; set; }
        public int SecondsPerDiamond { get; set; }
        public int BattlePointsPerDiamond { get; set; }

        public List<BuildingData> BuildingData { get; set; }
        public List<CharacterData> CharacterData { get; set; }
        public List<CardData> CardData { get; set; }
        public List<DeckData> DeckData { get; set; }
        public List<BoosterData> BoosterData { get; set; }
        public List<BattleAbilityData> BattleAbilityData { get; set; }
        public List<VegetationData> VegetationData { get; set; }
        /// <summary>
        /// One row per player level; the count is the maximum level.
        /// </summary>
        public List<PlayerLevelData> PlayerLevelData { get; set; }
        public List<TownAreaData> TownAreaData { get; set; }
        public List<PVEMission> PVEMissionData { get; set; }
        public List<RaidSiteModuleData> RaidSiteModuleData { get; set; }
        public List<CardMissionData> CardMissionData { get; set; }
        public Dictionary<RaidSiteType, DailyEventRewardData> DailyEventRewardData { get; set; }
        public Dictionary<RaidSiteType, RaidSiteData> RaidSiteData { get; set; }
        public Dictionary<RaidSiteType, RaidSiteRewardData> RaidSiteRewardData { get; set; }
        public Dictionary<RaidSiteType, ModuleDifficulty> ModuleDifficulty { get; set; }
        /// <summary>
        /// Sorted by ascending WantedScore.
        /// </summary>
        public List<WantedScoreCategory> WantedScoreCategory { get; set; }
        public List<RaidShieldTimeData> RaidShieldTimeData { get; set; }
        public BuildingDependencyData BuildingDependencyData { get; set; }
        public InitialPlayerData InitialPlayerData { get; set; }
        public MapData MapData { get; set; }
        public PosseEventData PosseEventData { get; set; }
        public PosseEventRewardData PosseEventRewardData { get; set; }
        public RailroadCostData RailroadCostData { get; set; }
        public List<InAppPurchaseProduct> InAppPurchaseProductData { get; set; }
        public List<InAppPurchaseSchedule> InAppPurchaseScheduleData { get; set; }
        public List<InviteReward> InviteRewards { get; set; }
        public List<NewsIssue> NewsIssues { get; set; }
        public List<AchievementDefinition> AchievementDefinitions { get; set; }

        public GameEconomyData()
        {
            BuildingData = new List<BuildingData>();
            CharacterData = new List<CharacterData>();
            CardData = new List<CardData>();
            DeckData = new List<DeckData>();
            BoosterData = new List<BoosterData>();
            BattleAbilityData = new List<BattleAbilityData>();
            VegetationData = new List<VegetationData>();
            PlayerLevelData = new List<PlayerLevelData>();
            TownAreaData = new List<TownAreaData>();
            PVEMissionData = new List<PVEMission>();
            RaidSiteModuleData = new List<RaidSiteModuleData>();
            CardMissionData = new List<CardMissionData>();
            DailyEventRewardData = new Dictionary<RaidSiteType, DailyEventRewardData>();
            RaidSiteData = new Dictionary<RaidSiteType, RaidSiteData>();
            RaidSiteRewardData = new Dictionary<RaidSiteType, RaidSiteRewardData>();
            ModuleDifficulty = new Dictionary<RaidSiteType, ModuleDifficulty>();
            WantedScoreCategory = new List<WantedScoreCategory>();
            RaidShieldTimeData = new List<RaidShieldTimeData>();
            BuildingDependencyData = new BuildingDependencyData();
            InitialPlayerData = new InitialPlayerData();
            MapData = new MapData();
            PosseEventData = new PosseEventData();
            PosseEventRewardData = new PosseEventRewardData();
            RailroadCostData = new RailroadCostData();
            InAppPurchaseProductData = new List<InAppPurchaseProduct>();
            InAppPurchaseScheduleData = new List<InAppPurchaseSchedule>();
            InviteRewards = new List<InviteReward>();
            NewsIssues = new List<NewsIssue>();
            AchievementDefinitions = new List<AchievementDefinition>();
        }

        /// <summary>
        /// Parses an enum name from the data. A name of another enum (ModuleDifficulty.UnitTypes
        /// mixes building and character names) gives default(T).
        /// </summary>
        public static T GetTypeEnum<T>(string name) where T : struct
        {
            T value;
            if (name != null && Enum.IsDefined(typeof(T), name) && Enum.TryParse<T>(name, out value))
            {
                return value;
            }

            return default(T);
        }

        public BuildingData GetBuildingData(BuildingType type)
        {
            for (int i = 0; i < BuildingData.Count; i++)
            {
                if (BuildingData[i].Type == type)
                {
                    return BuildingData[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The building whose Guard is this type, or None.
        /// </summary>
        public BuildingType GetBuildingForGuard(CharacterType type)
        {
            for (int i = 0; i < BuildingData.Count; i++)
            {
                if (BuildingData[i].Guard == type)
                {
                    return BuildingData[i].Type;
                }
            }

            return BuildingType.None;
        }

        public CharacterData GetCharacterData(CharacterType type)
        {
            for (int i = 0; i < CharacterData.Count; i++)
            {
                if (CharacterData[i].Type == type)
                {
                    return CharacterData[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Card ids are Name_Rank, e.g. "Gunslinger_1".
        /// </summary>
        public CardData GetCardData(string cardId)
        {
            for (int i = 0; i < CardData.Count; i++)
            {
                if (CardData[i].Id == cardId)
                {
                    return CardData[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The first card listed for this character, i.e. its lowest rank.
        /// </summary>
        public CardData GetCardData(CharacterType type)
        {
            for (int i = 0; i < CardData.Count; i++)
            {
                if (CardData[i].CharacterType == type)
                {
                    return CardData[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The highest rank of this card that a saloon of this level can recruit; 0 when none.
        /// </summary>
        public int GetMaxRank(CardName name, int saloonLevel)
        {
            int maxRank = 0;
            for (int i = 0; i < CardData.Count; i++)
            {
                CardData card = CardData[i];
                if (card.Name == name && card.SaloonLevelUnlock <= saloonLevel && saloonLevel < card.SaloonLevelLock)
                {
                    maxRank = Math.Max(maxRank, card.Rank);
                }
            }

            return maxRank;
        }

        /// <summary>
        /// The deck's row with the highest SaloonLevel not above saloonLevel; null while the saloon
        /// is too low for the deck.
        /// </summary>
        public DeckData GetDeckData(DeckName name, int saloonLevel)
        {
            DeckData result = null;
            for (int i = 0; i < DeckData.Count; i++)
            {
                DeckData deck = DeckData[i];
                if (deck.Name == name && deck.SaloonLevel <= saloonLevel && (result == null || deck.SaloonLevel > result.SaloonLevel))
                {
                    result = deck;
                }
            }

            return result;
        }

        /// <summary>
        /// Exact count only; null means no card mission chance for this count.
        /// </summary>
        public CardMissionData GetCardMissionData(int missionCount)
        {
            for (int i = 0; i < CardMissionData.Count; i++)
            {
                if (CardMissionData[i].MissionCount == missionCount)
                {
                    return CardMissionData[i];
                }
            }

            return null;
        }

        public BoosterData GetBoosterData(BoosterType type)
        {
            for (int i = 0; i < BoosterData.Count; i++)
            {
                if (BoosterData[i].Id == type)
                {
                    return BoosterData[i];
                }
            }

            return null;
        }

        public BattleAbilityData GetBattleAbilityData(BattleAbilityType type)
        {
            for (int i = 0; i < BattleAbilityData.Count; i++)
            {
                if (BattleAbilityData[i].Type == type)
                {
                    return BattleAbilityData[i];
                }
            }

            return null;
        }

        public VegetationData GetVegetationData(VegetationType type)
        {
            for (int i = 0; i < VegetationData.Count; i++)
            {
                if (VegetationData[i].Type == type)
                {
                    return VegetationData[i];
                }
            }

            return null;
        }

        public DailyEventRewardData GetDailyEventRewardData(RaidSiteType type)
        {
            DailyEventRewardData data;
            DailyEventRewardData.TryGetValue(type, out data);
            return data;
        }

        public RaidSiteData GetRaidSiteData(RaidSiteType type)
        {
            RaidSiteData data;
            RaidSiteData.TryGetValue(type, out data);
            return data;
        }

        public RaidSiteRewardData GetRaidSiteRewardData(RaidSiteType type)
        {
            RaidSiteRewardData data;
            RaidSiteRewardData.TryGetValue(type, out data);
            return data;
        }

        public ModuleDifficulty GetModuleDifficulty(RaidSiteType type)
        {
            ModuleDifficulty data;
            ModuleDifficulty.TryGetValue(type, out data);
            return data;
        }

        /// <summary>
        /// Levels above the table read its last row.
        /// </summary>
        public PlayerLevelData GetPLayerLevelData(int level)
        {
            for (int i = 0; i < PlayerLevelData.Count; i++)
            {
                if (PlayerLevelData[i].Level == level)
                {
                    return PlayerLevelData[i];
                }
            }

            return level > 0 && PlayerLevelData.Count > 0 ? PlayerLevelData[PlayerLevelData.Count - 1] : null;
        }

        /// <summary>
        /// The category with the highest WantedScore not above score; scores below every category
        /// read the first one.
        /// </summary>
        public WantedScoreCategory GetWantedScoreCategory(int score)
        {
            WantedScoreCategory result = WantedScoreCategory.Count > 0 ? WantedScoreCategory[0] : null;
            for (int i = 0; i < WantedScoreCategory.Count; i++)
            {
                if (WantedScoreCategory[i].WantedScore <= score)
                {
                    result = WantedScoreCategory[i];
                }
            }

            return result;
        }

        /// <summary>
        /// Shield length in milliseconds after a raid the defender won or lost, for the defender's
        /// Courthouse level. Levels above the table read its last row.
        /// </summary>
        public int GetRaidShieldTime(bool attackerWon, int courthouseLevel)
        {
            RaidShieldTimeData data = null;
            for (int i = 0; i < RaidShieldTimeData.Count; i++)
            {
                if (RaidShieldTimeData[i].CourthouseLevel <= courthouseLevel)
                {
                    data = RaidShieldTimeData[i];
                }
            }

            if (data == null)
            {
                return 0;
            }

            return (attackerWon ? data.LostShieldTime : data.WonShieldTime) * 1000;
        }

        public PVEMission GetPVEMission(string missionId)
        {
            for (int i = 0; i < PVEMissionData.Count; i++)
            {
                if (PVEMissionData[i].Id == missionId)
                {
                    return PVEMissionData[i];
                }
            }

            return null;
        }

        public AchievementDefinition GetAchievementDefinition(string id)
        {
            for (int i = 0; i < AchievementDefinitions.Count; i++)
            {
                if (AchievementDefinitions[i].Id == id)
                {
                    return AchievementDefinitions[i];
                }
            }

            return null;
        }

        public InAppPurchaseProduct GetInAppPurchaseProduct(string productId)
        {
            for (int i = 0; i < InAppPurchaseProductData.Count; i++)
            {
                if (InAppPurchaseProductData[i].Id == productId)
                {
                    return InAppPurchaseProductData[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Ids of the active products, in shop order.
        /// </summary>
        public List<string> GetInAppPurchaseProductIdList()
        {
            List<InAppPurchaseProduct> products = InAppPurchaseProductData.FindAll(p => p.Active);
            products.Sort((a, b) => a.ShopOrder.CompareTo(b.ShopOrder));
            return products.ConvertAll(p => p.Id);
        }

        public List<InAppPurchaseSchedule> GetInAppPurchaseSchedule(string productId)
        {
            return InAppPurchaseScheduleData.FindAll(s => s.IAPId == productId);
        }

        public InAppPurchaseSchedule GetInAppPurchaseScheduleById(int id)
        {
            return InAppPurchaseScheduleData.Find(s => s.Id == id);
        }

        /// <summary>
        /// The active reward given for new invites.
        /// </summary>
        public InviteReward GetInviteReward()
        {
            return InviteRewards.Find(r => r.Active != 0);
        }

        public InviteReward GetInviteReward(string rewardId)
        {
            return InviteRewards.Find(r => r.ID == rewardId);
        }

        /// <summary>
        /// The highest issue number, or 0 without issues.
        /// </summary>
        public int GetLatestNewsIssue()
        {
            NewsIssue latest = GetLatestNews();
            return latest != null ? latest.IssueNumber : 0;
        }

        public int GetLatestNewsIssueReward()
        {
            NewsIssue latest = GetLatestNews();
            return latest != null ? latest.DiamondReward : 0;
        }

        protected NewsIssue GetLatestNews()
        {
            NewsIssue latest = null;
            for (int i = 0; i < NewsIssues.Count; i++)
            {
                if (latest == null || NewsIssues[i].IssueNumber > latest.IssueNumber)
                {
                    latest = NewsIssues[i];
                }
            }

            return latest;
        }

        /// <summary>
        /// Each started CoinsPerDiamond (SteelPerDiamond for steel) costs one diamond; goods use the
        /// coin rate. For example 1 to 100 coins at 100 per diamond cost 1, 101 cost 2.
        /// </summary>
        public int CurrencyToDiamonds(int amount, CurrencyType type = CurrencyType.Coins)
        {
            int rate = type == CurrencyType.Steel ? SteelPerDiamond : CoinsPerDiamond;
            return amount <= 0 ? 0 : (int)((amount + (long)rate - 1) / rate);
        }

        /// <summary>
        /// Priced on the remaining milliseconds, so the cost drops as the build progresses: each
        /// started SecondsPerDiamond costs one diamond.
        /// </summary>
        public int TimeToDiamonds(long ms)
        {
            long rate = SecondsPerDiamond * 1000L;
            return ms <= 0 ? 0 : (int)((ms + rate - 1) / rate);
        }

        /// <summary>
        /// Whole diamonds only: points below one BattlePointsPerDiamond give nothing.
        /// </summary>
        public int BattlePointsToDiamonds(int points)
        {
            return points <= 0 ? 0 : points / BattlePointsPerDiamond;
        }

        /// <summary>
        /// Buys the coin, goods and steel shortfall with diamonds at the CurrencyToDiamonds price.
        /// The bought amounts may exceed capacity, because they are spent straight away.
        /// </summary>
        public DrillModelResult GetCurrencyWithDiamonds(int coins, int goods, int steel, CurrencyModel coinsCurrency, CurrencyModel goodsCurrency, CurrencyModel steelCurrency, CurrencyModel diamondsCurrency)
        {
            int price = CurrencyToDiamonds(coins) + CurrencyToDiamonds(goods) + CurrencyToDiamonds(steel, CurrencyType.Steel);
            if (diamondsCurrency.Value < price)
            {
                return DrillModelResult.NotEnoughCurrency;
            }

            diamondsCurrency.Subtract(price);
            if (coins > 0)
            {
                coinsCurrency.Add(coins, true, false);
            }
            if (goods > 0)
            {
                goodsCurrency.Add(goods, true, false);
            }
            if (steel > 0)
            {
                steelCurrency.Add(steel, true, false);
            }

            return DrillModelResult.OK;
        }
    }

    /// <summary>
    /// Raid shield lengths in seconds from this Courthouse level up.
    /// </summary>
    public class RaidShieldTimeData
    {
        public int CourthouseLevel { get; set; }
        public int WonShieldTime { get; set; }
        public int LostShieldTime { get; set; }
    }
}
