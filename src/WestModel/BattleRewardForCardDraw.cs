/*
 * Plain record pairing a minimum and maximum value with a time reward and a reward card rank.
 */
namespace WestModel
{
    public class BattleRewardForCardDraw
    {
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int TimeReward { get; set; }
        public int RewardCardRank { get; set; }
    }
}
