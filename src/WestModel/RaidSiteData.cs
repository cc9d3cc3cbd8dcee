/*
 * Holds raid site difficulty rows keyed by raid state, with MaxDifficulty as the row count.
 */
using System.Collections.Generic;
using BaseModel.JSONUtility;

namespace WestModel
{
    public class RaidSiteData
    {
        public List<RaidSiteDifficultyData> DifficultyData { get; set; }
        public int MaxDifficulty { get { return DifficultyData.Count; } }

        public RaidSiteData()
        {
            DifficultyData = new List<RaidSiteDifficultyData>();
        }

        /// <summary>
        /// Returns the first row whose RaidState equals state; otherwise the last row in the list,
        /// so a state past the table reuses its final row. Returns null only when the list is
        /// empty.
        /// </summary>
        public RaidSiteDifficultyData GetDifficultyData(int state)
        {
            for (int i = 0; i < DifficultyData.Count; ++i)
            {
                if (DifficultyData[i].RaidState == state)
                {
                    return DifficultyData[i];
                }
            }

            return DifficultyData.Count > 0 ? DifficultyData[DifficultyData.Count - 1] : null;
        }
    }

    public class RaidSiteDifficultyData
    {
        public int RaidState;
        public int ModuleBase;
        public int ModuleDifficultyOffset;
        public int RewardModifier;
    }
}
