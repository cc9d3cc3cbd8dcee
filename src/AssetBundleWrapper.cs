using UnityEngine;

/// <summary>
/// One asset bundle, either built into the app's resources or downloaded from the CDN into the
/// bundle cache (BundleDownload), hash-checked (BundleCache) and loaded on demand.
/// </summary>
public class AssetBundleWrapper
{
	private string url;
	private string hash;
	private long uncompressedSize;
	private BundleDownload download;
	private bool downloaded;

	public AssetBundleContentType Type { get; private set; }
	public AssetBundle Bundle { get; private set; }
	public bool Mandatory { get; private set; }
	public string[] AssetNames { get; private set; }
	public bool Cached { get; private set; }
	public bool HashError { get; private set; }
	public string Error { get; private set; }
	public long CompressedSize { get; private set; }
	public string ResourcePrefix { get; private set; }

	/// <summary>
	/// A bundle from the app's resources, already loaded.
	/// </summary>
	public AssetBundleWrapper(AssetBundleContentType type, string resourcePath, AssetBundle bundle)
	{
		Type = type;
		ResourcePrefix = resourcePath;
		Bundle = bundle;
		AssetNames = bundle.GetAllAssetNames();
		Mandatory = true;
		Cached = true;
		downloaded = true;
	}

	/// <summary>
	/// A bundle on the CDN, described by its manifest entry.
	/// </summary>
	public AssetBundleWrapper(string url, AssetBundleManifestEntry entry)
	{
		this.url = url;
		hash = entry.Hash;
		uncompressedSize = entry.UncompressedSizeInBytes;
		Type = entry.Type;
		Mandatory = entry.Mandatory;
		ResourcePrefix = entry.ResourcePrefix;
		CompressedSize = entry.CompressedSizeInBytes;
		Cached = BundleCache.IsCached(url, uncompressedSize, hash);
	}

	/// <summary>
	/// Polls the download; once it is done the result is kept and the download released.
	/// </summary>
	public bool Downloaded
	{
		get
		{
			if (download != null && download.isDone)
			{
				Error = download.error;
				Cached = Error == null;
				downloaded = true;
				download.Dispose();
				download = null;
			}
			return downloaded;
		}
	}

	public long BytesDownloaded
	{
		get { return Cached ? CompressedSize : (download != null ? download.bytesDownloaded : 0); }
	}

	/// <summary>
	/// A bundle already in the cache counts as downloaded at once.
	/// </summary>
	public void StartDownload()
	{
		Error = null;
		HashError = false;
		if (Cached)
		{
			downloaded = true;
			return;
		}
		downloaded = false;
		download = new BundleDownload(url, CompressedSize);
	}

	public void StartValidate()
	{
		if (!BundleCache.StartValidate(url, uncompressedSize, hash))
		{
			SetHashError();
		}
	}

	public bool CheckValidationReady()
	{
		bool valid;
		bool ready = BundleCache.CheckValidationReady(hash, out valid);
		if (ready && !valid)
		{
			SetHashError();
		}
		return ready;
	}

	private void SetHashError()
	{
		HashError = true;
		Error = "Asset bundle " + url + " failed validation";
	}

	public void Load()
	{
		if (Bundle == null && Cached)
		{
			Bundle = BundleCache.Load(url);
			if (Bundle != null)
			{
				AssetNames = Bundle.GetAllAssetNames();
			}
		}
	}

	public void Unload(bool unloadAllLoadedObjects)
	{
		if (Bundle != null)
		{
			Bundle.Unload(unloadAllLoadedObjects);
			Bundle = null;
		}
	}

	/// <summary>
	/// Removes the cached file, so the next StartDownload fetches it again.
	/// </summary>
	public void DeleteFromCache()
	{
		Unload(true);
		BundleCache.Delete(url, hash);
		Cached = false;
		downloaded = false;
	}
}
