/// <summary>
/// Where a reward comes from; Raid is the only source listed.
/// </summary>
public enum RewardSource
{
	Raid
}
