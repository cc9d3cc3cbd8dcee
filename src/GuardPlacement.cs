/*
 * Wires the OK button to a handler supplied by the caller, and does nothing on click when that
 * handler is null.
 */
using UnityEngine;

public class GuardPlacement : GUIController
{
	public UILabel title;
	public GUIEventTarget clickableOK;
	
	
	public void SetListener(GUIEventHandler okHandler)
	{
		SetEventHandler(clickableOK, delegate (GUIEventTarget t, string e) 
		{
			if(okHandler != null)
			{
			okHandler(t,e);
			}
			});
	}
}
