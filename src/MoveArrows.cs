using UnityEngine;

/// <summary>
/// The four arrows around a selected building, placed at its edges.
/// </summary>
public class MoveArrows : MonoBehaviour
{
	public Transform left;
	public Transform right;
	public Transform up;
	public Transform down;
	public float cellSize = 10f;

	/// <summary>
	/// Half extents in grid cells (half the footprint plus half a cell); this object sits at the
	/// footprint's corner.
	/// </summary>
	public void SetArrows(float halfWidth, float halfHeight)
	{
		Vector3 center = new Vector3(halfWidth - 0.5f, 0f, halfHeight - 0.5f) * cellSize;
		Place(left, center + new Vector3(-halfWidth * cellSize, 0f, 0f));
		Place(right, center + new Vector3(halfWidth * cellSize, 0f, 0f));
		Place(up, center + new Vector3(0f, 0f, halfHeight * cellSize));
		Place(down, center + new Vector3(0f, 0f, -halfHeight * cellSize));
	}

	private void Place(Transform arrow, Vector3 localPosition)
	{
		if (arrow != null)
		{
			arrow.localPosition = localPosition;
		}
	}
}
