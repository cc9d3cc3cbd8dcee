using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// The game's side of the server connection. Status, user id and the two hub messages arrive
/// through the handler fields. A request is sent with its number as last argument and answered
/// by a ReturnModelMessage carrying that number; other ReturnModelMessages bring the player's
/// saved model, queued player messages and server notices. lastError holds the error of the
/// answer being handled until ClearError.
/// </summary>
public abstract class SignalRClient : MonoBehaviour
{
	/// <summary>
	/// What a ReturnModelMessage carries: Kind is "result" (Request, Data, Error), "player" (the
	/// saved model in Data, null for a new player), "queue" (a queued JsonCommand in Data) or
	/// "server" (a notice in Data of the kind Type).
	/// </summary>
	public class ModelMessage
	{
		public string Kind { get; set; }

		public int Request { get; set; }

		public string Data { get; set; }

		public string Error { get; set; }

		public string Type { get; set; }
	}

	private const string UserIdKey = "SignalRUserId";

	public static SignalRClient instance { get; protected set; }

	public SignalREventHandler OnStatus;
	public SignalREventHandler OnUserId;
	public SignalREventHandler OnReturnModelMessage;
	public SignalREventHandler OnReturnModelCommand;

	/// <summary>
	/// A notice from the server: the message and its kind ("disconnect", "warning").
	/// </summary>
	public event Action<string, string> OnServerMessage;

	public event SignalREventHandler OnPlayerModel;
	public event SignalREventHandler OnQueueMessage;

	public string lastError;

	/// <summary>
	/// The id the server knows the player by; kept for the next connection.
	/// </summary>
	public string userId { get; protected set; }

	/// <summary>
	/// "connected", "reconnecting" or "disconnected".
	/// </summary>
	public string status { get; protected set; }

	public bool Connected
	{
		get { return status == "connected"; }
	}

	/// <summary>
	/// Shown while a lost connection is being made again.
	/// </summary>
	public bool ShouldShowIndicator
	{
		get { return status == "reconnecting"; }
	}

	private int lastRequestId;
	private readonly Dictionary<int, SignalREventHandler> requests = new Dictionary<int, SignalREventHandler>();

	protected virtual void Awake()
	{
		instance = this;
		status = "disconnected";
		userId = DrillPlayerPrefs.GetString(UserIdKey, null);
		OnStatus = HandleStatus;
		OnUserId = HandleUserId;
		OnReturnModelMessage = HandleModelMessage;
	}

	protected virtual void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// Connects to "host:port" and keeps the connection up until Disconnect.
	/// </summary>
	public abstract void Connect(string hostPort, bool secure);

	public abstract void Disconnect();

	protected abstract void Send(string method, string[] arguments);

	/// <summary>
	/// Runs the handlers of what has arrived so far.
	/// </summary>
	protected abstract void DispatchEvents();

	/// <summary>
	/// Sends a call that gets no answer; dropped while not connected.
	/// </summary>
	public void SendCommand(string method, params string[] arguments)
	{
		if (Connected)
			Send(method, arguments);
		else
			SignalRLog.Log(method + " dropped: not connected");
	}

	/// <summary>
	/// Sends a request; onResult gets the answer, with lastError set when it failed. Not connected,
	/// it fails at once.
	/// </summary>
	public void RequestCommand(string method, string arg1, string arg2, SignalREventHandler onResult)
	{
		if (!Connected)
		{
			lastError = "not connected";
			if (onResult != null)
				onResult(null);
			return;
		}
		int id = ++lastRequestId;
		requests[id] = onResult;
		Send(method, new string[] { arg1, arg2, id.ToString() });
	}

	/// <summary>
	/// A request whose answer the caller needs at once: waits for it, up to timeoutMillis, running
	/// what arrives meanwhile. Null when it failed (lastError says why).
	/// </summary>
	public string RequestCommandAndWait(string method, string arg1, string arg2, int timeoutMillis)
	{
		bool answered = false;
		string answer = null;
		RequestCommand(method, arg1, arg2, delegate(string result)
		{
			answered = true;
			answer = result;
		});
		Stopwatch watch = Stopwatch.StartNew();
		while (!answered && watch.ElapsedMilliseconds < timeoutMillis)
		{
			System.Threading.Thread.Sleep(10);
			DispatchEvents();
		}
		if (!answered)
			lastError = method + " timed out";
		return answered && lastError == null ? answer : null;
	}

	public void ClearError()
	{
		lastError = null;
	}

	private void HandleStatus(string newStatus)
	{
		SignalRLog.Log("Status " + newStatus);
		status = newStatus;
		if (newStatus == "connected")
		{
			Send("Login", new string[0]);
		}
		else
		{
			// Answers to requests already sent are lost with the connection.
			List<SignalREventHandler> lost = new List<SignalREventHandler>(requests.Values);
			requests.Clear();
			for (int i = 0; i < lost.Count; i++)
			{
				lastError = "connection lost";
				if (lost[i] != null)
					lost[i](null);
			}
		}
	}

	private void HandleUserId(string id)
	{
		userId = id;
		DrillPlayerPrefs.SetString(UserIdKey, id);
		DrillPlayerPrefs.Save();
	}

	private void HandleModelMessage(string json)
	{
		ModelMessage message = SignalRSerialization.DeserializeObject<ModelMessage>(json);
		switch (message.Kind)
		{
			case "result":
				SignalREventHandler handler;
				if (requests.TryGetValue(message.Request, out handler))
				{
					requests.Remove(message.Request);
					lastError = message.Error;
					if (handler != null)
						handler(message.Data);
				}
				break;
			case "player":
				if (OnPlayerModel != null)
					OnPlayerModel(message.Data);
				break;
			case "queue":
				if (OnQueueMessage != null)
					OnQueueMessage(message.Data);
				break;
			case "server":
				if (OnServerMessage != null)
					OnServerMessage(message.Data, message.Type);
				break;
		}
	}
}
