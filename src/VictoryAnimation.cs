using UnityEngine;

/// <summary>
/// Victory or defeat animation on the raid result screen; it plays while its object is active.
/// </summary>
public class VictoryAnimation : MonoBehaviour
{
}
