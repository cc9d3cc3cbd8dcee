/*
 * Downloads one gzip-compressed bundle to a .gz file beside its cache name, resuming a partial
 * file with an HTTP Range request, then decompresses it on a worker. The constructor starts the
 * work; BestHTTP calls DownloadProgressCallback as streamed fragments arrive, SaveFragments
 * appends them, and a finished stream hands the file to a DecompressionWorker. Callers poll
 * isDone, which also advances decompression, and then read error; the .gz file is deleted once
 * decompression ends, whether it succeeds or fails.
 */
using System;
using System.IO;
using Ionic.Zlib;
using BestHTTP;
using UnityEngine;
using System.Diagnostics;

public class BundleDownload : IDisposable
{
    /// <summary>
    /// Volatile, so each read sees the latest value written by any thread.
    /// </summary>
    private volatile bool _isDone = false;
    private volatile uint _bytesDownloaded = 0;
    private volatile string _error = null;

    private HTTPRequest httpRequest = null;
    private string filename = null;
    private string uncompressedFilename = null;
    private DecompressionWorker worker = null;

    /// <summary>
    /// Reading isDone is what advances decompression, so it must be polled repeatedly for a
    /// finished download to complete.
    /// </summary>
    public bool isDone
    {
        get
        {
            UpdateDecompression();
            return _isDone;
        }
        private set
        {
            _isDone = value;
        }
    }
    /// <summary>
    /// Counts only the bytes written in this session; bytes already in a resumed partial file are
    /// not included.
    /// </summary>
    public uint bytesDownloaded { get { return _bytesDownloaded; } private set { _bytesDownloaded = value; } }
    public string error { get { return _error; } private set { _error = value; } }

	public BundleDownload(string uriString, long compressedSize)
	{
        Uri uri = new Uri(uriString);
        uncompressedFilename = BundleCache.UrlToLocalFilename(uriString);
        filename = uncompressedFilename + ".gz";

        int startPosition = 0;

		// Need to handle partial downloads
		if(File.Exists(filename))
		{
			FileInfo info = new FileInfo(filename);
			// With an expected 1000 bytes, a 400-byte file resumes from byte 400, a 1000-byte file
			// skips the request and goes straight to decompression, and a 1200-byte file is
			// deleted and fetched again from byte 0.
			if(info.Length < compressedSize)
			{
				startPosition = (int)info.Length;
				DrillLog.Log("BundleDownload: downloading with ranges from " + startPosition);
			}
			else if(info.Length == compressedSize)
			{
				DrillLog.Log("BundleDownload: compressed file cached, decompressing " + filename);
				StartDecompression();
				return;
			}
			else
			{
                DrillLog.Log("BundleDownload: compressed file on disk larger (" + info.Length + ") than expected (" + compressedSize + "), deleting " + filename);
				File.Delete(filename);
			}
		}

        DrillLog.Log("BundleDownload: Downloading from " + uri + " to " + filename);
        httpRequest = new HTTPRequest(uri, DownloadProgressCallback);
        httpRequest.DisableCache = true;
        httpRequest.UseStreaming = true;
        httpRequest.StreamFragmentSize = 131072; // Buffer up to 128KB
        // The range starts at the bytes already on disk, so the appended fragments continue the
        // partial file.
        httpRequest.SetRangeHeader(startPosition);
        httpRequest.AddHeader("Accept-Encoding", "gzip");
        httpRequest.Send();
    }

    void StartDecompression()
    {
        worker = new DecompressionWorker(filename, uncompressedFilename);
        worker.Start();
    }

    void UpdateDecompression()
    {
        if(worker == null)
        {
            return;
        }

        try
        {
            // Ready may throw the worker's exception; either outcome ends the download, and the
            // .gz file is removed after success or failure.
            if (worker.Ready)
            {
                DrillLog.Log("Decompressed in " + worker.durationMilliseconds + " ms");
                worker = null;
                isDone = true;
                File.Delete(filename);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Caught exception while decompressing: " + e);
            error = e.Message;
            worker = null;
            isDone = true;
            File.Delete(filename);
        }
    }

    void DownloadProgressCallback(HTTPRequest request, HTTPResponse response)
    {
        switch (request.State)
        {
            case HTTPRequestStates.Processing:
                SaveFragments(response.GetStreamedFragments());
                break;

            case HTTPRequestStates.Finished:
                if (response.IsSuccess)
                {
                    SaveFragments(response.GetStreamedFragments());
                    // A Finished callback can still carry fragments; decompression starts only
                    // once the stream reports its end.
                    if (response.IsStreamingFinished)
                    {
                        DisposeHttpRequest();
                        StartDecompression();
                    }
                }
                else
                {
                    error = string.Format("Request finished Successfully, but the server sent an error. Status Code: {0}-{1} Message: {2}",
                                                response.StatusCode, response.Message, response.DataAsText);

                    DisposeHttpRequest();
                    isDone = true;
                }
                break;

            case HTTPRequestStates.Error:
                error = "Request Finished with Error! " + (request.Exception != null ? (request.Exception.Message + "\n" + request.Exception.StackTrace) : "No Exception");
                DisposeHttpRequest();
                isDone = true;
                break;

            case HTTPRequestStates.Aborted:
                error = "Request Aborted!";
                DisposeHttpRequest();
                isDone = true;
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                error = "Connection Timed Out!";
                DisposeHttpRequest();
                isDone = true;
                break;

            case HTTPRequestStates.TimedOut:
                error = "Processing the request Timed Out!";
                DisposeHttpRequest();
                isDone = true;
                break;

            default:
                UnityEngine.Debug.LogWarning("BundleDownload: Unhandled BestHTTP state");
                break;
        }
    }

    void SaveFragments(System.Collections.Generic.List<byte[]> fragments)
    {
        if (fragments == null)
            return;

        // Append mode is what lets a resumed request extend the existing partial file.
        using (FileStream fs = new FileStream(filename, FileMode.Append))
        {
            for (int i = 0; i < fragments.Count; ++i)
            {
                if (fragments[i] == null)
                {
                    UnityEngine.Debug.LogError("BundleDownload: Null inside list of fragments");
                    continue;
                }

                bytesDownloaded += (uint)fragments[i].Length;

                fs.Write(fragments[i], 0, fragments[i].Length);
            }
        }
    }

    public void DisposeHttpRequest()
    {
        if (httpRequest != null)
        {
            httpRequest.Dispose();
            httpRequest = null;
        }
    }

    /// <summary>
    /// Aborts any request still running and waits for the decompression thread, so Dispose can
    /// block until decompression finishes.
    /// </summary>
    public void Dispose()
    {
        if (httpRequest != null) httpRequest.Abort();

        DisposeHttpRequest();

        if(worker != null)
        {
            worker.Join();
            worker = null;
        }
    }
}
