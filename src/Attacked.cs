using UnityEngine;

using WestModel.Battle;


/* Attached to a GameObject in a scene that displays when the player who
 * got attacked views the result of that.
 */
public class Attacked : GUIController
{
	public UILabel[] labelNames;
	public UILabel[] labelTimes;
	public UILabel[] amountScores;
	public UILabel amountLostCoins;
	public UILabel amountLostGoods;
	public UILabel amountTotalScore;
	public GUIEventTarget clickableDarken;
	public GameObject gamblingNotification;

	protected WestModel.PlayerModel playerModel;

	protected override void Start()
	{
		base.Start();

		// GameManager can be absent, leaving playerModel null.
		if(GameManager.instance != null)
		{
			playerModel = GameManager.instance.playerModel;
		}

		SetEventHandler(clickableDarken, OnClickDarken);
		// Starts hidden; Close(false) presumably closes without animation, as does a click on the
		// darkened background.
		Close(false);
	}

	protected void OnClickDarken(GUIEventTarget target, string eventType)
	{
		DrillLog.Log("Attacked.OnClickDarken");
		Close(false);
	}
}
