/*
 * Replay-end popup that starts closed. Clicking either the cancel button or the background returns
 * the HUD to town and then closes the popup.
 */
using UnityEngine;

public class ReplayComplete : GUIController
{
	public Clickable clickableCancel;

	public Clickable clickableBG;

	public ReplayComplete()
	{
	}

	protected override void Start()
	{
		base.Start();
		this.SetEventHandler(this.clickableCancel, new GUIEventHandler(this.OnCloseClick));
		this.SetEventHandler(this.clickableBG, new GUIEventHandler(this.OnCloseClick));
		this.Close(false, null, true);
	}

	public void OnCloseClick(GUIEventTarget eventTarget, string eventType)
	{
		TownManager.instance.townView.hud.ReturnToTown();
		this.Close(true, null, true);
	}
}
