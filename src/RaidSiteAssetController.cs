using WestModel;

/// <summary>
/// Raid sites whose art lives in a bundle of their own; that bundle is loaded only when the site is visited.
/// </summary>
public static class RaidSiteAssetController
{
	public static AssetBundleContentType RaidSiteTypeToBundleType(RaidSiteType type)
	{
		return type == RaidSiteType.GoldRush ? AssetBundleContentType.GoldRushResources : AssetBundleContentType.NONE;
	}

	public static bool IsRaidSiteBundleType(AssetBundleContentType type)
	{
		return type == AssetBundleContentType.GoldRushResources;
	}
}
