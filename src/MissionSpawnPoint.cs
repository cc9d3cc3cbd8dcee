/*
 * Places a character spawn marker and a range ring under the visualRoot inherited from
 * MissionObject. Start adopts the first child of visualRoot as the marker, or instantiates
 * spawnPointPrefab if there is none. It takes the last child tagged RangeIndicator as the ring, or
 * instantiates radiusPrefab. After the base update, each Update pins the marker to visualRoot's
 * origin and resizes the ring from radius.
 */
using UnityEngine;
using WestModel;

public class MissionSpawnPoint : MissionObject {
	
	public GameObject spawnPointPrefab;

	public float radius;

	public int characterAmount;

	public CharacterType characterType;

	public int characterLevel;
	
	public WaypointMode waypointMode;

	public MissionObject[] waypoints;

	public GameObject radiusPrefab;
	
	[HideInInspector]
	public GameObject spawnPoint;

	private GameObject radiusObject;
	
	public override void Start () 
	{
		base.Start();

		foreach(Transform child in visualRoot.transform) 
		{
			spawnPoint = child.gameObject;
			break;
		}
		
		if(spawnPoint == null && spawnPointPrefab != null)
		{
			spawnPoint = Helpers.InstantiateToParent(spawnPointPrefab, visualRoot);
		}

		foreach(Transform child in visualRoot.transform) 
		{
			if(child.gameObject.tag == "RangeIndicator")
			{
				radiusObject = child.gameObject;
			}
		}

		if(radiusObject == null && radiusPrefab != null)
		{
			radiusObject = Helpers.InstantiateToParent(radiusPrefab, visualRoot);
		}
	}
	
	public override void Update () 
	{
		base.Update();

		if(spawnPoint == null)
		{
			return;
		}

		var newPos = Vector3.zero;
		if(spawnPoint.transform.localPosition != newPos)
		{
			spawnPoint.transform.localPosition = newPos;
		}
		
		if(radiusObject != null)
		{
			// Only x and z track radius, and the ring keeps its own y scale; a radius of 0
			// collapses the ring to zero width.
			float newScale = this.radius * GuardRangeIndicatorRatio;
			Vector3 newScaleVal = new Vector3(newScale, radiusObject.transform.localScale.y, newScale);
			if(newScaleVal != radiusObject.transform.localScale)
			{
				radiusObject.transform.localScale = newScaleVal;
			}
		}
	}
}
