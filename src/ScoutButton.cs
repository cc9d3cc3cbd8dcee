/*
 * Fills a scout unit button with its sprite, an "x"-prefixed amount and the level as a Roman
 * numeral.
 */
using UnityEngine;

public class ScoutButton : MonoBehaviour
{
	public UISprite unitSprite;

	public UILabel unitAmount;

	public UISprite unitBackgroundSprite;

	public UILabel unitLevel;

	public ScoutButton()
	{
	}

	public void SetType(string spriteName, int amount, int level)
	{
		this.unitSprite.spriteName = spriteName;
		this.unitAmount.text = "x" + amount;
		this.unitLevel.text = Helpers.RankToRoman(level);
	}
}
