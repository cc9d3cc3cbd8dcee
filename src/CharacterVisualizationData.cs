/*
 * Holds per-character-type visuals, weapon sounds and bullet-trace offsets, and looks up level
 * prefabs from the PrefabResource loaded at "<characterType>/Level<gfxLevel>". The four prefab
 * getters share that path and differ only in which field they return: normal, PVP, destroyed or
 * destroyed PVP. Each getter loads the resource again on every call.
 */
using UnityEngine;

using WestModel;


public class CharacterVisualizationData : ScriptableObject
{
	public CharacterType characterType;
	
	public ParticleSystem hitParticles;
	public GameObject projectilePrefab;
	public GameObject bulletTracePrefab;
	/// <summary>
	/// There is one offset per facing direction, and GetBulletTraceOffset chooses among them.
	/// </summary>
	public Vector3 bulletOffsetUp;
	public Vector3 bulletOffsetUpDiagonal;
	public Vector3 bulletOffsetSide;
	public Vector3 bulletOffsetDownDiagonal;
	public Vector3 bulletOffsetDown;
	
	public int weaponSoundType;
	public AudioClip[] weaponSounds;
	public AudioClip[] destroyedSounds;
	public AudioClip[] tapSounds;
	
	public GameObject GetLevelPrefab(int gfxLevel)
	{
		PrefabResource resource = AssetBundleLoader.LoadResource(characterType.ToString() + "/Level"+ gfxLevel) as PrefabResource;
		
		return resource.prefab;
	}
	
	public GameObject GetLevelPVPPrefab(int gfxLevel)
	{
		PrefabResource resource = AssetBundleLoader.LoadResource(characterType.ToString() + "/Level"+ gfxLevel) as PrefabResource;
		
		return resource.prefabPVP;
	}
	
	public GameObject GetLevelDestroyedPrefab(int gfxLevel)
	{
		PrefabResource resource = AssetBundleLoader.LoadResource(characterType.ToString() + "/Level"+ gfxLevel) as PrefabResource;
		
		return resource.prefabDestroyed;
	}
	
	public GameObject GetLevelDestroyedPVPPrefab(int gfxLevel)
	{
		PrefabResource resource = AssetBundleLoader.LoadResource(characterType.ToString() + "/Level"+ gfxLevel) as PrefabResource;
		
		return resource.prefabDestroyedPVP;
	}
	
	/// <summary>
	/// Returns the stored offset that matches the facing direction; any direction outside the five
	/// listed cases gives Vector3.zero.
	/// </summary>
	public Vector3 GetBulletTraceOffset(AnimationDirection direction)
	{
		switch (direction)
		{
			case AnimationDirection.Up:
				return bulletOffsetUp;
			case AnimationDirection.UpDiagonal:
				return bulletOffsetUpDiagonal;
			case AnimationDirection.Side:
				return bulletOffsetSide;
			case AnimationDirection.DownDiagonal:
				return bulletOffsetDownDiagonal;
			case AnimationDirection.Down:
				return bulletOffsetDown;
			default:
				return Vector3.zero;
		}
	}
}
