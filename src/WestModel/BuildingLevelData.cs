/*
 * Holds the stats of one building level from the economy data: build time, costs, level
 * requirements, capacities, production, combat values and rewards, plus free-form effect
 * parameters kept as strings. The two effect readers turn one parameter into a number or a flag,
 * and read a missing dictionary or key as 0 or false.
 */
using System;
using System.Collections.Generic;

namespace WestModel
{
    public class BuildingLevelData
    {
        public int Level { get; set; }
        public int GfxLevel { get; set; }
        /// <summary>
        /// Seconds.
        /// </summary>
        public int BuildTime { get; set; }
        public int CostCoins { get; set; }
        public int CostGoods { get; set; }
        public int CostSteel { get; set; }
        public int CourthouseLevelRequired { get; set; }
        public int PlayerLevelRequired { get; set; }
        public int HitPoints { get; set; }
        public int Xp { get; set; }
        public int CoinsCapacity { get; set; }
        public int GoodsCapacity { get; set; }
        public int SteelCapacity { get; set; }
        public int ProductionRate { get; set; }
        public int ProductionCapacity { get; set; }
        public int HousingSpace { get; set; }
        public int GarrisonSlots { get; set; }
        public int DefenseRange { get; set; }
        public int DeploymentPointReward { get; set; }
        public int RallyFlagReward { get; set; }
        public int TownAreasUnlocked { get; set; }
        public float RecoveryMultiplier { get; set; }
        public BuildingType HighlightBuilding { get; set; }
        public CardName HighlightCard { get; set; }
        /// <summary>
        /// Null or empty means the building has no combat effect.
        /// </summary>
        public Dictionary<string, string> EffectParams { get; set; }

        /// <summary>
        /// A missing key or a missing EffectParams gives 0.
        /// </summary>
        public int GetEffectParamInt(string key)
        {
            string value;
            if (EffectParams != null && EffectParams.TryGetValue(key, out value))
            {
                // int.Parse throws on text that is not a whole number, so a value that is present
                // but malformed fails here instead of reading as 0, unlike the bool reader.
                return int.Parse(value);
            }

            return 0;
        }

        /// <summary>
        /// A missing key or an unparsable value gives false.
        /// </summary>
        public bool GetEffectParamBool(string key)
        {
            string value;
            bool result = false;
            if (EffectParams != null && EffectParams.TryGetValue(key, out value))
            {
                // TryParse accepts "true" or "false" in any letter case, so "True" gives true,
                // while "1" or "yes" leaves result false.
                bool.TryParse(value, out result);
            }

            return result;
        }
    }
}
