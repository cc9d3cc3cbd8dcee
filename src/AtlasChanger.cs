/*
 * Points a sprite at the first atlas named atlasName in AssetReplacementLoader's atlas list; if
 * none matches, it only logs a warning.
 */
using UnityEngine;

public class AtlasChanger : MonoBehaviour {

	public string atlasName;
	public UISprite sprite;

	public void Change() {
		for (int i = 0; i < AssetReplacementLoader.Instance.Atlases.Count; i++) {
			if (AssetReplacementLoader.Instance.Atlases[i].name == atlasName) {
				sprite.atlas = AssetReplacementLoader.Instance.Atlases[i];
				return;
			}
		}

		Debug.LogWarning("Atlas not found " + atlasName);

	}
}
