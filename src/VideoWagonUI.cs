using UnityEngine;
using WestModel;

/// <summary>
/// Offer shown when the video wagon is tapped: watch a video ad for a free card. The stand-in has
/// no ad player, so accepting counts the ad as played and watched. Either way the wagon then leaves.
/// </summary>
public class VideoWagonUI : GUIController
{
	public GUIEventTarget clickableWatch;
	public GUIEventTarget clickableCancel;

	private VideoWagonView wagon;
	private int adsWatched;

	protected override void Start()
	{
		base.Start();
		Close(false);
		SetEventHandler(clickableWatch, OnClickWatch);
		SetEventHandler(clickableCancel, (target, eventType) => Close(true, SendWagonOn));
	}

	public void Open(VideoWagonView wagon)
	{
		this.wagon = wagon;
		Open(true);
	}

	private void OnClickWatch(GUIEventTarget target, string eventType)
	{
		GameManager gm = GameManager.instance;
		adsWatched++;
		PlayVideoAdCommand play = new PlayVideoAdCommand(gm.playerModel);
		play.AdsWatched = adsWatched;
		gm.modelManager.ExecuteCommand(play);
		gm.modelManager.ExecuteCommand(new VideoAdWatchedCommand(gm.playerModel));
		gm.playerModel.ForceUpdate();
		Close(true, SendWagonOn);
	}

	private void SendWagonOn(GUIEventTarget target, string eventType)
	{
		if (wagon != null)
		{
			wagon.Go();
		}
	}
}
