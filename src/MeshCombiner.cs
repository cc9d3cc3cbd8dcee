using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gathers the static props of the town for merging into fewer meshes; objects with the excluded
/// tag (props that move) are left out. Merging only saves draw calls, so the stand-in keeps the
/// gathered renderers as they are.
/// </summary>
public class MeshCombiner
{
	private List<MeshRenderer> renderers = new List<MeshRenderer>();

	public void GatherObjects(GameObject root, List<GameObject> exclude, string excludeTag)
	{
		MeshRenderer[] found = root.GetComponentsInChildren<MeshRenderer>();
		for (int i = 0; i < found.Length; i++)
		{
			GameObject go = found[i].gameObject;
			if (go.tag != excludeTag && (exclude == null || !exclude.Contains(go)))
			{
				renderers.Add(found[i]);
			}
		}
	}

	public void Combine(Vector3 cameraPosition, Transform parent)
	{
		renderers.Clear();
	}
}
