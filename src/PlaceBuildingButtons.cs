/*
 * OK and cancel buttons for placing a building. A null handler makes that button's click do
 * nothing.
 */
using UnityEngine;

public class PlaceBuildingButtons : GUIController {
	public GUIEventTarget clickableOK;
	public GUIEventTarget clickableCancel;
	public GameObject cancelButton;
	public void SetListeners(GUIEventHandler okHandler, GUIEventHandler cancelHandler) {
		SetEventHandler(clickableOK, (t,e)=>{if(okHandler!=null)okHandler(t,e);});
		SetEventHandler(clickableCancel, (t,e)=>{if(cancelHandler!=null)cancelHandler(t,e);});
	}
}
