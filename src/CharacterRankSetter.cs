/*
 * Holds inspector data for a character sprite: its rank index and a defeated flag.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CharacterRankSetter : MonoBehaviour
{
    [Header("Rank for character (0 = Regular, 4 = Legendary")]
    public int Rank;
    public bool DefeatedVersion;
}
