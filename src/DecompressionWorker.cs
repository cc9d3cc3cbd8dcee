using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ionic.Zlib;

/// <summary>
/// Unzips a downloaded .gz bundle on a worker thread, like ComputeHashWorker hashes one.
/// </summary>
public class DecompressionWorker
{
	public DecompressionWorker(string compressedFile, string uncompressedFile)
	{
		this.compressedFile = compressedFile;
		this.uncompressedFile = uncompressedFile;
		this.worker = new Thread(new ThreadStart(Execute));
	}

	public void Start() { worker.Start(); }

	public Exception Error { get; private set; }
	public long durationMilliseconds { get; private set; }
	/// <summary>
	/// Throws the worker's error instead of reporting ready. Set when the work is done, as the
	/// worker is polled from the main thread while the download thread may still be starting it.
	/// </summary>
	public bool Ready { get { if (Error != null) throw Error; return done; } }

	public void Join()
	{
		if (worker != null && worker.IsAlive)
			worker.Join();
	}

	private void Execute()
	{
		Stopwatch watch = Stopwatch.StartNew();
		try
		{
			using (FileStream input = File.OpenRead(compressedFile))
			using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
			using (FileStream output = File.Create(uncompressedFile))
			{
				gzip.CopyTo(output);
			}
		}
		catch (Exception e)
		{
			this.Error = e;
		}
		durationMilliseconds = watch.ElapsedMilliseconds;
		done = true;
	}

	private string compressedFile;
	private string uncompressedFile;
	private Thread worker;
	private volatile bool done;
}
