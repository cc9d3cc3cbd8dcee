/*
 * Holds the buy button, close button and price label of one booster advert prefab.
 */
using UnityEngine;
using WestModel;

public class BoosterAd : MonoBehaviour
{
	public Clickable ClickableBuy;
	public Clickable ClickableClose;
	public UILabel CostLabel;
}
