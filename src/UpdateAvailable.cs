/*
 * Popup that starts hidden and shows a title, info text and button label given by the caller; a
 * null argument or missing label keeps the existing text. SetListeners wraps the OK handler so
 * that a null handler ignores the click.
 */
using UnityEngine;

public class UpdateAvailable : GUIController {


	public GUIEventTarget clickableOK;
	public UILabel topicTitle;
	public UILabel labelInfo;
	
	public UILabel ButtonText;

	
	#region implemented abstract members of GUIController
	protected override void Start() {
		base.Start();
	
		this.Close(false, null, true);
	}
	#endregion

	public void SetContent(string title, string info, string buttonText) {
		if(title != null && topicTitle != null) {
			this.topicTitle.text = title;
		}
		
		if(info != null && labelInfo != null) {
			this.labelInfo.text = info;
		}

		if(buttonText != null && ButtonText != null) {
			this.ButtonText.text = buttonText;
		}
	}
	
	public void SetListeners(GUIEventHandler okHandler) {
		SetEventHandler(clickableOK, delegate(GUIEventTarget t, string e) {
			if(okHandler != null) {
				okHandler(t, e);
			}
		});
	}
}
