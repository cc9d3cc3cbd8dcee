/// <summary>
/// Content kind of a bundle; NONE is the first, default value.
/// </summary>
public enum AssetBundleContentType
{
	NONE,
	HDAsset,
	HiresResources,
	News,
	NewsHD,
	GoldRushResources
}
