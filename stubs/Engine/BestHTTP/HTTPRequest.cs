// Stand-in for BestHTTP's HTTPRequest/HTTPResponse: a GET over System.Net.Http on a background task, calling back from that task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
	public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPRequest : IDisposable
	{
		/// <summary>
		/// No overall request timeout is set, only the 20-second connect limit. BestHTTP's own
		/// default request timeout is 60 seconds, so a stalled download here waits until it is
		/// aborted.
		/// </summary>
		static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { ConnectTimeout = TimeSpan.FromSeconds(20), AutomaticDecompression = DecompressionMethods.All }) { Timeout = Timeout.InfiniteTimeSpan };

		readonly Uri Uri;
		readonly OnRequestFinishedDelegate Callback;
		public bool DisableCache { get; set; }
		public bool UseStreaming { get; set; }
		public int StreamFragmentSize { get; set; } = 4096;
		public HTTPRequestStates State { get; private set; }
		public Exception Exception { get; private set; }

		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		long rangeFrom = -1;
		HTTPResponse Response;
		CancellationTokenSource cts;

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			Callback = callback;
		}

		public void AddHeader(string name, string value) { headers[name] = value; }

		public void SetRangeHeader(int firstBytePos) { rangeFrom = firstBytePos; }

		public HTTPRequest Send()
		{
			cts = new CancellationTokenSource();
			State = HTTPRequestStates.Queued;
			Task.Run(Run);
			return this;
		}

		public void Abort() { if (cts != null && State < HTTPRequestStates.Finished) cts.Cancel(); }

		public void Dispose()
		{
			if (Response != null) Response.Dispose();
		}

		void Finish(HTTPRequestStates state)
		{
			State = state;
			if (Callback != null) Callback(this, Response);
		}

		async Task Run()
		{
			CancellationToken token = cts.Token;
			try
			{
				HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Get, Uri);
				foreach (KeyValuePair<string, string> h in headers) msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
				if (rangeFrom >= 0) msg.Headers.Range = new RangeHeaderValue(rangeFrom, null);
				if (DisableCache) msg.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
				HttpResponseMessage resp = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, token);
				Response = new HTTPResponse(resp);
				State = HTTPRequestStates.Processing;
				if (!UseStreaming || !Response.IsSuccess)
				{
					Response.Data = await resp.Content.ReadAsByteArrayAsync(token);
					Response.IsStreamingFinished = true;
					Finish(HTTPRequestStates.Finished);
					return;
				}
				Stream stream = await resp.Content.ReadAsStreamAsync(token);
				byte[] buffer = new byte[Math.Max(1, StreamFragmentSize)];
				int filled = 0, read;
				while ((read = await stream.ReadAsync(buffer, filled, buffer.Length - filled, token)) > 0)
				{
					filled += read;
					if (filled < buffer.Length) continue;
					Response.AddFragment(buffer, filled);
					filled = 0;
					if (Callback != null) Callback(this, Response);
				}
				if (filled > 0) Response.AddFragment(buffer, filled);
				Response.IsStreamingFinished = true;
				Finish(HTTPRequestStates.Finished);
			}
			catch (OperationCanceledException e)
			{
				Exception = e;
				Finish(token.IsCancellationRequested ? HTTPRequestStates.Aborted : HTTPRequestStates.TimedOut);
			}
			catch (Exception e)
			{
				Exception = e;
				Finish(e is HttpRequestException && e.InnerException is TimeoutException ? HTTPRequestStates.ConnectionTimedOut : HTTPRequestStates.Error);
			}
		}
	}

	public class HTTPResponse : IDisposable
	{
		readonly HttpResponseMessage message;
		readonly List<byte[]> fragments = new List<byte[]>();

		public int StatusCode { get; private set; }
		public string Message { get; private set; }
		internal byte[] Data;
		public bool IsStreamingFinished { get; internal set; }

		public bool IsSuccess { get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; } }
		public string DataAsText { get { return Data == null ? "" : Encoding.UTF8.GetString(Data); } }

		internal HTTPResponse(HttpResponseMessage message)
		{
			this.message = message;
			StatusCode = (int)message.StatusCode;
			Message = message.ReasonPhrase;
		}

		internal void AddFragment(byte[] buffer, int count)
		{
			byte[] f = new byte[count];
			Buffer.BlockCopy(buffer, 0, f, 0, count);
			lock (fragments) fragments.Add(f);
		}

		// Fragments received since the last call, or null when there are none.
		public List<byte[]> GetStreamedFragments()
		{
			lock (fragments)
			{
				if (fragments.Count == 0) return null;
				List<byte[]> result = new List<byte[]>(fragments);
				fragments.Clear();
				return result;
			}
		}

		public void Dispose() { message.Dispose(); }
	}
}
