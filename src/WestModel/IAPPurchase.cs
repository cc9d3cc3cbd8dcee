/*
 * A mutable record of one in-app purchase: status flags, failure reason, amount, schedule, product
 * and transaction.
 */
using UnityEngine;

namespace WestModel {
public class IAPPurchase {
	public string FailReason = string.Empty;
	public bool Completed;
	public bool Failed;
	public int Amount;
	public int ScheduleId;

    public IAPPurchaseProduct Product;
    public IAPTransaction Transaction;
}

}
