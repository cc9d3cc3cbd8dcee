/*
 * Open reads the troops model for one character type, fills the label texts and sprite, and keeps
 * that type. OK builds a FinishPartyCommand for the same type and runs it through the game
 * manager's currency path. The popup closes only when that path reports OK. Cancel just closes.
 */
using UnityEngine;
using WestModel;

/// <summary>
/// Asks to pay diamonds to finish healing one character type at once (FinishPartyCommand).
/// </summary>
public class TroopRecoverySingle : GUIController
{
	public UILabel troopAmount;
	public UILabel troopCost;
	public UISprite troopSprite;
	public GUIEventTarget clickableOK;
	public GUIEventTarget clickableCancel;

	private CharacterType characterType;

	/// <summary>
	/// The popup starts closed with no animation, and both button handlers are attached once here.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		Close(false);
		SetEventHandler(clickableOK, OnClickOK);
		SetEventHandler(clickableCancel, (target, eventType) => Close(true));
	}

	public void Open(CharacterType characterType, TroopRecoverySpeedup speedup)
	{
		this.characterType = characterType;
		TroopsModel troops = GameManager.instance.playerModel.Troops;
		troopSprite.spriteName = Helpers.GetMediumSpriteName(characterType);
		troopAmount.text = troops.GetCharacterTypeAmountInHealingQueue(characterType).ToString();
		troopCost.text = Helpers.FormatNumber(troops.GetPartyFinishCost(characterType));
		Open(true, speedup, true);
	}

	private void OnClickOK(GUIEventTarget target, string eventType)
	{
		TroopsModel troops = GameManager.instance.playerModel.Troops;
		FinishPartyCommand command = new FinishPartyCommand(troops);
		command.CharacterType = characterType;
		// The cost is read again at click time, so the command carries the current cost even if
		// the queue changed after Open.
		command.CostDiamonds = troops.GetPartyFinishCost(characterType);
		GameManager.instance.ExecuteConsumeCurrencyCommand(command, delegate(DrillModelResult result) {
			// Any other result leaves the popup open.
			if (result == DrillModelResult.OK)
			{
				Close(true);
			}
		}, this, false);
	}
}
