using UnityEngine;

/// <summary>
/// Creates its prefab each time it is switched on.
/// </summary>
public class InstantiateOnEnable : MonoBehaviour
{
	public GameObject prefab;

	private void OnEnable()
	{
		if (prefab != null)
		{
			Helpers.InstantiateToParent(prefab, gameObject);
		}
	}
}
