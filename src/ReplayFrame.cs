/*
 * Sizes the frame sprite to the screen in UI units by dividing the pixel size by the pixel ratio
 * and rounding up.
 */
using UnityEngine;

public class ReplayFrame : MonoBehaviour
{
	public UISprite frame;

	public ReplayFrame()
	{
	}

	public void SetSize()
	{
		this.frame.height = Mathf.CeilToInt(Screen.height / Helpers.GetPixelRatio()) + 1;
		this.frame.width = Mathf.CeilToInt(Screen.width / Helpers.GetPixelRatio());
	}
}
