/*
 * Manages the on-disk bundle cache in a bundlecache folder under the persistent data path. It maps
 * download URLs to local files, deletes files a new manifest no longer lists, and validates a
 * cached file by its size and by a SHA-1 hash computed on a background thread. A passing hash is
 * remembered as a DrillPlayerPrefs integer keyed by the hash, so later validations skip hashing.
 * Only one ComputeHashWorker is held at a time: StartValidate creates it, and
 * CheckValidationReady, polled until it returns true, reads the outcome and releases it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using UnityEngine;

public class BundleCache
{
    private static string _documentsPath = null;
    /// <summary>
    /// Created on first access, so every cache method can assume the folder exists.
    /// </summary>
    private static string documentsPath
    {
        get
        {
            if (_documentsPath == null)
            {
                _documentsPath = Application.persistentDataPath + "/" + "bundlecache";

                if (!Directory.Exists(_documentsPath))
                {
                    Directory.CreateDirectory(_documentsPath);
				}
            }

            return _documentsPath;
        }
    }

    /// <summary>
    /// Deletes the whole folder, tolerating its absence, and recreates it empty; the validated-hash
    /// flags in DrillPlayerPrefs are left untouched.
    /// </summary>
    public static void Clear()
    {
        DrillLog.Log("Deleting bundle cache");

        try
        {
            Directory.Delete(documentsPath, true);
        }
        catch (DirectoryNotFoundException)
        {
        }

        Directory.CreateDirectory(documentsPath);
    }

    /// <summary>
    /// Deletes every cached file whose name matches no manifest filename (compared
    /// case-insensitively), including leftover .gz downloads, whose extra extension never matches.
    /// </summary>
    public static void Evict(AssetBundleManifest manifest)
    {
        string[] files = Directory.GetFiles(documentsPath);
        for (int i = 0; i < files.Length; i++)
        {
            bool known = false;
            string hash = null;

            string filename = Path.GetFileName(files[i]);

            for (int j = 0; j < manifest.Bundles.Count; j++)
            {
                string bundleFilename = manifest.Bundles[j].Filename;

                if (String.Equals(bundleFilename, filename, StringComparison.OrdinalIgnoreCase))
                {
                    known = true;
                    hash = manifest.Bundles[j].Hash;
                    break;
                }
            }

            if (!known)
            {
                DrillLog.Log("Evicting " + filename);
                File.Delete(files[i]);
                if (!string.IsNullOrEmpty(hash))
                {
                    DrillPlayerPrefs.DeleteKey(hash);
                }
            }
        }
    }

    public static bool IsCached(string url, long size, string hash)
    {
        string filename = UrlToLocalFilename(url);

        if (File.Exists(filename))
            return true;
        else
            return false;
    }

    /// <summary>
    /// Returns false when the file length differs from the expected size or reading fails, and true
    /// once validation has begun; the outcome is then polled with CheckValidationReady.
    /// </summary>
    public static bool StartValidate(string url, long size, string hash)
    {
        string filename = UrlToLocalFilename(url);
        
        try
        {
            FileInfo info = new FileInfo(filename);

            // check file size == expected value
            if (info.Length != size)
            {
                Debug.LogError("File size incorrect with " + url + ". Expected " + size + " but got " + info.Length);
                return false;
            }

            // check hash
            bool alreadyChecked = DrillPlayerPrefs.GetInt(hash, 0) == 1;

            computeHashWorker = new ComputeHashWorker(filename);
            if (!alreadyChecked)
            {
                DrillLog.Log("Bundle " + filename + " hash not checked yet, checking now.");
                computeHashWorker.Start();
            }
            else
            {
                computeHashWorker.SetReady(hash);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Harmless (will retry): Caught exception while validating bundle " + filename + ": " + e);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns false while hashing runs; otherwise returns true with result telling whether the
    /// computed hash equals the expected one, and drops the worker. A match is saved so
    /// StartValidate can skip hashing next time.
    /// </summary>
    public static bool CheckValidationReady(string hash, out bool result)
    {
        if(computeHashWorker == null)
        {
            Debug.LogError("Checking bundle validation result but no validation worker!");
            result = false;
            return true;
        }

        try
        {
            if (!computeHashWorker.Ready)
            {
                result = false;
                return false;
            }
        }
        catch(Exception e)
        {
            Debug.LogError("Error in validating hash of bundle (" + hash + "): " + e.Message);
            result = false;
            computeHashWorker = null;
            return true;
        }

        if (hash != computeHashWorker.Hash)
        {
            Debug.LogError("Detected hash error. Expected " + hash + " but got " + computeHashWorker.Hash);
            result = false;
            computeHashWorker = null;
            return true;
        }

        Debug.Log("Hash checked, matching " + hash);

        DrillPlayerPrefs.SetInt(hash, 1);
        DrillPlayerPrefs.Save();

        result = true;
        computeHashWorker = null;
        return true;
    }

    static ComputeHashWorker computeHashWorker;

    /// <summary>
    /// Blocks until the running hash thread ends, if there is one.
    /// </summary>
    public static void JoinValidationThread()
    {
        if (computeHashWorker == null)
        {
            Debug.LogWarning("Trying to join non-existent validation worker");
            return;
        }

        try
        {
            computeHashWorker.Join();
        }
        catch(Exception e)
        {
            Debug.LogError("Error joining validation thread: " + e.Message);
        }
    }

    public static AssetBundle Load(string url)
    {
        string filename = UrlToLocalFilename(url);
        return AssetBundle.CreateFromFile(filename);
    }

    public static void Delete(string url, string hash)
    {
        string filename = UrlToLocalFilename(url);
        if (File.Exists(filename))
        {
            Debug.LogWarning("Deleting " + url + " from cache");
            File.Delete(filename);
            DrillPlayerPrefs.DeleteKey(hash);
        }
    }

    /// <summary>
    /// Keeps only the text after the last slash, so a URL ending in /assets/foo.bundle maps to
    /// foo.bundle in the cache folder; two URLs with the same last segment share one file.
    /// </summary>
    public static string UrlToLocalFilename(string url)
    {
        string filename = url.Substring(url.LastIndexOf('/') + 1);

        return documentsPath + "/" + filename;
    }

    /// <summary>
    /// Runs on the worker thread, which is attached to the Java VM before calling into the Android
    /// side and detached afterwards.
    /// </summary>
    public static string ComputeHash(string filename)
    {
        AndroidJNI.AttachCurrentThread();
        string computedHash = NextActivity.Instance.GetSHA1FromFile(filename);
        AndroidJNI.DetachCurrentThread();
        return computedHash;
    }
}

/// <summary>
/// Runs ComputeHash on its own thread and keeps any exception for Ready to rethrow on the polling
/// thread.
/// </summary>
public class ComputeHashWorker
{
    public ComputeHashWorker(string filename)
    {
        this.filename = filename;
        this.worker = new Thread(new ThreadStart(Execute));
    }

    public void Start() { worker.Start(); }

    public System.Exception Error { get; private set; }
    public string Hash { get; private set; }
    /// <summary>
    /// Throws the stored exception instead of answering, and CheckValidationReady treats that as a
    /// failed validation.
    /// </summary>
    public bool Ready { get { if (Error != null) throw Error; return !worker.IsAlive; } }

    // for "hash already known" case
    public void SetReady(string hash)
    {
        this.Hash = hash;
    }

    public void Join()
    {
        if(worker != null && worker.IsAlive)
            worker.Join();
    }

    private void Execute()
    {
        try
        {
            this.Hash = BundleCache.ComputeHash(filename);
        }
        catch(Exception e)
        {
            this.Error = e;
        }
    }

    private string filename;
    private Thread worker;
}
