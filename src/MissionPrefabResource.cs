/*
 * ScriptableObject asset that only wraps one prefab reference.
 */
using UnityEngine;

public class MissionPrefabResource : ScriptableObject
{
	public GameObject prefab;
}
