using System.Collections.Generic;
using WestModel;

/// <summary>
/// An amount already added to the player's model but not yet shown by the HUD, kept per source
/// until its collect animation has played.
/// </summary>
public class PendingReward
{
	public RewardType type;

	private Dictionary<RewardSource, int> amounts = new Dictionary<RewardSource, int>();

	public PendingReward(RewardType type)
	{
		this.type = type;
	}

	public void Add(RewardSource source, int amount)
	{
		amounts[source] = GetAmount(source) + amount;
	}

	public int GetAmount(RewardSource source)
	{
		int amount;
		return amounts.TryGetValue(source, out amount) ? amount : 0;
	}

	public int GetTotal()
	{
		int total = 0;
		foreach (int amount in amounts.Values)
			total += amount;
		return total;
	}

	public void Clear()
	{
		amounts.Clear();
	}

	public void Clear(RewardSource source)
	{
		amounts.Remove(source);
	}
}
