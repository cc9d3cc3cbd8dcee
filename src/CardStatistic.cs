using UnityEngine;

/// <summary>
/// A statistics row in the card info popup.
/// </summary>
public class CardStatistic : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel valueLabel;
	public UIWidget Divider;

	public void SetStatistics(string title, string value)
	{
		titleLabel.text = title;
		valueLabel.text = value;
	}
}
