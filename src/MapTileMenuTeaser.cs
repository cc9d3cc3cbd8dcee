using UnityEngine;

/// <summary>
/// Text over an area that needs a higher pony express level.
/// </summary>
public class MapTileMenuTeaser : MonoBehaviour
{
	public UILabel text;
}
