/*
 * Enumerates raid site kinds, with None as the zero default value.
 */
namespace WestModel
{
	public enum RaidSiteType
	{
		None,
		CattleBattle,
		GoldRush
	}
}
