/*
 * Keeps the program's downloadable asset bundles in one persistent singleton. It fetches a JSON
 * manifest from the CDN, downloads and validates the listed files through wrapper objects, loads
 * them, and serves resource lookups that try Resources first and then the loaded bundles. The
 * expected order is LoadManifest, then DownloadBundles for the mandatory and then the optional
 * bundles, then LoadBundles; the progress and completion queries can be polled while downloads
 * run. When the build does not use bundles, Start instead loads bundles embedded as TextAssets in
 * Resources. The manifest, the bundles list and resourceAssetBundles are shared by all of these
 * methods, and DisposeBundles resets them when a new manifest version is needed.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Ionic.Zlib;

/// <summary>
/// One bundle as listed in the manifest JSON read by Newtonsoft.Json; Filename is appended to the
/// CDN base plus "/assets/" to form the download URL, and the cache matches it case-insensitively
/// when evicting files.
/// </summary>
[Serializable]
public class AssetBundleManifestEntry
{
	public AssetBundleContentType Type;
	public long CompressedSizeInBytes;
	public long UncompressedSizeInBytes;
	public string Filename;
	public string Hash;
	/// <summary>
	/// Bundles without this flag are fetched by the optional pass of DownloadBundles, and a
	/// non-mandatory HiresResources bundle is skipped entirely on devices that are not high end.
	/// </summary>
	public bool Mandatory = false;
	public string ResourcePrefix;
}

[Serializable]
public class AssetBundleManifest
{
	public string Version;
	public List<AssetBundleManifestEntry> Bundles = new List<AssetBundleManifestEntry>();
}

public class AssetBundleLoader : MonoBehaviour {

	/// <summary>
	/// Set by the first loader to run Start; the static LoadResource and GetAssetNames calls all
	/// read their bundles through it.
	/// </summary>
	public static AssetBundleLoader Instance { get; private set; }
	public bool BundlesLoaded { get; private set; }
	
	private const string ASSET_BUNDLE_MANIFEST_KEY = "LatestAssetBundleManifest";
	private AssetBundle hdAssetBundle = null;
    private AssetBundle newsAssetBundle = null;
    private AssetBundle newsHDAssetBundle = null;

    /// <summary>
    /// Found lazily among the downloaded wrappers; the loop has no break, so with several HDAsset
    /// entries the last one is kept, and a bundle already set by LoadBundlesFromResources is
    /// returned as is.
    /// </summary>
    public AssetBundle HDAssetBundle
    {
        get
        {
            if (hdAssetBundle == null && bundles != null)
            {
                for (int i = 0; i < bundles.Count; i++)
                {
                    if (bundles[i].Type == AssetBundleContentType.HDAsset)
                    {
                        hdAssetBundle = bundles[i].Bundle;
                    }
                }
            }

            return hdAssetBundle;
        }
    }

    public AssetBundle NewsAssetBundle
    {
        get
        {
            if (newsAssetBundle == null && bundles != null)
            {
                for (int i = 0; i < bundles.Count; i++)
                {
                    if (bundles[i].Type == AssetBundleContentType.News)
                    {
                        newsAssetBundle = bundles[i].Bundle;
                        break;
                    }
                }
            }
            else if (newsAssetBundle == null && !GameManager.instance.ActiveBuildConfiguration.UseBundles)
            {
                var newsResourceBundle = Resources.Load("News") as TextAsset;
                if (newsResourceBundle != null)
                {
                    DrillLog.Log("Loading news from Resources/News");

                    // A null result means the bytes did not form a bundle; the field stays null,
                    // so the next access tries again.
                    newsAssetBundle = AssetBundle.CreateFromMemoryImmediate(newsResourceBundle.bytes);

                    if (newsAssetBundle == null)
                    {
                        Debug.LogError("Invalid bundle data for news");
                    }
                }
            }

            return newsAssetBundle;
        }
    }

    public AssetBundle NewsHDAssetBundle
    {
        get
        {
            if (newsHDAssetBundle == null && bundles != null)
            {
                for (int i = 0; i < bundles.Count; i++)
                {
                    if (bundles[i].Type == AssetBundleContentType.NewsHD)
                    {
                        newsHDAssetBundle = bundles[i].Bundle;
                        break;
                    }
                }
            }
            else if (newsHDAssetBundle == null && !GameManager.instance.ActiveBuildConfiguration.UseBundles)
            {
                var newsResourceBundle = Resources.Load("NewsHD") as TextAsset;
                if (newsResourceBundle != null)
                {
                    DrillLog.Log("Loading HD news from Resources/NewsHD");

                    newsHDAssetBundle = AssetBundle.CreateFromMemoryImmediate(newsResourceBundle.bytes);

                    if (newsHDAssetBundle == null)
                    {
                        Debug.LogError("Invalid bundle data for HD news");
                    }
                }
            }

            return newsHDAssetBundle;
        }
    }

	private AssetBundleManifest manifest = null;
	
	/// <summary>
	/// Wrappers built from the manifest by DownloadBundles, mandatory ones first; null until then
	/// and again after DisposeBundles(true).
	/// </summary>
	private List<AssetBundleWrapper> bundles = null;
	/// <summary>
	/// Reported first by GetError; set by LoadManifest on a download or parse failure.
	/// </summary>
	private string manifestError = null;
	
	/// <summary>
	/// The bundles searched by LoadResource and GetAssetNames; null until LoadBundles or
	/// LoadBundlesFromResources creates it, and again after DisposeBundles.
	/// </summary>
	private List<AssetBundleWrapper> resourceAssetBundles { get; set; }
	
	private string[] resourceBundlePrefixes;
	
	public static bool IsResourceBundleType(AssetBundleContentType type)
	{
		return type == AssetBundleContentType.HiresResources || type == AssetBundleContentType.GoldRushResources;
	}
	
	void Start () 
	{
		// A second loader clears the manifest error on the existing one and destroys its own
		// GameObject, so only one loader survives scene loads.
		if (Instance != null)
		{
			Instance.manifestError = null;
			Destroy (gameObject);
			return;
		}
		
		DontDestroyOnLoad(gameObject);
		
		Instance = this;

		// Load bundles from resources. Note that these bundles are not loaded in editor,
		// even when they are defined
		if (!Application.isEditor && !GameManager.instance.ActiveBuildConfiguration.UseBundles)
		{
			LoadBundlesFromResources();
		}
	}
	
	/// <summary>
	/// Fills resourceAssetBundles from bundles stored as TextAssets in Resources, following the
	/// AssetBundleConfigurationData asset; a missing TextAsset only logs a warning.
	/// </summary>
	public void LoadBundlesFromResources()
	{
		resourceAssetBundles = new List<AssetBundleWrapper>();
		AssetBundleConfigurationData assetBundleConfig = Resources.Load<AssetBundleConfigurationData>("AssetBundleConfigurationData");
		
		for (int i = 0; i < assetBundleConfig.AssetBundles.Count; i++)
		{
			if(assetBundleConfig.AssetBundles[i].Type == AssetBundleContentType.HDAsset)
			{
				if (Helpers.IsHDAssetsRequired() || GameManager.instance.ForceHD)
				{
					var hdResourceBundle = Resources.Load("HDAssets") as TextAsset;
					if (hdResourceBundle != null)
					{
						hdAssetBundle = AssetBundle.CreateFromMemoryImmediate (hdResourceBundle.bytes);

						if (hdAssetBundle == null)
						{
							Debug.LogError ("Invalid bundle data for HDAssets");
						}
					}
					else
					{
						Debug.LogWarning("HD asset resource bundle data not found");
					}
				}
			}
			else if (IsResourceBundleType(assetBundleConfig.AssetBundles[i].Type))
			{
				// The TextAsset name is the enum name, so the GoldRushResources type loads the
				// GoldRushResources asset.
				string name = assetBundleConfig.AssetBundles[i].Type.ToString();

				var resourceBundle = Resources.Load(name) as TextAsset;
				if(resourceBundle != null)
				{
					AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate(resourceBundle.bytes);

					if (bundle == null)
					{
						Debug.LogError("Invalid bundle data for " + name);
					}
					else
					{
						// The trailing slash makes ResourcePath a folder prefix, so a ResourcePath
						// of "hires" turns a request for "ui/icon" into "hires/ui/icon" in
						// ResolveAssetFullName.
						AssetBundleWrapper resourceBundleWrapper = new AssetBundleWrapper (assetBundleConfig.AssetBundles[i].Type, assetBundleConfig.AssetBundles[i].ResourcePath+"/", bundle);
						resourceAssetBundles.Add(resourceBundleWrapper);
					}
				}
				else
				{
					Debug.LogWarning ("Resource bundle data " + name + "not found");
				}
			}
		}
	}

	/// <summary>
	/// Coroutine that brings manifest in line with the asset version in the economy data, reusing
	/// the copy stored in DrillPlayerPrefs when its Version already matches and downloading
	/// otherwise; failures only set manifestError, so callers check GetError afterwards.
	/// </summary>
	public IEnumerator LoadManifest()
	{
		manifestError = null;
		
		try
		{
			manifest = Newtonsoft.Json.JsonConvert.DeserializeObject<AssetBundleManifest>(DrillPlayerPrefs.GetString(ASSET_BUNDLE_MANIFEST_KEY, string.Empty));
		}
		catch(Exception)
		{
			Debug.LogError("Unable to deserialize manifest");
		}
		
		// Wait for the game manager to be ready loading data
		while (GameManager.instance == null || GameManager.instance.gameEconomyData == null)
		{
			yield return 0;
		}
		
		string requiredVersion = GameManager.instance.gameEconomyData.AssetVersion;
		// The stored manifest counts as current only if its Version holds this converted filename,
		// not the raw version.
		requiredVersion = GetManifestFilename(requiredVersion);
		
		if (manifest != null && manifest.Version == requiredVersion)
			Debug.Log("Latest manifest already downloaded");
		else
		{
			// Outdated bundles are unloaded and the list dropped, so DownloadBundles rebuilds it
			// from the new manifest.
			DisposeBundles (true);
			
			if (manifest != null)
			{
				Debug.Log("Updating manifest from " + manifest.Version + " to " + requiredVersion);
				manifest = null;
			}
			
			string url = GameManager.instance.gameEconomyData.CDNBaseUrl + "/assets/" + requiredVersion;
			Debug.Log("Downloading manifest from " + url);
			BestWWW manifestWWW = new BestWWW(url);
			while (!manifestWWW.isDone)
				yield return 0;

			if(string.IsNullOrEmpty(manifestWWW.error))
			{
				// The raw text is stored before parsing; a parse failure deletes the key again so
				// a corrupt manifest is not reused on the next run.
				DrillPlayerPrefs.SetString(ASSET_BUNDLE_MANIFEST_KEY, manifestWWW.text);
				DrillPlayerPrefs.Save();
				
				try
				{
					manifest = Newtonsoft.Json.JsonConvert.DeserializeObject<AssetBundleManifest>(manifestWWW.text);
				}
				catch(Exception)
				{
					manifestError = "Asset bundle manifest is corrupted.";
					DrillPlayerPrefs.DeleteKey(ASSET_BUNDLE_MANIFEST_KEY);
				}

				if (manifest != null)
				{
					Debug.Log ("Manifest downloaded");
					// Cache files the new manifest does not name are deleted, and the
					// news-localizations flag is reset to false.
					BundleCache.Evict (manifest);
                    GameManager.instance.SetNewsLocalizationsAdded(false);
					yield break;
				}
			}
			
			// A parse error keeps its own message; otherwise the request's error text is reported.
			if (manifestError == null)
				manifestError = manifestWWW.error;
			
			Debug.LogError (string.Format ("Failed to download manifest: {0}", manifestError));
		}
	}
	
	/// <summary>
	/// For version "1.2-3", Android gives "westandroid123", iOS "westios123" and any other platform
	/// "west123", since dashes and dots are removed.
	/// </summary>
	string GetManifestFilename(string version)
	{
		string platform = "west-";
		
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			platform += "ios-";
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			platform += "android-";
		}
		
		string manifestFilename = (platform.Replace("-", string.Empty) + version.Replace("-", string.Empty).Replace(".",string.Empty));
		
		return manifestFilename;
	}
	
	/// <summary>
	/// Loads every wrapper except raid-site types, which LoadBundles(type) can load on demand, and
	/// rebuilds resourceAssetBundles from resource-type wrappers whose Bundle is set.
	/// </summary>
	public void LoadBundles()
	{
		if (bundles != null)
		{
			resourceAssetBundles = new List<AssetBundleWrapper>();
			for (int i = 0; i < bundles.Count; i++)
			{
				if (!RaidSiteAssetController.IsRaidSiteBundleType(bundles[i].Type))
				{
					bundles[i].Load();
				}
				
				if (IsResourceBundleType (bundles[i].Type) && bundles [i].Bundle != null)
				{
					resourceAssetBundles.Add (bundles [i]);	
				}
			}
		}

		BundlesLoaded = true;
	}

	/// <summary>
	/// Loads only the wrappers of one type; a resource type is added to resourceAssetBundles once,
	/// so that list must already exist, as it does after LoadBundles().
	/// </summary>
	public void LoadBundles(AssetBundleContentType type)
	{
		if (type == AssetBundleContentType.HiresResources)
		{
			Debug.LogError("Loading hires resource bundle is not supported with this overload.");
			return;
		}

		if (bundles != null)
		{
			for (int i = 0; i < bundles.Count; i++)
			{
				if (bundles[i].Type == type)
				{
					bundles[i].Load();
					if (IsResourceBundleType(type) && !resourceAssetBundles.Contains(bundles[i]))
					{
						resourceAssetBundles.Add(bundles[i]);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Unloads every wrapper and empties the resource list; with resetBundles the wrapper list is
	/// dropped too, so the next DownloadBundles builds a new one from the current manifest.
	/// </summary>
	public void DisposeBundles(bool resetBundles)
	{
		BundlesLoaded = false;
		
		if (resourceAssetBundles != null)
		{
			resourceAssetBundles.Clear();
			resourceAssetBundles = null;
		}
		
		if (bundles != null)
		{
			for (int i = 0; i < bundles.Count; i++)
			{
				bundles[i].Unload(true);
			}
		}
			
		if (resetBundles)
			bundles = null;
	}
	
	/// <summary>
	/// Downloads and validates the mandatory bundles, or the optional ones.
	/// </summary>
	public IEnumerator DownloadBundles(bool mandatory)
	{
		if (bundles == null)
		{
			bundles = new List<AssetBundleWrapper>();
	
			if (manifest != null)
			{
				for (int i = 0; i < manifest.Bundles.Count; i++)
				{
					// Dont download the hires bundle until we're sure that the hardware can do it
					if (!manifest.Bundles[i].Mandatory && 
					    !GameManager.IsHighEndDevice() && 
					    manifest.Bundles[i].Type == AssetBundleContentType.HiresResources)
						continue;

                    // With HD required or forced, the plain News bundle is skipped; without HD,
                    // HDAsset and NewsHD are skipped, so only one news variant is fetched.
                    if (manifest.Bundles[i].Type == AssetBundleContentType.News && 
                        (Helpers.IsHDAssetsRequired() ||
                        GameManager.instance.ForceHD))
                    {
                        continue;
                    }

					if ((manifest.Bundles[i].Type == AssetBundleContentType.HDAsset ||
					    manifest.Bundles[i].Type == AssetBundleContentType.NewsHD) &&
					    (!Helpers.IsHDAssetsRequired() && !GameManager.instance.ForceHD))
						continue;
						
					AssetBundleWrapper wrapper = new AssetBundleWrapper(GameManager.instance.gameEconomyData.CDNBaseUrl + "/assets/" + manifest.Bundles[i].Filename, manifest.Bundles[i]);
					
					// Prioritise mandator bundles so that the game can start earlier
					if (wrapper.Mandatory)
						bundles.Insert(0, wrapper);
					else
						bundles.Add(wrapper);
				}
			}
		}
		
		for (int i = 0; i < bundles.Count; i++)
		{
			if (bundles[i].Mandatory != mandatory)
				continue;
			AnalyticsManager.instance.CreateEvent("Level:DownloadingBundle");

			bundles [i].StartDownload ();
			while (!bundles [i].Downloaded)
				yield return null;
			
			// Validation starts only after a clean download; the HashError check before the wait
			// catches a validation that fails at once, and polling stops as soon as an error
			// appears.
			bool hasError = bundles[i].Error != null;
			if (!hasError)
			{
				bundles[i].StartValidate ();
				if(bundles[i].HashError)
					hasError = true;
 				while (!hasError && !bundles[i].CheckValidationReady())
					yield return 0;
				if(bundles[i].HashError)
					hasError = true;
			}

			if (hasError)
			{
				AnalyticsManager.instance.CreateEvent("Level:BundleDownloadFailed");

				// A mandatory failure ends the coroutine without trying later bundles; the cause
				// is then read through GetError.
				if (bundles[i].Mandatory)
				{
					yield break;
				}
				else
				{
					// let fetching the optional bundles in the background not slow the app too much
					yield return new WaitForSeconds(60);

					bundles[i].DeleteFromCache();
					// Start the same element over, new iteration will redownload this, hash recheck will happen in the started coroutine
					i--;
				}
			}
			else
			{
				AnalyticsManager.instance.CreateEvent("Level:BundleDownloadSucceeded");
			}
		}
	}
	
	/// <summary>
	/// Also true when no list exists yet; with onlyMandatory set, an optional bundle that is still
	/// downloading does not count.
	/// </summary>
	public bool IsDownloadComplete(bool onlyMandatory)
	{
		bool result = true;
		
		if (bundles != null)
		{
			for (int i = 0; i < bundles.Count; i++)
			{
				if (!bundles[i].Downloaded)
				{
					if (bundles[i].Mandatory || !onlyMandatory)
						result = false;
				}
			}
		}
		return result;
	}
	
	public bool IsDownloadComplete(AssetBundleContentType type)
	{
		bool result = true;
		
		if (bundles != null)
		{
			for (int i = 0; i < bundles.Count; i++)
			{
				if (bundles[i].Type == type && !bundles[i].Downloaded)
				{
					result = false;
				}
			}
		}
		return result;
	}
	
	public bool IsAllCached(bool onlyMandatory)
	{
		if (bundles != null)
		{
			for (int i = 0; i < bundles.Count; i++)
			{
				if (!bundles[i].Cached)
				{
					if (bundles[i].Mandatory || !onlyMandatory)
						return false;
				}
			}
		}
		
		return true;
	}
	
	public bool IsAllCached(AssetBundleContentType type)
	{
		if (bundles != null)
		{
			for (int i = 0; i < bundles.Count; i++)
			{
				if (!bundles[i].Cached)
				{
					if (bundles[i].Type == type)
						return false;
				}
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Fraction of compressed bytes received; 3 MB of a 12 MB total gives 0.25, with both sums
	/// using the same filter.
	/// </summary>
	public float GetProgress(bool onlyMandatory)
	{
		return GetBytesDownloaded(onlyMandatory)/(float)GetTotalDownloadSize(onlyMandatory);
	}
	
	public long GetTotalDownloadSize(bool onlyMandatory)
	{
		if (bundles != null)
		{
			long total = 0;
			for (int i = 0; i < bundles.Count; i++)
			{
				if (bundles[i].Mandatory || !onlyMandatory)
					total += bundles[i].CompressedSize;
			}
			return total;
		}
		return 0;
	}
	
	public long GetBytesDownloaded(bool onlyMandatory)
	{
		if (bundles != null)
		{
			long total = 0;
			for (int i = 0; i < bundles.Count; i++)
			{
				if (bundles[i].Mandatory || !onlyMandatory)
					total += bundles[i].BytesDownloaded;
			}
			return total;
		}
		return 0;
	}
	
	public void ClearManifestError()
	{
		manifestError = null;
	}
	
	/// <summary>
	/// Returns the manifest error first, then the first wrapper error in list order; a wrapper that
	/// failed its hash check is also deleted from the cache, so a retry downloads it fresh.
	/// </summary>
	public string GetError()
	{
		if (manifestError != null)
			return manifestError;
		
		if (bundles != null)
		{
			for (int i = 0; i < bundles.Count; i++)
			{
				string error = bundles[i].Error;
				if (error != null)
				{
					Debug.LogError("Error downloading Asset Bundle: " + error);
					if (bundles[i].HashError)
						bundles[i].DeleteFromCache();
					return error;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Prefixes ResourcePrefix, lowercases, and compares with each asset name stripped of its
	/// extension; with prefix "hires/", a request for "UI/Icon" matches "hires/ui/icon.png" and
	/// returns that full name, or null when nothing matches.
	/// </summary>
	static string ResolveAssetFullName(AssetBundleWrapper wrapper, string name)
	{
		name = wrapper.ResourcePrefix+name;
		name = name.ToLower ();

		for (int i = 0; i < wrapper.AssetNames.Length; i++)
		{
			if(Path.ChangeExtension (wrapper.AssetNames [i], null) == name)
				return wrapper.AssetNames [i];
		}
		return null;
	}

	/// <summary>
	/// Returns an empty list when resourceAssetBundles is null.
	/// </summary>
	public static List<string> GetAssetNames(AssetBundleContentType bundleType)
	{
		List<string> assetnames = new List<string> ();
		
		if (Instance.resourceAssetBundles != null)
		{
			for (int i = 0; i < Instance.resourceAssetBundles.Count; i++)
			{
				if(Instance.resourceAssetBundles[i].Type == bundleType )
				{
					assetnames.AddRange(Instance.resourceAssetBundles[i].Bundle.GetAllAssetNames());
					
				}
			}
		}
		
		return assetnames;
	}
	
	/// <summary>
	/// The loop does not stop at a match, so the last bundle of that type containing the name
	/// decides the result.
	/// </summary>
	public static UnityEngine.Object LoadResource(AssetBundleContentType bundleType, string name, Type type)
	{
		UnityEngine.Object resource = null;

		if (Instance.resourceAssetBundles != null)
		{
			for (int i = 0; i < Instance.resourceAssetBundles.Count; i++)
			{
				if(Instance.resourceAssetBundles[i].Type == bundleType )
				{
					string fullName = ResolveAssetFullName(Instance.resourceAssetBundles[i], name);
					if(fullName != null)
						resource = Instance.resourceAssetBundles[i].Bundle.LoadAsset(fullName, type);
				}
			}
		}

		return resource;
	}

	public static UnityEngine.Object LoadResource(string name)
	{
		return LoadResource(name, typeof(UnityEngine.Object));
	}

	/// <summary>
	/// Tries Resources first, then resourceAssetBundles in order, stopping at the first bundle that
	/// yields an object; an empty name is logged but the lookup still runs, and a miss everywhere
	/// is logged and returns null.
	/// </summary>
	public static UnityEngine.Object LoadResource(string name, Type type)
	{
		if (string.IsNullOrEmpty(name))
		{
			Debug.LogError("Trying to load resource with empty/null name");
		}

		// Try loading from resources first
		UnityEngine.Object resource = Resources.Load(name, type);

		// Check all the asset bundles and see if resources are included there
		if (Instance.resourceAssetBundles != null)
		{
			for (int i = 0; i < Instance.resourceAssetBundles.Count && resource == null; i++)
			{
				string fullName = ResolveAssetFullName(Instance.resourceAssetBundles[i], name);
				if(fullName != null)
					resource = Instance.resourceAssetBundles[i].Bundle.LoadAsset(fullName, type);
			}
		}

		if (resource == null)
		{
			Debug.LogError("Resource " + name + " not found in any of the " + (Instance.resourceAssetBundles == null ? "null" : Instance.resourceAssetBundles.Count.ToString()) + " bundles");
		}

		return resource;
	}

	/// <summary>
	/// Reads the first line of the AssetVersion file, using a path relative to the process working
	/// directory.
	/// </summary>
	private string ReadAssetVersionFile()
	{
		string line = string.Empty;
		
		using (StreamReader assetsReader = new StreamReader("Assets/GameData/assets/AssetVersion"))
		{
			line = assetsReader.ReadLine();
		}
		return line;
	}
}
