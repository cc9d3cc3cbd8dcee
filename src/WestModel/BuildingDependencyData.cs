/*
 * Maps a level to a list of building type and amount pairs; callers pick a level record with
 * GetLevelData, then ask that record for one building type's amount.
 */
using System;
using System.Collections.Generic;

namespace WestModel
{
    public class BuildingDependencyData
    {
        public List<BuildingDependencyLevelData> LevelData { get; set; }

        public BuildingDependencyData()
        {
            LevelData = new List<BuildingDependencyLevelData>();
        }

        /// <summary>
        /// Levels are 1-based: level 2 reads index 1, and a level of 0 or beyond the count gets the
        /// first record instead.
        /// </summary>
        public BuildingDependencyLevelData GetLevelData(int level)
        {
            if (LevelData.Count >= level && level >= 1)
            {
                return LevelData[level - 1];
            }

            // Return first level as a fallback
            return LevelData[0];
        }
    }

    public class BuildingDependencyLevelData
    {
        public List<BuildingAmountData> BuildingAmountData { get; set; }

        public BuildingDependencyLevelData()
        {
            BuildingAmountData = new List<BuildingAmountData>();
        }

        /// <summary>
        /// Linear scan that returns the first matching entry's amount, or 0 when the type is not
        /// listed.
        /// </summary>
        public int GetBuildingAmount(BuildingType type)
        {
            for (int i = 0; i < BuildingAmountData.Count; ++i)
            {
                BuildingAmountData data = BuildingAmountData[i];
                if (data.Type == type)
                {
                    return data.Amount;
                }
            }

            return 0;
        }
    }

    public class BuildingAmountData
    {
        public BuildingType Type { get; set; }
        public int Amount { get; set; }
    }
}
