/*
 * Holds daily event reward rows keyed by how many raid sites are open, each giving wagon counts
 * and rewards for cows and horses plus event time and posse points.
 */
using System.Collections.Generic;

namespace WestModel
{
    public class DailyEventRewardData
    {
        public List<DailyEventRewardLevelData> LevelData { get; set; }
        public int MaxLevel { get { return LevelData.Count; } }

        public DailyEventRewardData()
        {
            LevelData = new List<DailyEventRewardLevelData>();
        }

        /// <summary>
        /// Takes the first row whose RaidSitesOpened equals the argument exactly. With rows for 1,
        /// 2 and 3, a request for 5 falls back to the last row in list order, and an empty list
        /// gives null.
        /// </summary>
        public DailyEventRewardLevelData GetLevelData(int raidSitesOpened)
        {
            for (int i = 0; i < LevelData.Count; ++i)
            {
                if (LevelData[i].RaidSitesOpened == raidSitesOpened)
                {
                    return LevelData[i];
                }
            }

            return LevelData.Count > 0 ? LevelData[LevelData.Count - 1] : null;
        }
    }

    public class DailyEventRewardLevelData
    {
        public int RaidSitesOpened;
        public int CowAmountPerWagon;
        public CurrencyType CowWagonRewardType;
        public int CowWagonRewardAmount;
        public int CowWagons;
        public int HorseAmountPerWagon;
        public CurrencyType HorseWagonRewardType;
        public int HorseWagonRewardAmount;
        public int HorseWagons;
        public int EventTime;
        public int PossePoints;
        public int MinuteTimeBonus;
        public DeckName DeckName;
    }
}
