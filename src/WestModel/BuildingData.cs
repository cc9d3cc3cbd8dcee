using System;
using System.Collections.Generic;

namespace WestModel
{
    public class BuildingData
    {
        public BuildingType Type { get; set; }
        public GridSize GridSize { get; set; }
        /// <summary>
        /// The guard this building creates; None for buildings without one.
        /// </summary>
        public CharacterType Guard { get; set; }
        /// <summary>
        /// None means the building has no producer.
        /// </summary>
        public CurrencyType ProductionType { get; set; }
        public bool IsVanity { get; set; }
        public List<BuildingLevelData> LevelData { get; set; }
        /// <summary>
        /// MaxLevel is the entry count, so levels run from 1 to MaxLevel.
        /// </summary>
        public int MaxLevel { get { return LevelData.Count; } }

        public BuildingData()
        {
            GridSize = new GridSize();
            LevelData = new List<BuildingLevelData>();
        }

        /// <summary>
        /// Level is 1-based: level 1 reads index 0. Level 0 and levels above MaxLevel return null.
        /// </summary>
        public BuildingLevelData GetLevelData(int level)
        {
            if (level >= 1 && LevelData.Count >= level)
            {
                return LevelData[level - 1];
            }

            return null;
        }
    }
}
