/*
 * Marks a world point by Id that the tutorial arrow can point at, and converts that point into
 * screen coordinates.
 */
using UnityEngine;

public class TutorialArrowParent : MonoBehaviour
{
	public string Id;

	public Camera Camera;

	public TutorialArrowParent()
		: base()
	{
	}

	private void Start()
	{
		if (this.Camera == null)
		{
			// If no camera is assigned, the first camera found under this hierarchy's root is
			// used.
			this.Camera = base.transform.root.GetComponentInChildren<Camera>();
		}
	}

	public Vector3 GetScreenPosition()
	{
		if (this.Camera != null)
		{
			Vector3 result = this.Camera.WorldToScreenPoint(base.transform.position);
			// Dividing by the pixel ratio turns pixels into UI units, and z is set to 0 so that
			// the arrow stays flat.
			result.x /= Helpers.GetPixelRatio();
			result.y /= Helpers.GetPixelRatio();
			result.z = 0f;
			return result;
		}
		// Without a camera the world position is returned unchanged.
		return base.transform.position;
	}
}
