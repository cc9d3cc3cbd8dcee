/*
 * Plain record pairing a railroad distance with its steel cost.
 */
namespace WestModel
{
    public class RailroadCostDistanceData
    {
        public int Distance;
        public int CostSteel;
    }
}
