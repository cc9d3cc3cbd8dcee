/*
 * Asset storing the prefabs and selection effect for one vegetation type.
 */
using UnityEngine;

using WestModel;

public class VegetationVisualizationData : ScriptableObject
{
	public VegetationType vegetationType;
	
	public GameObject completedPrefab;
	public GameObject prefab;
	public GameObject SelectParticleEffect;
	
}
