/*
 * Edit-mode scene component that stores a mission's identifying and economy settings and keeps a
 * grid overlay sized to its gridSize. Start gets the TownView from the scene object named "Town",
 * and stops with an error if that object is missing. It then reuses the first child tagged
 * GridObject, or instantiates gridPrefab under this object. Every Update pushes the grid size to
 * the TownView, then rescales, recentres and shows or hides the overlay.
 */
using UnityEngine;
using WestModel;

[ExecuteInEditMode]
public class MissionSettings : MonoBehaviour {

	public string missionId;

	public MapTileType missionType;

	public RaidSiteType raidSiteType;

	public int missionLevel;
	
	public string missionName;
	
	public string missionScene;
	
	public Vector2 gridSize;

	public int MissionTime;
	
	public TextAsset gameEconomyData;

	public GameObject gridPrefab;

	public bool showGrid;

	[HideInInspector]
	public GameObject gridObject;

	protected TownView townView;

	public void Start ()
	{
		GameObject mapObject = GameObject.Find("Town");
		if (mapObject == null) {
			Debug.LogError("Town object not found!");
			return;
		}
		
		townView = mapObject.GetComponent<TownView>();

		foreach(Transform child in this.gameObject.transform) 
		{
			if(child.gameObject.tag == "GridObject")
			{
				gridObject = child.gameObject;
				break;
			}
		}

		if(gridObject == null && gridPrefab != null)
		{
			gridObject = Helpers.InstantiateToParent(gridPrefab, this.gameObject);
		}
	}

	public void Update ()
	{
		if (townView != null)
		{
			townView.SetEditorGridSize((int)gridSize.x, (int)gridSize.y);
		}

		if(gridObject == null)
		{
			return;
		}

		// Only x and z follow gridSize and the height stays 2; for example, gridScale 10 with
		// gridSize (4, 3) gives an overlay scale of (40, 2, 30).
		var newScale = new Vector3(townView.gridScale * gridSize.x, 2, townView.gridScale * gridSize.y); 
		if(gridObject.transform.localScale != newScale)
		{
			gridObject.transform.localScale = newScale;
		}

		var newPosition = Vector3.zero;
		if(gridObject.transform.localPosition != newPosition)
		{
			gridObject.transform.localPosition = newPosition;
		}
		
		if(gridObject != null)
		{
			gridObject.SetActive(showGrid);
		}
	}
}
