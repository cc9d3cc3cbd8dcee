using UnityEngine;

/// <summary>
/// On a raid site with its own art bundle, swaps each renderer's texture for the bundle's texture of
/// the same name.
/// </summary>
public class RaidSiteTextureReplacement : MonoBehaviour
{
	public static void ExecuteAllReplacements()
	{
		RaidSiteTextureReplacement[] replacements = FindObjectsOfType<RaidSiteTextureReplacement>();
		for (int i = 0; i < replacements.Length; i++)
		{
			replacements[i].ExecuteReplacement();
		}
	}

	public void ExecuteReplacement()
	{
		AssetBundleContentType bundleType = RaidSiteAssetController.RaidSiteTypeToBundleType(TownManager.instance.townView.model.RaidSiteType);
		if (bundleType == AssetBundleContentType.NONE)
		{
			return;
		}
		Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
		for (int i = 0; i < renderers.Length; i++)
		{
			Material material = renderers[i].sharedMaterial;
			if (material == null || material.mainTexture == null)
			{
				continue;
			}
			Texture texture = AssetBundleLoader.LoadResource(bundleType, material.mainTexture.name, typeof(Texture)) as Texture;
			if (texture != null)
			{
				renderers[i].material.mainTexture = texture;
			}
		}
	}
}
