using UnityEngine;

/// <summary>
/// Wagon that waits in town while a video ad reward is on offer; tapping it opens the video wagon popup.
/// </summary>
public class VideoWagonView : WagonView
{
	private WagonIndicator indicator;

	public override void Collect()
	{
		if (indicator != null)
		{
			Destroy(indicator.gameObject);
		}
		TownManager.instance.townView.hud.VideoWagon.Open(this);
	}

	public override bool CanBeCollected()
	{
		return HasArrived() && !TownManager.instance.townView.hud.VideoWagon.isOpen;
	}

	protected override void WaypointReached()
	{
		indicator = TownManager.instance.townView.hud.CreateVideoWagonCollectIndicator(this);
		indicator.Anchor = collectPosition;
	}

	protected override void WagonDestroyed()
	{
		if (indicator != null)
		{
			Destroy(indicator.gameObject);
		}
		TownManager.instance.townView.VideoWagonDestroyed();
	}
}
