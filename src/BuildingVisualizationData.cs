/*
 * Holds per-building-type visuals and sounds, and resolves level prefabs from the PrefabResource
 * loaded at the path "<buildingType>/Level<gfxLevel>". Each getter loads that resource again on
 * every call and returns one of its fields.
 */
using UnityEngine;

using WestModel;


public class BuildingVisualizationData : ScriptableObject
{
	public BuildingType buildingType;
	
	public GameObject completedPrefab;
	public GameObject destroyedPrefab;
	public GameObject nestPrefab;
	public GameObject nestPVPPrefab;
	
	public ParticleSystem	hitParticles;
	public AudioClip		selectSound;
	public AudioClip[]		destroyedSounds;
	
	public GameObject GetLevelPrefab(int gfxLevel, int alternatingIndex)
	{
		PrefabResource resource = AssetBundleLoader.LoadResource(buildingType.ToString() + "/Level"+ gfxLevel) as PrefabResource;
		
		// When alternating prefabs exist, the index wraps by their count, so alternatingIndex 5
		// with 3 prefabs returns element 2; otherwise the single prefab is returned.
		if(resource.alternatingPrefabs != null && resource.alternatingPrefabs.Length > 0)
		{
				return resource.alternatingPrefabs[alternatingIndex%resource.alternatingPrefabs.Length];
		}
		else
		{
			return resource.prefab;
		}
	}
	
	public GameObject GetLevelPVPPrefab(int gfxLevel)
	{
		PrefabResource resource = AssetBundleLoader.LoadResource(buildingType.ToString() + "/Level"+ gfxLevel) as PrefabResource;
		return resource.prefabPVP;
	}
	
	
	public GameObject GetLevelScaffoldingPrefab(int gfxLevel)
	{
		PrefabResource resource = AssetBundleLoader.LoadResource(buildingType.ToString() + "/Level"+ gfxLevel) as PrefabResource;
	
		return resource.prefabScaffolding;
	}
}
