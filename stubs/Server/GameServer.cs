// Stand-in for the game server's transport: SignalR 1.3 over WebSockets (negotiate, connect, reconnect, abort, keep-alive) on loopback only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

namespace WestServer
{
	/// <summary>
	/// One client connection, known by its token; its socket changes with each reconnect.
	/// </summary>
	public class Connection
	{
		public string Token;
		public string UserId;
		public WebSocket Socket;
		public HttpListenerContext Context;
		public int MessageId;
	}

	public class GameServer
	{
		private const int KeepAliveSeconds = 20;
		private const int DisconnectSeconds = 30;

		private readonly HttpListener listener = new HttpListener();
		private readonly Dictionary<string, Connection> connections = new Dictionary<string, Connection>();
		private Timer keepAlive;

		public GameServer(int port)
		{
			Port = port;
			Hub = new DrillHub(this);
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public int Port { get; private set; }

		public DrillHub Hub { get; private set; }

		/// <summary>
		/// How many times a client came back through /reconnect.
		/// </summary>
		public int Reconnects { get; private set; }

		/// <summary>
		/// The port of "host:port" in the build configuration.
		/// </summary>
		public static int ConfiguredPort()
		{
			string hostPort = BuildConfiguration.Active.ServerHostPort;
			return int.Parse(hostPort.Substring(hostPort.LastIndexOf(':') + 1));
		}

		public void Start()
		{
			listener.Start();
			Thread thread = new Thread(AcceptLoop);
			thread.IsBackground = true;
			thread.Start();
			keepAlive = new Timer(SendKeepAlives, null, KeepAliveSeconds * 1000 / 3, KeepAliveSeconds * 1000 / 3);
		}

		public void Stop()
		{
			keepAlive.Dispose();
			DropConnections();
			try
			{
				listener.Close();
			}
			catch (ObjectDisposedException)
			{
				// The listener's cleanup writes to a response whose socket the drop has closed.
			}
		}

		/// <summary>
		/// Drops every socket without closing it, as a lost network would; the connections stay known
		/// so clients can come back through /reconnect.
		/// </summary>
		public void DropConnections()
		{
			foreach (Connection connection in Connections())
			{
				HttpListenerContext context = connection.Context;
				if (context != null)
					context.Response.Abort();
			}
		}

		public List<Connection> Connections()
		{
			lock (connections)
			{
				return new List<Connection>(connections.Values);
			}
		}

		private void AcceptLoop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(delegate { Handle(context); });
			}
		}

		private void Handle(HttpListenerContext context)
		{
			string token = context.Request.QueryString["connectionToken"];
			Connection connection = null;
			if (token != null)
			{
				lock (connections)
				{
					connections.TryGetValue(token, out connection);
				}
			}
			switch (context.Request.Url.AbsolutePath)
			{
				case "/signalr/negotiate":
					Negotiate(context);
					break;
				case "/signalr/connect":
				case "/signalr/reconnect":
					if (connection == null || !context.Request.IsWebSocketRequest)
						Reply(context, 400, "");
					else
						Serve(context, connection, context.Request.Url.AbsolutePath == "/signalr/reconnect");
					break;
				case "/signalr/abort":
					if (connection != null)
					{
						lock (connections)
						{
							connections.Remove(token);
						}
					}
					Reply(context, 200, "");
					break;
				default:
					Reply(context, 404, "");
					break;
			}
		}

		private void Negotiate(HttpListenerContext context)
		{
			Connection connection = new Connection();
			connection.Token = Guid.NewGuid().ToString("N");
			lock (connections)
			{
				connections[connection.Token] = connection;
			}
			Dictionary<string, object> response = new Dictionary<string, object>();
			response["Url"] = "/signalr";
			response["ConnectionToken"] = connection.Token;
			response["ConnectionId"] = connection.Token;
			response["KeepAliveTimeout"] = (double)KeepAliveSeconds;
			response["DisconnectTimeout"] = (double)DisconnectSeconds;
			response["TryWebSockets"] = true;
			response["ProtocolVersion"] = "1.3";
			Reply(context, 200, SignalRSerialization.SerializeObject(response));
		}

		private static void Reply(HttpListenerContext context, int status, string body)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json; charset=UTF-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		/// <summary>
		/// Takes the socket for the connection, replacing an older one, then reads hub frames from
		/// it until it closes.
		/// </summary>
		private void Serve(HttpListenerContext context, Connection connection, bool reconnect)
		{
			WebSocket socket = context.AcceptWebSocketAsync(null).Result.WebSocket;
			HttpListenerContext old;
			lock (connection)
			{
				old = connection.Context;
				connection.Socket = socket;
				connection.Context = context;
			}
			if (old != null)
				old.Response.Abort();
			if (reconnect)
				Reconnects++;
			else
				SendText(connection, "{\"C\":\"d-0\",\"S\":1,\"M\":[]}");

			byte[] buffer = new byte[65536];
			MemoryStream message = new MemoryStream();
			try
			{
				while (socket.State == WebSocketState.Open)
				{
					WebSocketReceiveResult result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
					if (result.MessageType == WebSocketMessageType.Close)
					{
						socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
						break;
					}
					message.Write(buffer, 0, result.Count);
					if (result.EndOfMessage)
					{
						string text = Encoding.UTF8.GetString(message.ToArray());
						message.SetLength(0);
						try
						{
							Hub.Receive(connection, SignalRSerialization.DeserializeObject<HubInvocation>(text));
						}
						catch (Exception e)
						{
							Console.WriteLine("Hub call failed: " + text + "\n" + e);
						}
					}
				}
			}
			catch (Exception)
			{
			}
			lock (connection)
			{
				if (connection.Socket == socket)
				{
					connection.Socket = null;
					connection.Context = null;
				}
			}
		}

		/// <summary>
		/// Calls method on the client's hub with one argument, with the connection's state.
		/// </summary>
		public void Push(Connection connection, string method, string argument)
		{
			HubInvocation call = new HubInvocation();
			call.H = "DrillHub";
			call.M = method;
			call.A = new string[] { argument };
			call.S = new Dictionary<string, object>();
			call.S["UserId"] = connection.UserId;
			Dictionary<string, object> frame = new Dictionary<string, object>();
			frame["C"] = "d-" + Interlocked.Increment(ref connection.MessageId);
			frame["M"] = new HubInvocation[] { call };
			SendText(connection, SignalRSerialization.SerializeObject(frame));
		}

		private void SendText(Connection connection, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			lock (connection)
			{
				WebSocket socket = connection.Socket;
				if (socket == null || socket.State != WebSocketState.Open)
					return;
				try
				{
					socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
				}
				catch (Exception)
				{
				}
			}
		}

		private void SendKeepAlives(object state)
		{
			foreach (Connection connection in Connections())
				SendText(connection, "{}");
		}
	}
}
