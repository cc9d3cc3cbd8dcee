/*
 * Edit-mode component holding a raid-site module's id, level, types and grid footprint, and
 * keeping a grid overlay matched to that footprint. Start takes the TownView from the scene object
 * named "Town", or logs an error and stops. It then adopts the first child tagged GridObject, or
 * instantiates gridPrefab. Update repeats the grid sizing, placement and visibility steps of the
 * mission settings component.
 */
using UnityEngine;
using WestModel;

[ExecuteInEditMode]
public class ModuleSettings : MonoBehaviour {
	
	public string moduleId;
	
	public int moduleLevel;
	
	public RaidSiteType raidSiteType;
	
	public RaidSiteModuleType moduleType;

	public Vector2 gridSize;
	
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
			// The casts truncate, so a gridSize of (3.7, 2) reaches the TownView as 3 by 2, while
			// the overlay scale below still uses 3.7.
			townView.SetEditorGridSize((int)gridSize.x, (int)gridSize.y);
		}
		
		if(gridObject == null)
		{
			return;
		}
		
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
