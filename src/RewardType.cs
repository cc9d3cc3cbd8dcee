/// <summary>
/// Kinds of reward: None, currencies, a star, recruit time, animals and posse points.
/// </summary>
public enum RewardType
{
	None,
	Coins,
	Goods,
	Steel,
	Diamonds,
	Star,
	RecruitTime,
	Cow,
	Horse,
	PossePoints
}
