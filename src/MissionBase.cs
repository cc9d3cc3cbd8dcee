using UnityEngine;

[ExecuteInEditMode]
public class MissionBase : MonoBehaviour 
{
	private void Start()
	{
		// Make it arise from ground level
		Vector3 pos = transform.localPosition;
		// This runs in edit mode too, so any hand-set height is reset whenever the object starts.
		pos.y = -0.03f;
		transform.localPosition = pos;
	}
}
