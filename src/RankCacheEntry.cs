using System.Collections.Generic;

/// <summary>
/// A leaderboard's ranks by hashed player id, and when they were taken (player timestamp, ms).
/// </summary>
public class RankCacheEntry
{
	public Dictionary<string, int> Ranks;
	public long Updated;
}
