using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// The server connection over WebSockets: owns a WebSocketSignalRBackend, connects it on a thread
/// (negotiate blocks), pumps its Update every frame and runs the handlers it queues from socket
/// threads here, on the main thread. A connect that fails is tried again after RetrySeconds.
/// </summary>
public class WebSocketSignalRClient : SignalRClient
{
	public static new WebSocketSignalRClient instance { get; private set; }

	public float RetrySeconds = 5f;

	private WebSocketSignalRBackend backend;
	private string negotiationUrl;
	private bool connecting;
	private float retryTime;
	private readonly Queue<KeyValuePair<SignalREventHandler, string>> events = new Queue<KeyValuePair<SignalREventHandler, string>>();

	protected override void Awake()
	{
		base.Awake();
		instance = this;
		OnStatus += StatusChanged;
	}

	/// <summary>
	/// The backend gives up a connection it could not bring back; a new one is made after
	/// RetrySeconds unless Disconnect was called.
	/// </summary>
	private void StatusChanged(string newStatus)
	{
		if (newStatus == "disconnected" && negotiationUrl != null)
		{
			backend = null;
			retryTime = Time.realtimeSinceStartup + RetrySeconds;
		}
	}

	protected override void OnDestroy()
	{
		if (backend != null)
			Disconnect();
		if (instance == this)
			instance = null;
		base.OnDestroy();
	}

	public override void Connect(string hostPort, bool secure)
	{
		negotiationUrl = (secure ? "https://" : "http://") + hostPort + "/";
		StartBackend();
	}

	private void StartBackend()
	{
		WebSocketSignalRBackend newBackend = new WebSocketSignalRBackend();
		Dictionary<string, object> state = new Dictionary<string, object>();
		if (!string.IsNullOrEmpty(userId))
			state["UserId"] = userId;
		string url = negotiationUrl;
		connecting = true;
		Thread thread = new Thread(() =>
		{
			try
			{
				newBackend.Connect(url, state);
				QueueEvent(delegate(string s) { backend = newBackend; connecting = false; }, null);
			}
			catch (Exception e)
			{
				QueueEvent(ConnectFailed, e.Message);
			}
		});
		thread.IsBackground = true;
		thread.Start();
	}

	private void ConnectFailed(string error)
	{
		SignalRLog.Log("Connect failed: " + error);
		connecting = false;
		retryTime = Time.realtimeSinceStartup + RetrySeconds;
	}

	public override void Disconnect()
	{
		negotiationUrl = null;
		if (backend == null)
			return;
		WebSocketSignalRBackend old = backend;
		backend = null;
		try
		{
			old.Disconnect();
		}
		catch (Exception e)
		{
			SignalRLog.Log("Disconnect: " + e.Message);
		}
	}

	protected override void Send(string method, string[] arguments)
	{
		if (backend != null)
			backend.Send(method, arguments);
	}

	/// <summary>
	/// Called from socket threads: the handler runs on the main thread in the next Update.
	/// </summary>
	public void QueueEvent(SignalREventHandler handler, string arg)
	{
		lock (events)
		{
			events.Enqueue(new KeyValuePair<SignalREventHandler, string>(handler, arg));
		}
	}

	protected override void DispatchEvents()
	{
		while (true)
		{
			KeyValuePair<SignalREventHandler, string> e;
			lock (events)
			{
				if (events.Count == 0)
					return;
				e = events.Dequeue();
			}
			if (e.Key != null)
				e.Key(e.Value);
		}
	}

	void Update()
	{
		if (backend != null)
			backend.Update();
		else if (negotiationUrl != null && !connecting && Time.realtimeSinceStartup >= retryTime)
			StartBackend();
		DispatchEvents();
	}
}
