/*
 * Marks a map spot as railroad, raid site, or neither, with None as zero.
 */
namespace WestModel
{
	public enum MapRailroadType
	{
		None,
		Railroad,
		RaidSite
	}
}
