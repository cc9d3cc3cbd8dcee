using System;
using System.Collections.Generic;

namespace WestModel
{
    public class CharacterData
    {
        public CharacterType Type { get; set; }
        /// <summary>
        /// Grid units per second.
        /// </summary>
        public float MoveSpeed { get; set; }
        public List<CharacterLevelData> LevelData { get; set; }
        /// <summary>
        /// MaxLevel is the entry count, so levels run from 1 to MaxLevel.
        /// </summary>
        public int MaxLevel { get { return LevelData.Count; } }

        public CharacterData()
        {
            LevelData = new List<CharacterLevelData>();
        }

        /// <summary>
        /// Level is 1-based: level 1 reads index 0. Level 0 and levels above MaxLevel return null.
        /// </summary>
        public CharacterLevelData GetLevelData(int level)
        {
            if (level >= 1 && LevelData.Count >= level)
            {
                return LevelData[level - 1];
            }

            return null;
        }

        /// <summary>
        /// The guard types are the ones run by GuardControllerLogic.
        /// </summary>
        public bool IsGuard()
        {
            return Type == CharacterType.Sheriff || Type == CharacterType.Deputy || Type == CharacterType.OutlawGuard ||
                Type == CharacterType.DynamiteLady || Type == CharacterType.PinkertonAgent;
        }

        public bool IsOutlawGuard()
        {
            return Type == CharacterType.OutlawGuard;
        }
    }
}
