/*
 * Describes battle abilities as a type plus an ordered list of per-level records, where the list
 * length is the maximum level and levels count from 1.
 */
using System;
using System.Collections.Generic;

namespace WestModel
{
    public class BattleAbilityData
    {
        public BattleAbilityType Type { get; set; }
        public List<BattleAbilityLevelData> LevelData { get; set; }
        public int MaxLevel { get { return LevelData.Count; } }

        public BattleAbilityData()
        {
            LevelData = new List<BattleAbilityLevelData>();
        }

        /// <summary>
        /// Level 1 reads index 0, so three entries answer levels 1 to 3; a level above the count
        /// returns null.
        /// </summary>
        public BattleAbilityLevelData GetLevelData(int level)
        {
            if (LevelData.Count >= level)
            {
                return LevelData[level - 1];
            }

            return null;
        }
    }

    public class BattleAbilityLevelData
    {
        public int CourthouseLevelRequired { get; set; }
        public int FortLevelRequired { get; set; }
        public int CostCoins { get; set; }
        public int CostGoods { get; set; }
        public int UpgradeTime { get; set; }
        public int Amount { get; set; }
        public int Duration { get; set; }
        public float Strength { get; set; }
        public int Xp { get; set; }
        public int Level { get; set; }
    }
}
