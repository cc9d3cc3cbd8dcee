using UnityEngine;
using WestModel;

/// <summary>
/// Tells the player how many invited friends joined and how many diamonds that earned; OK claims
/// them through ClaimInviteRewardsCommand.
/// </summary>
public class FBInvitationReward : GUIController
{
	public UILabel friendsLabel;
	public UILabel diamondsLabel;
	public GUIEventTarget clickableOK;

	protected override void Start()
	{
		base.Start();
		Close(false);
		SetEventHandler(clickableOK, OnClickOK);
	}

	protected override void OnOpen()
	{
		PlayerModel player = GameManager.instance.playerModel;
		friendsLabel.text = player.GetUnclaimedInvitations().Count.ToString();
		diamondsLabel.text = Helpers.FormatNumber(player.GetUnclaimedInvitationsSum());
	}

	private void OnClickOK(GUIEventTarget target, string eventType)
	{
		GameManager gm = GameManager.instance;
		gm.modelManager.ExecuteCommand(new ClaimInviteRewardsCommand(gm.playerModel));
		gm.playerModel.ForceUpdate();
		Close(true);
	}
}
