/*
 * Shows the recruit icon over a building only while its model can recruit now, no guard is being
 * placed or moved, the tutorial allows "recruit" or "premium", and no town reposition is running.
 */
using UnityEngine;

public class RecruitIndicator : BuildingIndicator
{
	public GameObject icon;

	public RecruitIndicator()
	{
	}

	protected override void LateUpdate()
	{
		bool tutorialAllows = TutorialLogic.instance.Allow("recruit") || TutorialLogic.instance.Allow("premium");
		bool canRecruit = this.Building.model.CanRecruitNow();
		bool showIcon = canRecruit && !this.Building.town.isPlacingGuard && !this.Building.town.IsMovingGuard() && tutorialAllows && !GameManager.instance.RepositionInProgress;
		if (showIcon)
		{
			this.icon.SetActive(true);
			// The base late update runs only while the icon is shown, and is skipped while it is
			// hidden.
			base.LateUpdate();
		}
		else
		{
			this.icon.SetActive(false);
		}
	}

	protected override void OnClick(GUIEventTarget target, string eventType)
	{
		this.Building.town.hud.OnClickSaloonDrawTimer(target, eventType);
	}
}
