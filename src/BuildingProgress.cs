/*
 * Holds references to a progress display's counter, bar and description; it has no logic.
 */
using UnityEngine;

public class BuildingProgress : MonoBehaviour
{
    public UILabel amountCounter;

    public UISprite spriteBar;

    public UILabel description;
}
