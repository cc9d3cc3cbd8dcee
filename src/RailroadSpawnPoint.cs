/*
 * RailroadObject subclass for a railroad layout node whose model is a raid site when IsRaidSite is
 * set and a plain node otherwise. Start depends on visualRoot having been created in the base
 * Awake, which Unity runs first. It adopts visualRoot's first child as the model or instantiates
 * the matching prefab, then applies the reward-based size. Each Update runs the base tile
 * snapping, pins the model to visualRoot's origin and reparents the object once under
 * "RailroadNodes". It also draws a red debug line to Parent and reapplies the size.
 */
using UnityEngine;
using WestModel;

public class RailroadSpawnPoint : RailroadObject 
{
	public GameObject RailroadNodePrefab;
	public GameObject RaidSitePrefab;

	public GameObject spawnPoint;

	public RailroadSpawnPoint Parent;
	public bool IsRaidSite;
	public LivestockType RewardType;

	private bool parented;
	
	public override void Start () 
	{
		base.Start();
		
		foreach(Transform child in visualRoot.transform) 
		{
			spawnPoint = child.gameObject;
			break;
		}
		
		if(IsRaidSite && spawnPoint == null && RaidSitePrefab != null)
		{
			spawnPoint = Helpers.InstantiateToParent(RaidSitePrefab, visualRoot);
		}
		else if(spawnPoint == null && RailroadNodePrefab != null)
		{
			spawnPoint = Helpers.InstantiateToParent(RailroadNodePrefab, visualRoot);
		}

		UpdateScaling ();
	}

	/// <summary>
	/// Scales the whole visualRoot by reward: Cow gives 1, Horse gives 2, and any other RewardType
	/// gives 0.1. The scale is written only when it differs.
	/// </summary>
	private void UpdateScaling()
	{
		if (RewardType == LivestockType.Cow) 
		{
			var newScale = new Vector3(1f, 1f, 1f);
			if(visualRoot.transform.localScale != newScale)
			{
				visualRoot.transform.localScale = newScale;
			}
		} 
		else if (RewardType == LivestockType.Horse) 
		{
			var newScale = new Vector3(2f, 2f, 2f);
			if(visualRoot.transform.localScale != newScale)
			{
				visualRoot.transform.localScale = newScale;
			}
		}
		else 
		{
			var newScale = new Vector3(0.1f, 0.1f, 0.1f);
			if(visualRoot.transform.localScale != newScale)
			{
				visualRoot.transform.localScale = newScale;
			}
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
		
		GameObject RN = GameObject.Find ("RailroadNodes");
		// The parented flag makes this a one-time move, although the lookup still runs every
		// frame.
		if (RN != null && !this.parented) 
		{
			gameObject.transform.parent = RN.transform;
			this.parented = true;
		}

		//DEBUG
		if (this.Parent != null) 
		{
			Debug.DrawLine(
				this.transform.localPosition,
				this.Parent.transform.localPosition,
				Color.red
			);
		}

		UpdateScaling ();
	}
}
