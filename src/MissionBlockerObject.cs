using UnityEngine;
using WestModel;

public class MissionBlockerObject : MissionObject 
{
	/** Prefab for instantiation of blocker. */
	public GameObject blockerObjectPrefab;

	/// <summary>
	/// The instantiated blocker. This field is hidden by HideInInspector. If
	/// the blocker isn't ready from the get-go don't panic, the update method
	/// will take care of it when it's loaded and ready, it just takes a while.
	/// </summary>
	[HideInInspector]
	public GameObject blockerObject;

	public override void Start()
	{
		base.Start();

		// Check if we already have generated the stuff
		foreach (Transform child in visualRoot.transform)
		{
			// Only the first child counts, whatever it is, so a visual already saved under
			// visualRoot is reused instead of a second one being made.
			blockerObject = child.gameObject;
			break;
		}

		// Instantiate a base if we don't already have one
		if (blockerObject == null && blockerObjectPrefab != null)
		{
			blockerObject = Helpers.InstantiateToParent(blockerObjectPrefab, visualRoot);
		}
	}

	public override void Update()
	{
		base.Update();
		
		if (blockerObject == null)
			return;

		// Blocker is centered in block
		Vector3 blockerPos = Vector3.zero;
		if (blockerObject.transform.localPosition != blockerPos)
		{
			blockerObject.transform.localPosition = blockerPos;
		}

		// One grid block is 10 local units, so a 2 by 3 grid size gives a scale of (20, 2, 30);
		// the height stays 2.
		Vector3 blockerScale = new Vector3(10 * gridSize.x, 2, 10 * gridSize.y);
		if (blockerObject.transform.localScale != blockerScale)
		{
			blockerObject.transform.localScale = blockerScale;
		}
	}
}
