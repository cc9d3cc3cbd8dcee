/*
 * A yes/no popup: SetContent fills its texts and SetListeners wires the OK, cancel and background
 * clicks. A click closes the popup and then runs that button's handler, while OnClose calls the
 * cancel handler with null arguments when it is still set.
 */
using UnityEngine;

public class Confirmation : PopupController
{
	public GUIEventTarget clickableOK;
	public GUIEventTarget clickableCancel;
	public GUIEventTarget clickableBackground;
	public GameObject buttonOK;
	public UILabel topicTitle;
	public UILabel labelInfo;
	public UILabel Yes;
	public UILabel No;

	private GUIEventHandler cancelHandler;

	protected override void Start()
	{
		base.Start ();

		Close (false);
	}

	public void SetContent(string title, string info, string yes = "", string no = "")
	{
		if (title != null && topicTitle != null)
		{
			topicTitle.text = title;
		}

		if (info != null && labelInfo != null)
		{
			labelInfo.text = info;
		}

		// Empty yes/no strings keep the current button labels, just as a null title or info keeps
		// its label.
		if(Yes != null && yes != string.Empty)
		{
			Yes.text = yes;
		}

		if(No != null && no != string.Empty)
		{
			No.text = no;
		}
	}

	public void SetListeners(GUIEventHandler okHandler, GUIEventHandler cancelHandler)
	{
		this.cancelHandler = cancelHandler;
		SetEventHandler (clickableOK, (t, e) => { OnEvent(okHandler, t, e); });

        if (clickableCancel != null)
        {
            SetEventHandler(clickableCancel, (t, e) => { OnEvent(cancelHandler, t, e); });
        }

        if (clickableBackground != null)
        {
            SetEventHandler(clickableBackground, (t, e) => { OnEvent(cancelHandler, t, e); });
        }
	}

	protected void OnEvent(GUIEventHandler handler, GUIEventTarget target, string evt)
	{
		Debug.Log ("OnEvent fading " + fading);

		// Cleared before Close, so a later OnClose finds no cancel handler and the click runs only
		// its own handler; the lambdas keep their own copy of the cancel handler.
		cancelHandler = null;
		Close (true);

		if (handler != null)
		{
			handler (target, evt);
		}
	}

	protected override void OnClose()
	{
		if(cancelHandler != null)
		{
			cancelHandler(null, null);
		}
	}
}
