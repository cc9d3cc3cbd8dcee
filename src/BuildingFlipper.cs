using UnityEngine;
using WestModel;

/// <summary>
/// Mirrors a building's visual for its orientation: Left is the modelled side, Right is mirrored in z.
/// </summary>
public class BuildingFlipper : MonoBehaviour
{
	public void Flip(TownView town, BuildingOrientation orientation)
	{
		Vector3 scale = transform.localScale;
		scale.z = Mathf.Abs(scale.z) * (orientation == BuildingOrientation.Left ? 1f : -1f);
		transform.localScale = scale;
	}
}
