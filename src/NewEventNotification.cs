/*
 * Count badge that is hidden at zero and shows at most 99.
 */
using UnityEngine;

public class NewEventNotification : MonoBehaviour
{
	[SerializeField]
	private UILabel amount;

	public void SetAmount(int amount) {
		gameObject.SetActive(amount != 0);
		this.amount.text = Mathf.Min(99,amount).ToString();
	}
}
