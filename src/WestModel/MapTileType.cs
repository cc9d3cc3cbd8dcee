/*
 * Enumerates map tile kinds, implicitly numbered from None as 0 to RaidSite as 17.
 */
namespace WestModel
{
	public enum MapTileType
	{
		None,
		Home,
		Unrevealed,
		Farm,
		Prospector,
		Saloon,
		OwnFarm,
		OwnProspector,
		OwnSaloon,
		DeadOrAlive,
		WagonGold,
		WagonGoods,
		WagonKidnap,
		PlayerOpponent,
		Empty,
		Unused,
		Diamond,
		RaidSite
	}
}
