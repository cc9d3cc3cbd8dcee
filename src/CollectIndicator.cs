/*
 * Shows a glowing collect button over an auto-collecting building, tinted red when its model
 * cannot collect, and hides it while repositioning or when the tutorial blocks "collect"; a click
 * collects and notifies the game manager.
 */
using UnityEngine;

public class CollectIndicator : BuildingIndicator
{
	public UISprite glowSprite;

	protected Color origColor;

	protected override void Start()
	{
		base.Start();

		// Captured once so the glow can return to its own tint after being shown red.
		origColor = glowSprite.color;
	}

    protected override void LateUpdate()
	{
		bool tutorialAllows = TutorialLogic.instance.Allow ("collect");

        if (Building.autoCollect && tutorialAllows && !GameManager.instance.RepositionInProgress == true)
		{
			clickable.gameObject.SetActive(true);
			glowSprite.gameObject.SetActive(true);

			bool canCollect = Building.model.CanCollect ();
			glowSprite.color = canCollect ? origColor : new Color(165.0f/255, 30.0f/255, 20.0f/255);

			// The base LateUpdate runs only while the indicator is shown.
			base.LateUpdate ();
		}
		else
		{
			clickable.gameObject.SetActive(false);
			glowSprite.gameObject.SetActive(false);
		}
	}

	protected override void OnClick(GUIEventTarget target, string eventType)
	{
		Building.Collect();
		GameManager.instance.NotifyClick(target, "collect");
	}
}
