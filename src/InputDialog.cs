using UnityEngine;

/// <summary>
/// Popup asking for a line of text (the player's name). Unlike Confirmation its buttons don't close
/// it: the OK handler checks the text and closes the dialog only when it accepts it.
/// </summary>
public class InputDialog : PopupController
{
	public GUIEventTarget clickableOK;
	public GUIEventTarget clickableCancel;
	public UILabel topicTitle;
	public UILabel labelInfo;
	public UIInput input;

	/// <summary>
	/// The input's label, which shows the entered text.
	/// </summary>
	public UILabel inputText;

	/// <summary>
	/// Starts hidden, like the other popups.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		Close(false);
	}

	public void SetContent(string titleKey, string textKey, string initialText)
	{
		topicTitle.text = LocalizationManager.GetText(titleKey);
		labelInfo.text = LocalizationManager.GetText(textKey);
		if (input != null)
		{
			input.value = initialText;
		}
		inputText.text = initialText;
	}

	public void SetListeners(GUIEventHandler okHandler, GUIEventHandler cancelHandler)
	{
		SetEventHandler(clickableOK, okHandler);
		SetEventHandler(clickableCancel, cancelHandler);
	}
}
