/*
 * Scales the bar's width to the remaining hit point fraction. It stays visible while the unit is
 * damaged, or for activeDuration seconds after a change or a new target. The caller is expected to
 * call UpdateHealth each frame, since the timer counts down by Time.deltaTime on each visible
 * call.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour
{

	public UISprite spriteBar;

	
	protected float activeTime = 0f;
	protected float activeDuration = 3.0f;
	
	public void UpdateHealth(Vector3 screenPos, Vector3 zoom, int hitPoints, int maxHitPoints, Color color, bool newTarget)
	{
		Vector3 newscale = spriteBar.transform.localScale;
		float oldvalue = newscale.x;
		// The x scale is the health fraction, so 30 of 120 hit points gives 0.25.
		newscale.x = hitPoints/(float)maxHitPoints;
		// A change in the fraction, or a new target, restarts the visibility timer at
		// activeDuration.
		if((newscale.x != oldvalue)||newTarget)
		{
			activeTime = activeDuration;
			spriteBar.transform.localScale = newscale;
		}
		
		// A bar at full health stays visible only until the timer runs out. A damaged bar stays
		// visible regardless of the timer.
		if(activeTime > 0f || hitPoints < maxHitPoints)
		{
			if(spriteBar.color != color)
			{
				spriteBar.color = color;
			}
			if(screenPos != gameObject.transform.localPosition)
			{
            	gameObject.transform.localPosition = screenPos;
			}
			if(zoom != gameObject.transform.localScale)
			{
				gameObject.transform.localScale = zoom;
			}
			
			// The timer only counts down in this branch, so it can go below zero. At full health
			// that hides the bar on the next call.
			activeTime -= Time.deltaTime;
			
			if(!gameObject.activeSelf)
			{
				Show(true);
			}
		}
		else
		{
			if(gameObject.activeSelf)
			{
				Show(false);
			}
		}
	}

	public void Show(bool show)
	{
		NGUITools.SetActive(gameObject, show);
	}
}
