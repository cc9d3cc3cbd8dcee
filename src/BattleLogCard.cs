using UnityEngine;

public class BattleLogCard : MonoBehaviour {

	public UISprite unitSprite;
	public UILabel unitAmount;
	public UISprite unitBackgroundSprite;
	public UILabel unitLevel;

	public void SetType(string spriteName, int amount, int level)
	{
		unitSprite.spriteName = spriteName;
		unitAmount.text = Helpers.FormatNumber(amount);
		// Level label is built in code rather than localized.
		unitLevel.text = "Lvl " + level;
	}
}
