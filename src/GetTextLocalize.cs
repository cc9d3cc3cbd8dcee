using UnityEngine;

/// <summary>
/// Fills the label it sits on with the localized text of its key, also when the key changes.
/// </summary>
public class GetTextLocalize : MonoBehaviour
{
	public string key;

	private UILabel label;
	private string shownKey;

	private void Start()
	{
		label = GetComponent<UILabel>();
	}

	private void Update()
	{
		if (label != null && key != shownKey)
		{
			shownKey = key;
			label.text = LocalizationManager.GetText(key);
		}
	}
}
