/*
 * A loading panel that cycles one to three dots after a set message. When the posse manager
 * refreshes it, it replaces itself with the player's posse info or the create view.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class PosseLoading : PosseWindow
{
	public UILabel info;
	private string infoText;
	private float time =0;

	public void SetInfo(string info)
	{
		this.infoText = info;
	}

	public override void Refresh()
	{
		WestModel.PosseModel posse = GameManager.instance.playerModel.GetPosseModelMaybeIn();

		if(posse != null)
		{
			TownManager.instance.townView.hud.posseManagement.OpenPosseInfo (posse);
		}
		else
		{
			TownManager.instance.townView.hud.posseManagement.OpenPosseCreate ();
		}
	}

	void Update()
	{
		time += Time.deltaTime;

		// Whole seconds modulo 3 give the dot count, which changes once per second: at 4.5 s, 4 %
		// 3 = 1 gives two dots.
		if((int)time%3 == 0)
		{
			info.text = infoText + ".";
		}
		else if((int)time%3 == 1)
		{
			info.text = infoText + "..";
		}
		else if((int)time%3 == 2)
		{
			info.text = infoText + "...";
		}
	}
}
