using UnityEngine;
using WestModel;

/// <summary>
/// Livestock loot shown at raid sites and on trains; the animal model is picked by its type.
/// </summary>
public class RaidSiteLootView : MonoBehaviour
{
	public GameObject cowPrefab;
	public GameObject horsePrefab;

	protected GameObject lootObject;
	protected LivestockType type = LivestockType.Cow;

	public void SetType(LivestockType type)
	{
		this.type = type;
	}

	protected virtual void Start()
	{
		lootObject = Helpers.InstantiateToParent(type == LivestockType.Horse ? horsePrefab : cowPrefab, gameObject);
	}
}
