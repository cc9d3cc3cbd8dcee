/// <summary>
/// Kinds of friendly popup: coins, goods, steel, camp space, wanted level, XP.
/// </summary>
public enum FriendlyPopupType
{
	Coins,
	Goods,
	Steel,
	CampSpace,
	WantedLevel,
	XP
}
