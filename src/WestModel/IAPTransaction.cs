/*
 * A store transaction: product and transaction identifiers, a Base64 receipt, and the quantity.
 */
namespace WestModel {
	public class IAPTransaction
	{
		public string ProductIdentifier;
		public string TransactionIdentifier;
		public string Base64EncodedTransactionReceipt;
		public int Quantity;
 
	}
}
