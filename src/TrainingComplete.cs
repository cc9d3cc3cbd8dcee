/*
 * An NGUI dialog controller that forwards its OK click to a listener set by the caller.
 */
using UnityEngine;

public class TrainingComplete : GUIController
{
	public UILabel title;

	public UISprite icon;

	public GUIEventTarget clickableOK;

	public TrainingComplete()
		: base()
	{
	}

	public void SetListener(GUIEventHandler okHandler)
	{
		// A null okHandler is allowed; the click is then ignored.
		base.SetEventHandler(this.clickableOK, delegate(GUIEventTarget t, string e)
		{
			if (okHandler != null)
			{
				okHandler(t, e);
			}
		});
	}
}
