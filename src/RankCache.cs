using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Leaderboard rank snapshots kept between sessions under a name, one entry per leaderboard tab,
/// saved as JSON in the persistent data folder.
/// </summary>
public class RankCache
{
	private static Dictionary<string, RankCache> caches = new Dictionary<string, RankCache>();

	public Dictionary<int, RankCacheEntry> Entries = new Dictionary<int, RankCacheEntry>();

	private string path;

	public static RankCache GetRanksCache(string name)
	{
		RankCache cache;
		if (caches.TryGetValue(name, out cache))
		{
			return cache;
		}
		string path = Path.Combine(Application.persistentDataPath, name + ".json");
		if (File.Exists(path))
		{
			cache = Newtonsoft.Json.JsonConvert.DeserializeObject<RankCache>(File.ReadAllText(path));
		}
		if (cache == null)
		{
			cache = new RankCache();
		}
		cache.path = path;
		caches[name] = cache;
		return cache;
	}

	/// <summary>
	/// A board never seen before gives an empty entry whose Ranks is null.
	/// </summary>
	public RankCacheEntry GetRankEntry(int board)
	{
		RankCacheEntry entry;
		if (!Entries.TryGetValue(board, out entry))
		{
			entry = new RankCacheEntry();
		}
		return entry;
	}

	public void SetRankEntry(int board, RankCacheEntry entry)
	{
		Entries[board] = entry;
	}

	public void Save()
	{
		File.WriteAllText(path, Newtonsoft.Json.JsonConvert.SerializeObject(this));
	}
}
