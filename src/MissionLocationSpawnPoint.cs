using UnityEngine;
using WestModel;

public class MissionLocationSpawnPoint : RailroadObject
{
	public GameObject VisualizationPrefab;

	/**
	 * The instantiated visualization. It is created from the prefab on start
	 * if the visual root does not already hold one.
	 */
	public GameObject spawnPoint;

	public override void Start()
	{
		base.Start();

		// Check if we already have generated the stuff
		foreach (Transform child in visualRoot.transform)
		{
			// The first child is taken as the spawn point whatever it is, so a saved visual is
			// reused.
			spawnPoint = child.gameObject;
			break;
		}

		// Instantiate a base if we don't already have one
		if (spawnPoint == null && VisualizationPrefab != null)
		{
			spawnPoint = Helpers.InstantiateToParent(VisualizationPrefab, visualRoot);
		}
	}

	public override void Update()
	{
		// Call the base update method
		base.Update();

		if (spawnPoint == null)
			return;

		// The spawn point is only re-centred; unlike blockers and modules it is not scaled to the
		// grid.
		Vector3 spawnPointPos = Vector3.zero;
		if (spawnPoint.transform.localPosition != spawnPointPos)
		{
			spawnPoint.transform.localPosition = spawnPointPos;
		}
	}
}
