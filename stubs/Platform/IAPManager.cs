// Stand-in for the in-app store: no products, payments refused; only a test may let one purchase be paid.
using System.Collections.Generic;
using WestModel;

public class IAPManager
{
	public delegate void PurchaseChanged(IAPPurchase purchase, object args);

	public event PurchaseChanged purchaseChanged;

	/// <summary>
	/// Stays null: the store is never reached.
	/// </summary>
	public List<IAPPurchaseProduct> productList;

	/// <summary>
	/// Purchases made in this session, in order; GameManager credits the completed ones.
	/// </summary>
	public List<IAPPurchase> purchases = new List<IAPPurchase>();

	private bool payNext;

	public void PopulateProductList(string[] productIds)
	{
	}

	public bool CanMakePayments()
	{
		return false;
	}

	/// <summary>
	/// For tests only: the next purchase is paid.
	/// </summary>
	public void PayNextPurchaseForTest()
	{
		payNext = true;
	}

	/// <summary>
	/// The purchase fails as unpaid, unless a test has allowed it.
	/// </summary>
	public void PurchaseProduct(string productIdentifier, int scheduleId)
	{
		IAPPurchase purchase = new IAPPurchase();
		purchase.ScheduleId = scheduleId;
		purchase.Amount = 1;
		purchase.Product = new IAPPurchaseProduct { ProductIdentifier = productIdentifier };
		if (payNext)
		{
			payNext = false;
			purchase.Completed = true;
			purchase.Transaction = new IAPTransaction { ProductIdentifier = productIdentifier, TransactionIdentifier = System.Guid.NewGuid().ToString(), Base64EncodedTransactionReceipt = string.Empty, Quantity = 1 };
		}
		else
		{
			purchase.Failed = true;
			purchase.FailReason = "unpaid";
		}
		purchases.Add(purchase);
		if (purchaseChanged != null)
			purchaseChanged(purchase, null);
	}
}
