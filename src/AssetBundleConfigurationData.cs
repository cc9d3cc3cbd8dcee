using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bundles built into the app's resources, and the resource folder each one stands for.
/// </summary>
public class AssetBundleConfigurationData : ScriptableObject
{
	[Serializable]
	public class Entry
	{
		public AssetBundleContentType Type;
		public string ResourcePath;
	}

	public List<Entry> AssetBundles = new List<Entry>();
}
