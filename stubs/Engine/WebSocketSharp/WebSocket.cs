// Stand-in for websocket-sharp's client WebSocket (the members the server connection uses), over System.Net.WebSockets.
using System;
using System.IO;
using System.Net.Security;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSocketSharp
{
	public enum LogLevel
	{
		Trace,
		Debug,
		Info,
		Warn,
		Error,
		Fatal
	}

	public enum CloseStatusCode : ushort
	{
		Normal = 1000,
		Away = 1001,
		Abnormal = 1006
	}

	public class LogData
	{
		public LogData(LogLevel level, string message)
		{
			Level = level;
			Message = message;
		}

		public LogLevel Level { get; private set; }

		public string Message { get; private set; }
	}

	public class Logger
	{
		/// <summary>
		/// Level starts at the enum's first value, Trace, so every level passes the check in Write.
		/// websocket-sharp's Logger starts at Error.
		/// </summary>
		public LogLevel Level { get; set; }

		public Action<LogData, string> Output { get; set; }

		internal void Write(LogLevel level, string message)
		{
			// With no Output set, nothing is written at all, whereas websocket-sharp's Logger
			// falls back to writing to the console. The second argument, a file path in
			// websocket-sharp, is always null here.
			if (level >= Level && Output != null)
				Output(new LogData(level, message), null);
		}
	}

	public class ClientSslConfiguration
	{
		public RemoteCertificateValidationCallback ServerCertificateValidationCallback { get; set; }
	}

	public class MessageEventArgs : EventArgs
	{
		internal MessageEventArgs(string data)
		{
			Data = data;
		}

		public string Data { get; private set; }
	}

	public class ErrorEventArgs : EventArgs
	{
		internal ErrorEventArgs(string message)
		{
			Message = message;
		}

		public string Message { get; private set; }
	}

	public class CloseEventArgs : EventArgs
	{
		internal CloseEventArgs(ushort code, string reason, bool wasClean)
		{
			Code = code;
			Reason = reason;
			WasClean = wasClean;
		}

		public ushort Code { get; private set; }

		public string Reason { get; private set; }

		public bool WasClean { get; private set; }
	}

	/// <summary>
	/// A client socket whose events are raised on worker threads: OnOpen once connected, OnMessage
	/// for each text message, OnError for a failure and OnClose once, however it ends.
	/// </summary>
	public class WebSocket : IDisposable
	{
		private readonly Uri uri;
		private readonly ClientWebSocket socket = new ClientWebSocket();
		private readonly object sendLock = new object();
		private Task sending = Task.CompletedTask;
		private int closed;

		public WebSocket(string url, params string[] protocols)
		{
			uri = new Uri(url);
			for (int i = 0; i < protocols.Length; i++)
				socket.Options.AddSubProtocol(protocols[i]);
			Log = new Logger();
			SslConfiguration = new ClientSslConfiguration();
		}

		public event EventHandler OnOpen;
		public event EventHandler<MessageEventArgs> OnMessage;
		public event EventHandler<ErrorEventArgs> OnError;
		public event EventHandler<CloseEventArgs> OnClose;

		public Logger Log { get; private set; }

		public ClientSslConfiguration SslConfiguration { get; private set; }

		public bool IsSecure
		{
			get { return uri.Scheme == "wss"; }
		}

		public bool IsAlive
		{
			get { return socket.State == WebSocketState.Open; }
		}

		public void ConnectAsync()
		{
			if (SslConfiguration.ServerCertificateValidationCallback != null)
				socket.Options.RemoteCertificateValidationCallback = SslConfiguration.ServerCertificateValidationCallback;
			Task.Run(() =>
			{
				try
				{
					socket.ConnectAsync(uri, CancellationToken.None).Wait();
				}
				catch (Exception e)
				{
					Fail(e);
					return;
				}
				if (OnOpen != null)
					OnOpen(this, EventArgs.Empty);
				Receive();
			});
		}

		private void Receive()
		{
			byte[] buffer = new byte[65536];
			MemoryStream message = new MemoryStream();
			try
			{
				while (socket.State == WebSocketState.Open)
				{
					WebSocketReceiveResult result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
					if (result.MessageType == WebSocketMessageType.Close)
					{
						ushort code = (ushort)(result.CloseStatus ?? WebSocketCloseStatus.NormalClosure);
						try
						{
							socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
						}
						catch (Exception)
						{
						}
						Closed(code, result.CloseStatusDescription, true);
						return;
					}
					message.Write(buffer, 0, result.Count);
					if (result.EndOfMessage)
					{
						string data = Encoding.UTF8.GetString(message.ToArray());
						message.SetLength(0);
						// Only text messages reach OnMessage: a complete binary message is decoded
						// and then dropped. websocket-sharp raises OnMessage for binary data too.
						if (result.MessageType == WebSocketMessageType.Text && OnMessage != null)
							OnMessage(this, new MessageEventArgs(data));
					}
				}
			}
			catch (Exception e)
			{
				Fail(e);
			}
			Closed((ushort)CloseStatusCode.Abnormal, "", false);
		}

		private void Fail(Exception e)
		{
			Exception inner = e is AggregateException && e.InnerException != null ? e.InnerException : e;
			if (closed == 0)
			{
				Log.Write(LogLevel.Error, inner.Message);
				if (OnError != null)
					OnError(this, new ErrorEventArgs(inner.Message));
			}
			Closed((ushort)CloseStatusCode.Abnormal, inner.Message, false);
		}

		private void Closed(ushort code, string reason, bool wasClean)
		{
			if (Interlocked.Exchange(ref closed, 1) == 0 && OnClose != null)
				OnClose(this, new CloseEventArgs(code, reason, wasClean));
		}

		/// <summary>
		/// Messages go out one after another in the order given.
		/// </summary>
		public void SendAsync(string data, Action<bool> completed)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(data);
			lock (sendLock)
			{
				sending = sending.ContinueWith(delegate(Task previous)
				{
					bool sent = false;
					try
					{
						socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
						sent = true;
					}
					catch (Exception e)
					{
						Exception inner = e.InnerException ?? e;
						if (OnError != null)
							OnError(this, new ErrorEventArgs(inner.Message));
					}
					if (completed != null)
						completed(sent);
				});
			}
		}

		public void Close()
		{
			Close(CloseStatusCode.Normal, "");
		}

		public void Close(CloseStatusCode code, string reason)
		{
			if (socket.State == WebSocketState.Open)
			{
				try
				{
					socket.CloseOutputAsync((WebSocketCloseStatus)code, reason, CancellationToken.None).Wait(5000);
				}
				catch (Exception)
				{
				}
			}
			else if (socket.State != WebSocketState.Closed)
			{
				socket.Abort();
			}
			Closed((ushort)code, reason, true);
		}

		void IDisposable.Dispose()
		{
			// The socket is aborted without a close handshake, whereas websocket-sharp's Dispose
			// closes with status 1001 (Away). Any OnClose after this comes from a pending Receive
			// failing, and it is flagged as not clean.
			socket.Abort();
			socket.Dispose();
		}
	}
}
