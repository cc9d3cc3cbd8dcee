/*
 * On click, plays a random button sound unless suppressed, then invokes the handler with "click";
 * both are skipped during a world action or when CanTriggerEvent refuses.
 */
using UnityEngine;

public class Clickable : GUIEventTarget
{
    public bool AllowTouchGestures;
    public bool SupressAudio;

	protected void OnClick()
	{
		if (CanTriggerEvent() == true && GameManager.instance.worldAction == false)
		{
			if (AudioManager.instance != null)
			{
				var audioClip = Helpers.GetRandom(AudioManager.instance.ButtonPress);

				if (audioClip != null && !SupressAudio)
				{
					AudioManager.PlayEffect(audioClip);
				}
			}

			eventHandler.Invoke(this, "click");
		}
	}
}
