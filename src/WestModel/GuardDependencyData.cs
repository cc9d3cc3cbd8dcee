/*
 * Maps a level to a list of guard character types and amounts; a level record is chosen with
 * GetLevelData and then queried per character type.
 */
using System;
using System.Collections.Generic;

namespace WestModel
{
    public class GuardDependencyData
    {
        public List<GuardDependencyLevelData> LevelData { get; set; }

        public GuardDependencyData()
        {
            LevelData = new List<GuardDependencyLevelData>();
        }

        /// <summary>
        /// Same 1-based lookup as the building version: level 3 reads index 2, and 0 or a level
        /// past the count gets index 0.
        /// </summary>
        public GuardDependencyLevelData GetLevelData(int level)
        {
            if (LevelData.Count >= level && level >= 1)
            {
                return LevelData[level - 1];
            }

            // Return first level as a fallback
            return LevelData[0];
        }
    }

    public class GuardDependencyLevelData
    {
        public List<GuardAmountData> GuardAmountData { get; set; }

        public GuardDependencyLevelData()
        {
            GuardAmountData = new List<GuardAmountData>();
        }

        /// <summary>
        /// Returns -1, not 0, when the type is absent, so an entry with amount 0 can be told apart
        /// from no entry; the first match wins.
        /// </summary>
        public int GetGuardAmount(CharacterType type)
        {
            for (int i = 0; i < GuardAmountData.Count; ++i)
            {
                GuardAmountData data = GuardAmountData[i];
                if (data.Type == type)
                {
                    return data.Amount;
                }
            }

            return -1;
        }
    }

    public class GuardAmountData
    {
        public CharacterType Type { get; set; }
        public int Amount { get; set; }
    }
}
