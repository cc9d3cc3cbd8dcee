/*
 * Asset pairing a prefab with localization text files and an atlas.
 */
using System.Collections.Generic;
using UnityEngine;

public class NewsPrefabResource : ScriptableObject
{
	public GameObject prefab;
	public List<TextAsset> Localizations;
	public UIAtlas Atlas;
}
