using UnityEngine;
using WestModel;

/// <summary>
/// Basic mission object. Note that it will have visualRoot as a child that
/// contains any visualization of the object.
/// </summary>
[ExecuteInEditMode]
public class MissionObject : MonoBehaviour 
{
	/// <summary>
	/// MissionBuilding multiplies by this to turn the guard attack range into the indicator scale.
	/// </summary>
	public const float GuardRangeIndicatorRatio = 3.7f;

	/// <summary>
	/// The size of the map grid in blocks, defaults to one.
	/// </summary>
	public Vector2 gridSize = Vector2.one;

	/**
	 * The position on the grid map.
	 */
	public Vector2 gridPosition;

	/**
	 * The root that will contain all visualization instantiated. Hidden in
	 * inspector so you can't mess it up.
	 */
	[HideInInspector]
	public GameObject visualRoot;

	/** The settings object. Will access the global settings. */
    private GameEconomyData settings;

	/** Get from Mission. */
	public GameEconomyData Settings
	{
		get
		{
			if (settings == null)
			{
				// This result is cached once found; while no MissionSettings exists, every access
				// searches the scene again and returns null.
				MissionSettings missionSettings = FindObjectOfType<MissionSettings>();
				if (missionSettings != null)
				{
                    settings = GameManager.MessageSerializer.DeserializeObject<GameEconomyData>(missionSettings.gameEconomyData.text);
				}
			}

			return settings;
		}
	}

	protected TownView townView;

	public virtual void Awake()
	{
		var townObject = GameObject.Find("Town");
		if (townObject == null)
		{
			Debug.LogError("Town object not found!");
			return;
		}
		
		// Without a Town object the method returns first, so visualRoot is not created here
		// either.
		townView = townObject.GetComponent<TownView>();

		if (visualRoot == null)
		{
			visualRoot = new GameObject("VisualRoot");
			visualRoot.transform.parent = this.transform;
			visualRoot.transform.localPosition = Vector3.zero;
			visualRoot.transform.localRotation = Quaternion.identity;
			visualRoot.transform.localScale = Vector3.one;
		}
	}

	public virtual void Start()
	{
	}

    /** Check for changes in town. */
	public virtual void Update()
	{
		// Without a town, neither rotation nor grid position is tracked.
		if (townView == null)
			return;

		// Make sure we are in the same rotational space as the town
		if (transform.rotation != townView.transform.rotation)
		{
			transform.rotation = townView.transform.rotation;
		}

        // Below is to find the position on the grid. 
    
        // First transform our position from global coordinates to town coordinates
		Vector3 townPos = townView.transform.InverseTransformPoint(transform.position);

        // Find the position on the town grid, as a float.
        Vector2 gridPosFloat = new Vector2();
		townView.GetGridPosition(ref townPos, ref gridPosFloat);

        // Floor the grid position
        Vector2 newGridPosition = new Vector2(Mathf.Floor(gridPosFloat.x), Mathf.Floor(gridPosFloat.y));

        // Check if the grid position is mismacth and set the grid position if it is.
		if (gridPosition != newGridPosition)
		{
			gridPosition = newGridPosition;
		}

        // Calculate offset for visual view.
        Vector3 finalSubBlockOffset = new Vector3();
        // This centres the visual on the covered cells whatever fraction of a cell the object sits
        // in: at 3.4 with size 2 and scale 10, (3 - 3.4 + 1) * 10 = 6.
        finalSubBlockOffset.x = (gridPosition.x - gridPosFloat.x + gridSize.x * 0.5f) 
            * townView.gridScale;
        finalSubBlockOffset.z = (gridPosition.y - gridPosFloat.y + gridSize.y * 0.5f) 
            * townView.gridScale;
        if (visualRoot.transform.localPosition != finalSubBlockOffset)
        {
            visualRoot.transform.localPosition = finalSubBlockOffset;
        }
	}
}
