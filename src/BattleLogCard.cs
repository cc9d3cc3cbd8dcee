using UnityEngine;

public class BattleLogCard : MonoBehaviour {

	public UISprite unitSprite;
	public UILabel unitAmount;
	public UISprite unitBackgroundSprite;
	public UILabel unitLevel;

	// The battle log shows a card per troop type, with no level.
	public void SetType(string spriteName, int amount)
	{
		unitSprite.spriteName = spriteName;
		unitAmount.text = Helpers.FormatNumber(amount);
	}

	public void SetType(string spriteName, int amount, int level)
	{
		SetType(spriteName, amount);
		// Level label is built in code rather than localized.
		unitLevel.text = "Lvl " + level;
	}
}
