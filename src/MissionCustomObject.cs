using UnityEngine;

/// <summary>
/// Simply instantaite any prefab as a child of the mission creator. This will
/// generate all artwork you want appending upon the mission scene.
/// </summary>
public class MissionCustomObject : MonoBehaviour 
{
	/**
	 * Prefab for instantiation of custom visualization..
	 */
	public MissionPrefabResource customObjectPrefab;

	/**
	 * The instantiated visualization. This field is hidden by HideInInspector.
	 * If the visualization isn't ready from the get-go don't panic, the update
	 * method will take care of it when it's loaded and ready, it just takes a
	 * while.
	 */
	[HideInInspector]
	public GameObject customObject;

	/// <summary>
	/// This field is serialized though hidden, so a saved root is reused by Awake rather than a
	/// second one being created.
	/// </summary>
	[HideInInspector]
	public GameObject visualRoot;

	protected TownView townView;

	public void Awake()
	{
		var townObject = GameObject.Find("Town");
		if (townObject == null)
		{
			Debug.LogError("Town object not found!");
			return;
		}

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

	public void Start()
	{
		// Returning here also skips the child scan, which needs the visualRoot that Awake creates
		// only when Town exists.
		var townObject = GameObject.Find("Town");
		if (townObject == null)
		{
			Debug.LogError("Town object not found!");
			return;
		}
		
		townView = townObject.GetComponent<TownView>();

		// Check if we already have generated the stuff
		foreach (Transform child in visualRoot.transform)
		{
			customObject = child.gameObject;
			break;
		}
		
		// Instantiate a base if we don't already have one
		if (customObject == null && customObjectPrefab != null)
		{
			// The assigned asset supplies only its name; the prefab itself is loaded from
			// MissionDecoration in the asset bundle.
			MissionPrefabResource res = AssetBundleLoader.LoadResource("MissionDecoration/" + customObjectPrefab.name) as MissionPrefabResource;
			customObject = Helpers.InstantiateToParent(res.prefab, visualRoot);
		}
	}

	/// <summary>
	/// Refresh the custom object prefab visuals.
	/// </summary>
	public void Refresh()
	{
		if (visualRoot != null)
		{
			// Everything under the old root goes, not just the custom object, and a fresh root is
			// built.
			GameObject.DestroyImmediate(visualRoot);
		}

		// Initialize
		visualRoot = new GameObject("VisualRoot");
		visualRoot.transform.parent = this.transform;
		visualRoot.transform.localPosition = Vector3.zero;
		visualRoot.transform.localRotation = Quaternion.identity;
		visualRoot.transform.localScale = Vector3.one;

		// Re-generate
		if (customObjectPrefab != null)
		{
			MissionPrefabResource res = AssetBundleLoader.LoadResource("MissionDecoration/" + customObjectPrefab.name) as MissionPrefabResource;
			customObject = Helpers.InstantiateToParent(res.prefab, visualRoot);
		}
	}

	public void Update()
	{
		if (townView == null)
			return;

		if (customObject == null)
			return;

		// Unlike MissionObject, this only re-centres the visual; there is no grid snapping or
		// rotation.
		Vector3 objectPos = Vector3.zero;
		if (customObject.transform.localPosition != objectPos)
		{
			customObject.transform.localPosition = objectPos;
		}
	}
}
