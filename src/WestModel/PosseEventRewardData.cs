/*
 * Lists posse event reward objectives, each with a name, tier, point target and a reward pack,
 * card or fallback. Lookups select by name plus tier, by points reached, or all entries for one
 * name, scanning the list in order.
 */
using System.Collections.Generic;

namespace WestModel
{
    public class PosseEventRewardData
    {
        public List<PosseEventObjective> Objectives { get; set; }

        public PosseEventRewardData()
        {
            Objectives = new List<PosseEventObjective>();
        }

        /// <summary>
        /// Exact match on both name and tier; null otherwise.
        /// </summary>
        public PosseEventObjective GetObjectiveForTier(string name, int tier)
        {
            for (int i = 0; i < Objectives.Count; ++i)
            {
                if (Objectives[i].Name == name && Objectives[i].Tier == tier)
                {
                    return Objectives[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Among entries with this name, returns the one before the first whose Target exceeds
        /// points, or the last entry of that name when all targets are reached. With targets 10, 50
        /// and 100, 60 points give the 50 entry, 5 give null and 200 give the 100 entry. Stepping
        /// back to i - 1 assumes same-name entries sit together in ascending Target order.
        /// </summary>
        public PosseEventObjective GetObjectiveByPoints(string name, int points)
        {
            if (Objectives == null || Objectives.Count == 0)
            {
                return null;
            }

            int firstElementIndex = -1;
            int lastElementIndex = -1;

            for (int i = 0; i < Objectives.Count; ++i)
            {
                if (Objectives[i].Name == name)
                {
                    firstElementIndex = firstElementIndex != -1 ? firstElementIndex : i;
                    lastElementIndex = i;

                    if (Objectives[i].Target > points)
                    {
                        return i == firstElementIndex ? null : Objectives[i - 1];
                    }
                }
            }

            return lastElementIndex == -1 ? null : Objectives[lastElementIndex];
        }

        /// <summary>
        /// Same walk as GetObjectiveByPoints, reporting the Tier and using 0 where that method
        /// returns null.
        /// </summary>
        public int GetObjectiveTierByPoints(string name, int points)
        {
            if (Objectives == null || Objectives.Count == 0)
            {
                return 0;
            }

            int firstElementIndex = -1;
            int lastElementIndex = -1;

            for (int i = 0; i < Objectives.Count; ++i)
            {
                if (Objectives[i].Name == name)
                {
                    firstElementIndex = firstElementIndex != -1 ? firstElementIndex : i;
                    lastElementIndex = i;

                    if (Objectives[i].Target > points)
                    {
                        return i == firstElementIndex ? 0 : Objectives[i - 1].Tier;
                    }
                }
            }

            return lastElementIndex == -1 ? 0 : Objectives[lastElementIndex].Tier;
        }

        /// <summary>
        /// Returns a new list in the original order, empty when no name matches.
        /// </summary>
        public List<PosseEventObjective> GetObjectivesByName(string name)
        {
            List<PosseEventObjective> list = new List<PosseEventObjective>();

            for (int i = 0; i < Objectives.Count; ++i)
            {
                if (Objectives[i].Name == name)
                {
                    list.Add(Objectives[i]);
                }
            }

            return list;
        }
    }

    public class PosseEventObjective
    {
        public string Name;
        public int Tier;
        public int Target;
        public DeckName RewardPack;
        public CardName RewardCard;
        public int RewardCardRankOffset;
        public CardFallbackOption FallbackOption;
    }
}
