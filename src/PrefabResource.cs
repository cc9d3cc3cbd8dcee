using UnityEngine;


//This is a helper class for placing pre-built prefabs into the assetbundle system.
public class PrefabResource : ScriptableObject
{
	/// <summary>
	/// Any field may be empty; callers pick the variant they need for a level.
	/// </summary>
	public GameObject prefab;
	public GameObject[] alternatingPrefabs;
	public GameObject prefabPVP;
	public GameObject prefabDestroyed;
	public GameObject prefabDestroyedPVP;
	public GameObject prefabScaffolding;
}
