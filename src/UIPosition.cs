using UnityEngine;

/// <summary>
/// Tutorial marker placed at a position on the HUD.
/// </summary>
public class UIPosition : MonoBehaviour
{
}
