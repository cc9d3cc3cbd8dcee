using UnityEngine;
using WestModel;

public class MissionDeploymentArea : MissionObject 
{
	/** Prefab for instantiation of base. */
	public GameObject deploymentAreaPrefab;

	/** The blocked area of the deployment zone in pixels. It should be half the width. */
	public float borderWidth;

	/** The blocked area of the deployment zone in pixels. It should be smaller then the border width. */
	public float borderHeight;

	/** The first deployment area is the only one that will be shown. */
	public bool firstDeploymentArea;

	/**
	 * The instantiated visualization. This field is hidden by HideInInspector.
	 * If the visualization isn't ready from the get-go don't panic, the update
	 * method will take care of it when it's loaded and ready, it just takes a
	 * while.
	 */
	[HideInInspector]
	public GameObject deploymentArea;

	private DeploymentAreaMesh deployMesh;

	public override void Start()
	{
		base.Start();

		// Check if we already have generated the stuff
		foreach (Transform child in visualRoot.transform)
		{
			deploymentArea = child.gameObject;
			deployMesh = deploymentArea.GetComponent<DeploymentAreaMesh>();
			break;
		}
		
		// Instantiate a base if we don't already have one
		if (deploymentArea == null && deploymentAreaPrefab != null)
		{
			deploymentArea = Helpers.InstantiateToParent(deploymentAreaPrefab, visualRoot);
			deployMesh = deploymentArea.GetComponent<DeploymentAreaMesh>();
		}

		// The mesh size is the grid size times 10 local units; it is built once here so it exists
		// before the first Update.
		deployMesh.GenerateDeploymentArea (gridSize.x * 10, gridSize.y * 10, borderHeight, borderWidth); 
	}

	public override void Update()
	{
		base.Update();

		if (deploymentArea == null)
			return;
		
		Vector3 deployAreaPos = Vector3.zero;
		if (deploymentArea.transform.localPosition != deployAreaPos)
		{
			deploymentArea.transform.localPosition = deployAreaPos;
		}

		// Set deployment area size based on inspector
		deployMesh.GenerateDeploymentArea (gridSize.x * 10, gridSize.y * 10, borderHeight, borderWidth);
		// The position was reset to zero just above, so this shift never accumulates: a 4 by 2
		// grid always gives (-20, 0.1, -10).
		Vector3 currentPos = deploymentArea.transform.localPosition;
		currentPos.z -= (10 * gridSize.y / 2);
		currentPos.x -= (10 * gridSize.x / 2);
		currentPos.y += 0.1f;
		deploymentArea.transform.localPosition = currentPos;
	}
}
