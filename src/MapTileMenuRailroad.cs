using UnityEngine;

/// <summary>
/// Marker over a map tile the railroad can be extended to.
/// </summary>
public class MapTileMenuRailroad : MonoBehaviour
{
	public void SetListener(GUIEventHandler handler)
	{
		GetComponent<Clickable>().SetEventHandler(handler);
	}
}
