/*
 * Posse advert whose join button, outside the tutorial, closes the popup that contains it and the
 * chat dialog, then opens posse management on tab 1.
 */
using UnityEngine;

public class PosseAdvert : MonoBehaviour
{
	public Clickable JoinPosseClickable;
	public UILabel AdLabel;
	private GetTextLocalize localizeScript; 

	private void Start()
	{
		if(JoinPosseClickable != null)
			JoinPosseClickable.SetEventHandler(OnClickJoinPosse);

		if(AdLabel != null)
		{
			localizeScript = AdLabel.GetComponent<GetTextLocalize>();
		}
	}

	/// <summary>
	/// Has no effect if the label lacks GetTextLocalize or Start has not run yet.
	/// </summary>
	public void SetAdTextKey(string key)
	{
		if(localizeScript != null)
			localizeScript.key = key;
	}

	void OnClickJoinPosse(GUIEventTarget target, string eventType)
	{
		if(TutorialLogic.instance.Running)
			return;

		var controller = gameObject.GetComponentInParent<GUIController>();
		// TownHUD is never closed. When the advert sits in it, only the chat branch reaches
		// OnParentClosed.
		if(controller != null && !(controller is TownHUD)){
			controller.Close(true, OnParentClosed);
		}
		
		var chat = TownManager.instance.townView.hud.ChatDialog;
		if(chat != null && chat.IsOpen) {
			chat.Close(false);
			OnParentClosed(target, eventType);
		}
	}

	void OnParentClosed(GUIEventTarget target, string eventType)
	{
		TownManager.instance.townView.hud.posseManagement.CurrentTab = 1;
		TownManager.instance.townView.hud.posseManagement.Open();
	}
}
