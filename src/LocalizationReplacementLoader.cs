/*
 * Applies replacement localization texts once per economy asset version. On Awake it compares the
 * bundled replacement files with the running LocalizationManager's files by name, queues each
 * differing text in the manager's ReplacementTexts at the matching index, and then calls
 * ReplaceSources so the manager reloads them.
 */
using UnityEngine;

public class LocalizationReplacementLoader : MonoBehaviour {
		
		public LocalizationManager Replacements;
		
		private void Awake () {
			if (Replacements == null) {
				Debug.LogError("LocalizationReplacementLoader: Replacements not set");
				return;
			}
			
			if (LocalizationManager.Instance == null) {
				Debug.LogError("Trying to replace localizations while LocalizationManager is null.");
				return;
			}
			
			// The version is stored before any early return below, so a null replacement list or
			// manager list still marks this version as handled.
			if (GameManager.instance.gameEconomyData.AssetVersion != LocalizationManager.Instance.ReplacedAssetVersion) {
				LocalizationManager.Instance.ReplacedAssetVersion = GameManager.instance.gameEconomyData.AssetVersion;

				if (Replacements.SourceFiles == null) {
					return;
				}
				
				bool replaced = false;
				for (int i = 0; i < Replacements.SourceFiles.Length; ++i) {
					if (Replacements.SourceFiles[i] == null) {
						continue;
					}
					

					if (LocalizationManager.Instance.SourceFiles == null) {
						return;
					}

					for (int j = 0; j < LocalizationManager.Instance.SourceFiles.Length; j++) {
						if (LocalizationManager.Instance.SourceFiles[j] == null) {
							continue;
						}
						
						// Equal strings always give equal hashes, so differing hashes mean the
						// texts differ; break stops at the first manager file with the same name.
						if (Replacements.SourceFiles[i].name == LocalizationManager.Instance.SourceFiles[j].name && Replacements.SourceFiles[i].text.GetHashCode() != LocalizationManager.Instance.SourceFiles[j].text.GetHashCode()) {
							LocalizationManager.Instance.ReplacementTexts[j] = Replacements.SourceFiles[i].text;
							replaced = true;
							break;
						}
					}
				}
				if (replaced) {
					LocalizationManager.Instance.ReplaceSources();
				}
			}
		}
}
