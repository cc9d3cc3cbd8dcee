/*
 * Pairs a deck name with the prefab Unity should use for it.
 */
using UnityEngine;

[System.Serializable]
public class DeckPrefab 
{
	public WestModel.DeckName DeckName;
	public GameObject Prefab;
}
