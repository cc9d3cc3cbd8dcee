/*
 * Holds per-player win and loss counts, a session count and spending.
 */
namespace WestModel
{
	public class PlayerStatistics
	{
		public int PVEWon;
		public int PVELost;
		public int PVPWon;
		public int PVPLost;
		public int SessionCount;
		public float SpendUSD;
	}
}
