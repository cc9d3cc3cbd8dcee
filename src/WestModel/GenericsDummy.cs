/*
 * Builds one empty generic list for each of many model, enum and info types and throws each away
 * at once. Nothing is stored or returned, so the only effect is that these closed List types are
 * referenced from compiled code.
 */
using System.Collections.Generic;
using BaseModel;
using UnityEngine;

namespace WestModel
{
    // In case if iOS AOT issues with "System.Collections.Generic" types
    public class GenericsDummy
    {
        /// <summary>
        /// Static and stateless: each line allocates a list that becomes garbage immediately.
        /// Covering another element type needs one more line of the same form, and calling this
        /// more than once changes nothing.
        /// </summary>
        public static void Instantiate()
        {
            new List<BuildingData>();
            new List<BuildingLevelData>();
            new List<CharacterType>();
            new List<CharacterData>();
            new List<CharacterLevelData>();
            new List<VegetationData>();
            new List<InitialBuildingData>();
            new List<InitialVegetationData>();
            new List<MapLevelData>();
            new List<MapMissionData>();
            new List<MapSpawnPoint>();
            new List<PlayerLevelData>();
            new List<PlayerInfo>();
            new List<GridPosition>();
            new List<DeckData>();
            new List<BoosterData>();
            new List<CardMissionData>();
            new List<BattleAbilityData>();
            new List<InitialBattleAbilityData>();
            new List<BattleAbilityLevelData>();
            new List<NewsIssue>();
            new List<RaidSiteRewardLevelData>();
            new List<RaidSiteDifficultyData>();
            new List<DailyEventRewardLevelData>();
            new List<PosseEventInfo>();
            new List<PosseEventObjective>();
            new List<RailroadCostDistanceData>();
            new List<DeckName>();
            new List<AchievementDefinition>();
            new List<InviteReward>();
            new List<RaidSiteModuleObject>();
            new List<RaidSiteRewardData>();
            new List<RaidSiteData>();
            new List<DailyEventRewardData>();
            new List<ModuleDifficulty>();
            new List<ModuleDifficultyData>();
        }
    }
}
