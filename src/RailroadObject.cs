using UnityEngine;
using WestModel;

[ExecuteInEditMode]
public class RailroadObject : MonoBehaviour
{
	public const float GuardRangeIndicatorRatio = 3.7f;

	public Vector2 tilePosition;
	
	//x,y - Size in tiles
	public Vector2 gridSize = Vector2.one;

	//visualRoot is inserted between base object and the actual prefab, so prefab can be offset by effects without affecting base object
	[HideInInspector]
	public GameObject visualRoot;

	private GameEconomyData settings;

	/// <summary>
	/// Deserialized lazily from the first MissionSettings in the scene and then cached. It returns
	/// null, and is retried on the next access, while no MissionSettings exists.
	/// </summary>
	public GameEconomyData Settings
	{
		get{
			if(settings == null){
				
				MissionSettings targetMission = (MissionSettings) GameObject.FindObjectOfType(typeof(MissionSettings));
				if (targetMission != null)
				{
					settings = GameManager.MessageSerializer.DeserializeObject<GameEconomyData>(targetMission.gameEconomyData.text);
				}
			}
			return settings;
		}
	}
	
	protected MapView mapView;

	/// <summary>
	/// Awake rather than Start, so visualRoot exists before any subclass Start enumerates its
	/// children.
	/// </summary>
	public virtual void Awake ()
	{
		GameObject mapViewObject = GameObject.Find("MapView");
		if (mapViewObject == null) {
			Debug.LogError("Map object not found!");
			return;
		}
		
		mapView = mapViewObject.GetComponent<MapView>();

		// visualRoot is serialized, so an instance that already has one keeps it rather than
		// gaining another.
		if(visualRoot == null)
		{
			visualRoot = new GameObject("VisualRoot");
			visualRoot.transform.parent = this.transform;
			visualRoot.transform.localPosition = Vector3.zero;
			visualRoot.transform.localRotation = Quaternion.identity;
			visualRoot.transform.localScale = Vector3.one;
		}
	}

	public virtual void Start () 
	{
	}
	
	public virtual void Update () 
	{
		// If Awake found no MapView, it also skipped creating visualRoot, so nothing below may
		// run.
		if(mapView == null)
		{
			return;
		}

		var rotationDiff = (this.mapView.transform.rotation != this.transform.rotation);
		if(rotationDiff)
		{
			this.transform.rotation = this.mapView.transform.rotation;
		}

		// Measured in MapView's local space. Local X maps to tile columns and local Z to tile
		// rows.
		Vector3 localPos = this.mapView.transform.InverseTransformPoint(this.transform.position);

		var newX = (localPos.x + mapView.offSetX) / mapView.tileSpacing;
		var newY = (localPos.z + mapView.offSetY) / mapView.tileSpacing;
		// Floor gives the tile index. Negative values round down, so -0.2 becomes tile -1.
		var newPos = new Vector2(Mathf.Floor(newX), Mathf.Floor(newY));
				
		if(this.tilePosition != newPos)
		{
			this.tilePosition = newPos;
		}
		
		// The shift is (tile minus exact position plus half the footprint) times 10. For example,
		// newX 3.4 on tile 3 with gridSize.x 2 gives (3 - 3.4 + 1) * 10 = 6.
		var newVisualRootPos = new Vector3();
		
		float scaling = 10; //Hard coded scale to get a nice fit..
		 
		// Calculate how many points we need to shift the root to get it centered on the chosen grid area
		newVisualRootPos.x = (tilePosition.x - newX + (gridSize.x * 0.5f)) * scaling;
		newVisualRootPos.z = (tilePosition.y - newY + (gridSize.y * 0.5f)) * scaling;
		
		
		if(visualRoot.transform.localPosition != newVisualRootPos)
		{
			visualRoot.transform.localPosition = newVisualRootPos;
		}
	}
}
