using UnityEngine;
using WestModel;

public class MissionModuleObject : MissionObject 
{
	public RaidSiteModuleType moduleType;

	/**
	 * Prefab for instantiation of module.
	 */
	public GameObject moduleObjectPrefab;

	/**
	 * The instantiated module. This field is hidden by HideInInspector. If
	 * the module isn't ready from the get-go don't panic, the update method
	 * will take care of it when it's loaded and ready, it just takes a while.
	 */
	[HideInInspector]
	public GameObject moduleObject;

	public override void Start()
	{
		base.Start();
		
		// Check if we already have generated the stuff
		foreach (Transform child in visualRoot.transform)
		{
			// The first child is taken as the module whatever it is, so a saved visual is reused.
			moduleObject = child.gameObject;
			break;
		}
		
		// Instantiate a module if we don't already have one
		if (moduleObject == null && moduleObjectPrefab != null)
		{
			moduleObject = Helpers.InstantiateToParent(moduleObjectPrefab, visualRoot);
		}
	}
	
	public override void Update()
	{
		base.Update();
		
		if (moduleObject == null)
			return;
		
		// Module is centered in block
		Vector3 modulePos = Vector3.zero;
		if (moduleObject.transform.localPosition != modulePos)
		{
			moduleObject.transform.localPosition = modulePos;
		}
		
		// Set something to the size of the area (blocked edges included).
		Vector3 moduleScale = new Vector3(10 * gridSize.x, 2, 10 * gridSize.y);
		if (moduleObject.transform.localScale != moduleScale)
		{
			moduleObject.transform.localScale = moduleScale;
		}
	}
}
