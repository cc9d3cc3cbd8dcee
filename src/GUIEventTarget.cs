/*
 * Base for clickable UI elements. A press claims the game manager's single GUI target when none is
 * held and no world action is running, and a release or a disable gives it back. A handler may
 * fire only while this element holds the target and its controller is Active.
 */
using UnityEngine;

public class GUIEventTarget : MonoBehaviour 
{
    protected GUIEventHandler eventHandler;
    protected GUIController controller;

	public void SetEventHandler(GUIEventHandler eventHandler, GUIController controller = null)
	{
		this.eventHandler = eventHandler;
        this.controller = controller;
	}

    void OnDisable()
    {
        GameManager gm = GameManager.instance;
        if (gm != null && gm.GetGUITarget() == this)
            gm.SetGUITarget(null, false);
    }

    protected bool CanTriggerEvent()
    {
        return this.eventHandler != null && GameManager.instance.GetGUITarget() == this && 
               (controller == null || controller.Active);
    }

    protected virtual void OnPress(bool pressed)
    {
        GameManager gm = GameManager.instance;

        if (pressed)
        {
            // Only Clickable subclasses can allow touch gestures while they hold the target.
            if (gm.GetGUITarget() == null && !gm.worldAction)
            {
                bool allowTouchGestures = false;
                Clickable clickable = this as Clickable;
                if (clickable != null)
                    allowTouchGestures = clickable.AllowTouchGestures;
                gm.SetGUITarget(this, allowTouchGestures);
            }
        }
        else
        {
            if (gm.GetGUITarget() == this)
                gm.SetGUITarget(null, false);
        }
    }
}
