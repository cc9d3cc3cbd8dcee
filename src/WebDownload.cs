using System;
using System.IO;
using System.Net;
using System.Threading;

/// <summary>
/// Downloads a text on a thread of its own, trying again up to the given number of times. isDone
/// turns true when it has ended; text is null when every try failed, and error says why.
/// </summary>
public class WebDownload
{
	private volatile bool done;

	public bool isDone
	{
		get { return done; }
	}

	public string text { get; private set; }

	public string error { get; private set; }

	public WebDownload(string url, int timeoutSeconds, int tries)
	{
		Thread thread = new Thread(() => Download(url, timeoutSeconds, tries));
		thread.IsBackground = true;
		thread.Start();
	}

	private void Download(string url, int timeoutSeconds, int tries)
	{
		for (int i = 0; i < tries && text == null; i++)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Timeout = timeoutSeconds * 1000;
				using (WebResponse response = request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					text = reader.ReadToEnd();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				SignalRLog.Log("Download of " + url + " failed: " + e.Message);
			}
		}
		done = true;
	}
}
