/*
 * Holds raid site reward rows for each livestock type and raid level: cow and horse rewards,
 * wanted points, draw time, cooldown and attack cost.
 */
using System.Collections.Generic;

namespace WestModel
{
    public class RaidSiteRewardData
    {
        public List<RaidSiteRewardLevelData> LevelData { get; set; }

        public RaidSiteRewardData()
        {
            LevelData = new List<RaidSiteRewardLevelData>();
        }

        /// <summary>
        /// Both raid type and level must match. Unlike the raid site difficulty lookup, there is no
        /// fallback row, so a missing pair returns null.
        /// </summary>
        public RaidSiteRewardLevelData GetLevelData(int level, LivestockType raidType)
        {
            for (int i = 0; i < LevelData.Count; ++i)
            {
                if (LevelData[i].RaidType == raidType && LevelData[i].RaidLevel == level)
                {
                    return LevelData[i];
                }
            }

            return null;
        }
    }

    public class RaidSiteRewardLevelData
    {
        public LivestockType RaidType;
        public int RaidLevel;
        public int CowReward;
        public int HorseReward;
        public int WantedPoints;
        public int DrawTimeReward;
        public int Cooldown;
        public int AttackCost;
    }
}
