/*
 * Per player level: XP to the next level, attack cost and five enemy band values.
 */
namespace WestModel
{
	public class PlayerLevelData
	{
		public int Level { get; set; }
		public int NextLevelXP { get; set; }
		public int AttackCost { get; set; }
		public int LowestEnemy { get; set; }
		public int LowerEnemy { get; set; }
		public int EqualEnemy { get; set; }
		public int HigherEnemy { get; set; }
		public int HighestEnemy { get; set; }
	}
}
