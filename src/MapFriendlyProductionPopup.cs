using UnityEngine;

/// <summary>
/// Info popup over one of the player's own map tiles (production or raid site cooldown).
/// </summary>
public class MapFriendlyProductionPopup : MonoBehaviour
{
	public UILabel content;
	public Clickable clickClose;

	/// <summary>
	/// The tile that opened this popup; a tap on it doesn't count as a tap outside.
	/// </summary>
	public GUIEventTarget originatingTarget;

	public void SetListener(GUIEventHandler close)
	{
		clickClose.SetEventHandler(close);
	}
}
