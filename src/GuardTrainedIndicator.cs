/*
 * Starts placing a trained guard from its building when clicked. If a guard move or placement is
 * already in progress, it shows a notification instead.
 */
using UnityEngine;

public class GuardTrainedIndicator : BuildingIndicator
{
	public GameObject icon;
	
	
	/// <summary>
	/// The empty override keeps the base LateUpdate from running.
	/// </summary>
	override protected void LateUpdate()
	{
		//do nothing
	}

	protected override void OnClick(GUIEventTarget target, string eventType)
	{
        TownView town = Building.town;
        // Selection is turned off first. In the busy case it is turned back on after half a second
        // by the coroutine.
        town.selectEnabled = false;
        if (town.IsMovingGuard() || town.isPlacingGuard)
        {
            town.hud.SetNotification("LOC_PLACE_GUARD_FIRST", 4.0f);
            StartCoroutine(town.DelayedSelectEnabled(true, 0.5f));
        }
        else
        {
            town.isPlacingGuard = true;
            town.SetGuardMoveSource(Building.model);
            town.CreateVisualizations();
        }
	}

}
