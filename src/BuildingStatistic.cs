/*
 * Fills one statistic row with a title, an optional icon, a value and a gain value, hiding
 * whichever parts have empty input.
 */
using UnityEngine;

public class BuildingStatistic : MonoBehaviour
{
    public UILabel title;

    public UISprite icon;

    public UILabel value;

    public UILabel gainValue;

    public void SetStatistics(string title, string iconName, string value, string gainValue)
    {
        this.title.text = title;
        if (iconName != string.Empty)
        {
            icon.spriteName = iconName;
        }
        else
        {
            icon.enabled = false;
        }
        // With no value, the gain label moves into the value label's position so the row has no
        // gap.
        if (string.IsNullOrEmpty(value))
        {
            this.value.enabled = false;
            this.gainValue.transform.localPosition = this.value.transform.localPosition;
        }
        this.gainValue.text = gainValue;
        this.value.text = value;
    }
}
