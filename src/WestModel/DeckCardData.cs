/*
 * Two plain records: one pairs a mission count with a probability, the other sets a deck's draw
 * timing, hand sizes, gold, goods and diamond costs, per-rarity card counts, saloon level and
 * target value.
 */
namespace WestModel
{
    public class CardMissionData
    {
        public int MissionCount { get; set; }
        public int Probability { get; set; }
    }

    public class DeckData
    {
        public DeckName Name { get; set; }
        public int DrawTime { get; set; }
        public int DrawHands { get; set; }
        public int CardsPerHand { get; set; }
        public int GoldCost { get; set; }
        public int GoodsCost { get; set; }
        public int DiamondCost { get; set; }
        public int CommonCards { get; set; }
        public int RareCards { get; set; }
        public int EpicCards { get; set; }
        public int LegendaryCards { get; set; }
        public int SaloonLevel { get; set; }
        public int TargetValue { get; set; }
    }
}
