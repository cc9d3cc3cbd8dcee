using UnityEngine;

/// <summary>
/// Price tag over an unrevealed map area that the pony express can explore.
/// </summary>
public class MapTileMenuUnrevealed : MonoBehaviour
{
	public UILabel price;
	public TutorialArrowParent tutorialArrowParent;

	public void SetListener(GUIEventHandler handler)
	{
		GetComponent<Clickable>().SetEventHandler(handler);
	}
}
