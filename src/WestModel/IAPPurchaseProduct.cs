/*
 * A string-only store product: identifier, title and description, and price formatting details.
 */
namespace WestModel {
	public class IAPPurchaseProduct
	{
		public string ProductIdentifier;
		public string Title;
		public string Description;
		public string Price;
		public string CurrencySymbol;
		public string CurrencyCode;
		public string FormattedPrice;
	}
}
