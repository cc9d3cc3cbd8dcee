using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/* Loads and replaces high-resolution default UI assets.
 *
 * If Helpers.ShouldReplaceHDAssets() returns true, we will replace
 * the specified UI assets with higher resolution ones, by downloading
 * an AssetBundle from the server.
 *
 * If we are in the Editor without bundles, no assets are replaced.
 *
 * This will be attached and persisitent across levels. It includes a singleton
 * instance so subsequent loads will be ignored.
 */
public class AssetReplacementLoader : MonoBehaviour {

	// List of atlases to replace for HD assets.
	public List<UIAtlas> Atlases;

	// List of fonts to replace for HD assets.
	public List<UIFont> Fonts;

	// The singleton instance
	public static AssetReplacementLoader Instance;

	// The asset bundle we have loaded
	public static AssetBundle LoadedBundle { get; private set; }

	/// <summary>
	/// A later copy destroys itself but still asks the first instance to load, so each new scene
	/// can reapply HD assets.
	/// </summary>
	IEnumerator Start() {
		if (Instance != null) {
			Object.Destroy(this.gameObject);
			if (Helpers.IsHDAssetsRequired() || GameManager.instance.ForceHD) {
				Instance.StartLoadBundleCoroutine();
			}
			yield break;
		}

		DontDestroyOnLoad(this.gameObject);
		Instance = this;

		if (Helpers.IsHDAssetsRequired() || GameManager.instance.ForceHD) {
			// In the editor without bundles, or when offline is forced, the local path is taken.
			if (Application.isEditor && (GameManager.instance.ForceOffline || !GameManager.instance.ActiveBuildConfiguration.UseBundles)) {
				ReplaceHDAssetsLocally();
			} else {
				yield return StartCoroutine(LoadBundle());
			}
		}
	}

	void StartLoadBundleCoroutine() {
		StartCoroutine(LoadBundle());
	}

	IEnumerator LoadBundle() {
		if (!Application.isEditor && !GameManager.instance.ActiveBuildConfiguration.UseBundles) {
			ReplaceHDAssetsFromResources();
		} else {
			// Waits one frame at a time until the bundle loader exists and finishes loading.
			while (AssetBundleLoader.Instance == null || !AssetBundleLoader.Instance.BundlesLoaded) {
				yield return 0;
			}

			AssetBundle assetBundle = AssetBundleLoader.Instance.HDAssetBundle;
			if (assetBundle == null) {
				Debug.Log("HD Asset bundle not yet available.");
				yield break;
			}

			ReplaceHDAssetsFromAssetBundle(assetBundle);
		}
	}

	void ReplaceHDAssetsFromAssetBundle(AssetBundle assetBundle) {
		// The same bundle is never applied twice; a new bundle replaces the old one, which is then
		// unloaded with its loaded objects.
		if (LoadedBundle != assetBundle) {
			for (int i = 0; i < Atlases.Count; i++) {
				UIAtlas atlas = Atlases[i];

				// Bundle asset names are lowercase, so the built path is lowered, e.g. "Main"
				// becomes "assets/art/ui/textures/main hd.prefab".
				string atlasName = ("Assets/Art/UI/Textures/" + atlas.name + " HD.prefab").ToLower();
				Object obj = assetBundle.LoadAsset(atlasName);
				GameObject atlasObject = null;
				UIAtlas replacement = null;
				if (obj != null) {
					atlasObject = (GameObject)obj;
					if (atlasObject != null) {
						replacement = atlasObject.GetComponent<UIAtlas>();
					}
				}

				// A missing atlas is logged and skipped; the others are still replaced.
				if (replacement == null) {
					Debug.LogError("Atlas " + atlasName + " not found in HD Atlases.");
					continue;
				}

				// Half pixel size lets the double-resolution atlas keep the same on-screen size.
				replacement.pixelSize = 0.5f;
				atlas.replacement = replacement;
				DrillLog.Log("Replaced " + atlasName);
			}

			for (int i = 0; i < Fonts.Count; i++) {
				UIFont font = Fonts[i];

				string fontName = ("Assets/Art/UI/Fonts/" + font.name + " HD.prefab").ToLower();
				Object obj = assetBundle.LoadAsset(fontName);
				GameObject fontObject = null;
				UIFont replacement = null;
				if (obj != null) {
					fontObject = (GameObject)obj;
					if (fontObject != null) {
						replacement = fontObject.GetComponent<UIFont>();
					}
				}

				if (replacement == null) {
					Debug.LogError("Font " + fontName + " not found in HD Atlases.");
					continue;
				}

				// Fonts may draw from an atlas, which needs the same half pixel size.
				if (replacement.atlas != null) {
					replacement.atlas.pixelSize = 0.5f;
				}
				font.replacement = replacement;
				DrillLog.Log("Replaced " + fontName);
			}

			if (LoadedBundle != null) LoadedBundle.Unload(true);

			LoadedBundle = assetBundle;
		}
	}

	void ReplaceHDAssetsFromResources()
	{
		AssetBundle assetBundle = AssetBundleLoader.Instance.HDAssetBundle;
		if (assetBundle != null)
		{
			DrillLog.Log("Replacing HD assets from Resources/HDAssets");

			ReplaceHDAssetsFromAssetBundle(assetBundle);

			// Unloads only the bundle file; the replacement assets already loaded stay in use.
			assetBundle.Unload(false);
		}
	}

	// Resources/HDAssets is only used to build the asset bundle file
	void ReplaceHDAssetsLocally() {
	}
}
