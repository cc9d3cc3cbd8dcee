/*
 * Swaps a divider sprite between two configured sprite names, depending on whether its slot is
 * available.
 */
using UnityEngine;

public class DeployBarDivider : MonoBehaviour
{
	public UISprite Divider;
    public string AvailableName;
    public string UnavailableName;

    public void SetAvailable(bool enabled)
    {
        if (enabled) {
            Divider.spriteName = AvailableName;
        } else {
            Divider.spriteName = UnavailableName;
        }
    }
}
