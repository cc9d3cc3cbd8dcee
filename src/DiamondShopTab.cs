/// <summary>
/// Tabs of the diamond shop: Diamonds and Boosters.
/// </summary>
public enum DiamondShopTab
{
	Diamonds,
	Boosters
}
