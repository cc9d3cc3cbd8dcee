/*
 * Picks a random decal prefab for a road decal shape from the matching array, and returns null for
 * any other shape.
 */
using UnityEngine;

public class RoadDecalVisualizationData : ScriptableObject
{
	public GameObject[] singlePrefabs;
	public GameObject[] straight2Prefabs;
	public GameObject[] straight3Prefabs;
	public GameObject[] curvePrefabs;
	public GameObject[] tPrefabs;

	public GameObject GetDecalPrefab(RoadDecalType type)
	{
		switch(type)
		{
		case RoadDecalType.Single:
			return GetRandomElement(singlePrefabs);
		case RoadDecalType.Straight2:
			return GetRandomElement(straight2Prefabs);
		case RoadDecalType.Straight3:
			return GetRandomElement(straight3Prefabs);
		case RoadDecalType.Curve:
			return GetRandomElement(curvePrefabs);
		case RoadDecalType.T:
			return GetRandomElement(tPrefabs);
		default:
			return null;
		}
	}

	protected GameObject GetRandomElement(GameObject[] array)
	{
		// The integer Random.Range excludes its maximum, so the index spans 0 to Length-1; each
		// array therefore needs at least one element.
		int index = Random.Range(0, array.Length);
		return array[index];
	}
}
