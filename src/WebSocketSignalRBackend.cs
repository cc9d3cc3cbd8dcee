/*
 * Keeps a SignalR hub connection over a WebSocket. Connect blocks during an HTTP negotiate
 * request, takes the token, URL and timeouts from the reply, then Open builds the socket and
 * AttachAndConnect starts it asynchronously. Socket callbacks and the polled Update share the
 * connection state, the millisecond timers and reconnectRequested under stateLock; Update alone
 * advances the timers and starts retries, so it must be called repeatedly. Status changes, user id
 * changes and model invocations are queued to WebSocketSignalRClient.instance, and Send serializes
 * outgoing invocations carrying State.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Diagnostics;
using System.Collections.Generic;
using WebSocketSharp;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Uri = System.Uri;

public class WebSocketSignalRBackend
{
    private bool slowConnectionNotified = false;

    /// <summary>
    /// Sent as S with every invocation when non-empty; replaced wholesale by the S of incoming hub
    /// messages, and by Connect only when given a non-empty dictionary.
    /// </summary>
    public Dictionary<string, object> State;
    private WebSocket ws = null;
    private string connectionToken = null;
    private string hubName = "DrillHub";
    /// <summary>
    /// Set on entering Reconnecting; while it is set, every socket callback ignores its event, and
    /// Update calls Open and then clears it.
    /// </summary>
    private bool reconnectRequested;

    public int KeepAliveTimeout = 20000;
    public int ConnectionSlowTimeout = 13000;
    public int DisconnectTimeout = 30000;
    public int ReconnectRetryTimeout = 2000;

    private object stateLock = new object();
    private DateTime prevStateTime = DateTime.Now;

    /// <summary>
    /// Millisecond counters advanced only by Update from the wall-clock gap since prevStateTime;
    /// state changes, socket callbacks and Open reset them.
    /// </summary>
    public int TimeInState { get; private set; }
    public int TimeSinceLastMessage { get; private set; }
    public int TimeSinceLastReconnect { get; private set; }

    public WebSocketSignalRBackend()
    {
        State = new Dictionary<string, object>();

        myRandom = new MyRandom();
    }

    public enum ConnectionState
    {
        Disconnected,
        Negotiating,
        Connecting,
        Reconnecting,
        SlowConnection,
        Connected,
    }
    private ConnectionState connectionState = ConnectionState.Disconnected;
    private bool manualDisconnectRequested = false;
    /// <summary>
    /// Takes stateLock; code that already holds it, such as Update and the state handlers, calls
    /// LocklessSetState directly.
    /// </summary>
    private void SetState(ConnectionState connectionState)
    {
        lock (stateLock)
        {
            LocklessSetState(connectionState);
        }
    }
    private void LocklessSetState(ConnectionState connectionState)
    {
        bool hasChanged       = this.connectionState != connectionState;
        ConnectionState prevConnectionState = this.connectionState;
        this.connectionState = connectionState;
        if (hasChanged)
        {
            switch (connectionState)
            {
                case ConnectionState.Connected:
                    OnConnected(prevConnectionState);
                    break;
                case ConnectionState.Reconnecting:
                    OnReconnecting(prevConnectionState);
                    break;
                case ConnectionState.Disconnected:
                    OnDisconnected(prevConnectionState);
                    break;
            }
            // This is skipped when a handler has already moved on. For example, going from
            // Connected to Disconnected without Disconnect makes OnDisconnected switch to
            // Reconnecting, which logs and resets TimeInState itself, so the outer call finds the
            // state no longer Disconnected.
            if (this.connectionState == connectionState)
            {
                SignalRLog.Log("Transitioned to state " + connectionState + ". The time in the previous state was " + TimeInState);
                TimeInState = 0;
            }
        }
    }
    private void OnConnected(ConnectionState prevState)
    {
        WebSocketSignalRClient.instance.QueueEvent(SignalRClient.instance.OnStatus, "connected");
    }

    private void OnReconnecting(ConnectionState prevState)
    {
        WebSocketSignalRClient.instance.QueueEvent(SignalRClient.instance.OnStatus, "reconnecting");
        reconnectRequested = true;
        TimeSinceLastReconnect = 0;
    }

    /// <summary>
    /// A disconnect not requested through Disconnect is not reported: a failure while Connecting
    /// falls back to Connecting, and any other goes to Reconnecting, which queues the reconnecting
    /// status and requests a new socket.
    /// </summary>
    private void OnDisconnected(ConnectionState prevState)
    {
        if (manualDisconnectRequested)
        {
            WebSocketSignalRClient.instance.QueueEvent(SignalRClient.instance.OnStatus, "disconnected");
        }
        else
        {
            if (prevState != ConnectionState.Connecting)
            {
                LocklessSetState(ConnectionState.Reconnecting);
            }
            else
            {
                LocklessSetState(ConnectionState.Connecting);
            }
        }
    }

    /// <summary>
    /// Must be polled; each call adds the time since the previous call to all three timers, and the
    /// first call counts from construction.
    /// </summary>
    public void Update()
    {
        bool reconnect = false;
        lock (stateLock)
        {
            DateTime now = DateTime.Now;
            int deltaTimeMS = (int)(now - prevStateTime).TotalMilliseconds;
            TimeInState += deltaTimeMS;
            TimeSinceLastMessage += deltaTimeMS;
            TimeSinceLastReconnect += deltaTimeMS;
            prevStateTime = now;

            if (reconnectRequested)
            {
                reconnect = true;
            }
            else
            {
                if (connectionState == ConnectionState.Connecting || connectionState == ConnectionState.Reconnecting)
                {
                    // While connecting, silence past DisconnectTimeout (30000 ms by default) gives
                    // up. Otherwise a new attempt starts every ReconnectRetryTimeout (2000 ms), or
                    // once silence since the last message and attempt passes KeepAliveTimeout,
                    // since Open resets TimeSinceLastReconnect.
                    if (TimeSinceLastMessage > DisconnectTimeout)
                    {
                        // Disconnect sets manualDisconnectRequested and closes the socket, so the
                        // resulting close event lands in Disconnected and reports "disconnected"
                        // instead of retrying.
                        Disconnect();
                    }
                    else if (Math.Min(TimeSinceLastMessage, TimeSinceLastReconnect) > KeepAliveTimeout || TimeSinceLastReconnect > ReconnectRetryTimeout)
                    {
                        // With the defaults, 2500 ms after the last Open with 5000 ms of silence
                        // gives 2500 > 2000, so a new attempt starts.
                        reconnect = true;
                    }
                }
                else if (connectionState == ConnectionState.Connected)
                {
                    // A dead socket or silence past KeepAliveTimeout enters Reconnecting, whose
                    // handler sets reconnectRequested so that the next Update reopens.
                    if (!ws.IsAlive || TimeSinceLastMessage > KeepAliveTimeout)
                    {
                        LocklessSetState(ConnectionState.Reconnecting);
                    }
                    else if (TimeSinceLastMessage > ConnectionSlowTimeout && !slowConnectionNotified)
                    {
                        slowConnectionNotified = true;
                    }
                }
            }
        }
        if (reconnect)
        {
            Open();
            // Cleared only after Open has replaced ws, so events arriving while the reconnect is
            // pending are dropped by the callbacks' reconnectRequested check.
            reconnectRequested = false;
        }
    }
    Uri negoUrl = null;
    string wsUrlPrefix = null;
    string hostPort = null;
    /// <summary>
    /// Acts only from Disconnected and blocks the calling thread, polling the negotiate download
    /// every 100 ms until it finishes.
    /// </summary>
    public void Connect(string negotiationUrl, Dictionary<string, object> state)
    {
        switch (connectionState)
        {
            case ConnectionState.Disconnected:
                SetState(ConnectionState.Negotiating);
                negoUrl = new Uri(negotiationUrl);
                if (state != null && state.Count > 0)
                {
                    State = state;
                }
                // negoUrl is joined by plain concatenation, so the negotiation URL must end with
                // '/'; the percent-encoded connectionData names hubName, and GetTimestamp fills
                // the _ parameter.
                string fullUrl = negoUrl + "signalr/negotiate?connectionData=%5B%7B%22name%22%3A%22" + hubName + "%22%7D%5D&clientProtocol=1.3&_=" + GetTimestamp(DateTime.Now);
                SignalRLog.Log("fullURL: " + fullUrl);
                WebDownload negotiateRequest = new WebDownload(fullUrl, 30, 3);
                while (!negotiateRequest.isDone)
                {
                    System.Threading.Thread.Sleep(100);
                }
                string responseStr = negotiateRequest.text;
                // With a null reply, the token, URL prefix and timeouts keep their current values
                // and connecting still goes ahead.
                if (responseStr != null)
                {
                    NegotiateResponse response = SignalRSerialization.DeserializeObject<NegotiateResponse>(responseStr);
                    // The reply gives seconds, so 20 becomes 20000 ms.
                    KeepAliveTimeout = (int)response.KeepAliveTimeout * 1000;
                    DisconnectTimeout = (int)response.DisconnectTimeout * 1000;

                    connectionToken = Uri.EscapeDataString(response.ConnectionToken);
                    bool requireHttps = negoUrl.Scheme.ToLowerInvariant() == "https";
                    // https maps to wss and any other scheme to ws; host and port come from the
                    // negotiation URL, and the path comes from the reply.
                    wsUrlPrefix = (requireHttps ? "wss" : "ws") + "://" + negoUrl.Host + ":" + negoUrl.Port + response.Url;
                    Debug.Log("wsUrl: " + wsUrlPrefix);
                }
                SetState(ConnectionState.Connecting);
                Open();
                break;
            default:
                SignalRLog.Log("Already connected...");
                break;
        }
    }

    /// <summary>
    /// Eighteen digits, from the year down to ten-thousandths of a second.
    /// </summary>
    public static string GetTimestamp(DateTime value)
    {
        return value.ToString("yyyyMMddHHmmssffff");
    }

    /// <summary>
    /// Does nothing while Connected. The first socket uses the connect path; any later one closes
    /// and disposes the previous socket and uses the reconnect path.
    /// </summary>
    public void Open()
    {
        WebSocket oldWebSocket = null;
        lock (stateLock)
        {
            if (connectionState == ConnectionState.Connected)
            {
                return;
            }
            oldWebSocket = ws;
            // ws stays null until the new socket is assigned, so callbacks from the old socket
            // fail the sender check in the meantime.
            ws = null;

            TimeSinceLastReconnect = 0;
        }
        if (oldWebSocket == null)
        {
            // tid is the current tick count followed, as text, by one random number from 0 to 10.
            ws = new WebSocket(wsUrlPrefix + "/connect?transport=webSockets&connectionToken=" + connectionToken +
                "&connectionData=%5B%7B%22name%22%3A%22" + hubName + "%22%7D%5D&tid=" + DateTime.Now.Ticks + myRandom.Range(0, 11));
        }
        else
        {
            oldWebSocket.Close();
            ((IDisposable)oldWebSocket).Dispose();
            ws = new WebSocket(wsUrlPrefix + "/reconnect?transport=webSockets&connectionToken=" + connectionToken +
                "&connectionData=%5B%7B%22name%22%3A%22" + hubName + "%22%7D%5D&tid=" + DateTime.Now.Ticks + myRandom.Range(0, 11));
        }
        AttachAndConnect();
    }

    /// <summary>
    /// The finally block closes and disposes the socket even when the abort request throws, and the
    /// exception still propagates.
    /// </summary>
    public void Disconnect()
    {
        manualDisconnectRequested = true;
        if (ws != null)
        {
            var request = (HttpWebRequest)WebRequest.Create(negoUrl + "signalr/abort?transport=webSockets&connectionToken=" + connectionToken +
                "&connectionData=%5B%7B%22name%22%3A%22" + hubName + "%22%7D%5D&");
            try
            {
                request.Timeout = 5000;
                request.GetResponse();
            }
            finally
            {
                ws.Close(CloseStatusCode.Normal, "Disconnected by user");
                ((IDisposable)ws).Dispose();
            }
        }
    }

    /// <summary>
    /// Handlers are attached before ConnectAsync; for wss, only certificates with no policy errors
    /// are accepted, and library log output goes to Unity warnings.
    /// </summary>
    void AttachAndConnect()
    {
        ws.OnClose += _ws_OnClose;
        ws.OnError += ws_OnError;
        ws.OnMessage += ws_OnMessage;
        ws.OnOpen += ws_OnOpen;
        var log = ws.Log;
        log.Level = LogLevel.Debug;
        if (ws.IsSecure) ws.SslConfiguration.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
        log.Output = (data, path) => OutputLog(data);
        ws.ConnectAsync();
    }

    void OutputLog(LogData logData)
    {
        Debug.LogWarning(logData.Message);
    }

    void ws_OnOpen(object sender, EventArgs e)
    {
        manualDisconnectRequested = false;
        lock (stateLock)
        {
            // Events from a replaced socket, or any that arrive while a reconnect is pending, are
            // ignored.
            if (sender != ws || reconnectRequested)
            {
                return;
            }
            // A socket that opens is a sign of life, so the silence before it ends here.
            TimeSinceLastMessage = 0;
        }
        SetState(ConnectionState.Connected);
    }

    /// <summary>
    /// Every accepted message restarts the silence timer, but only text naming this hub is parsed,
    /// and only the first invocation in M is handled.
    /// </summary>
    void ws_OnMessage(object sender, MessageEventArgs e)
    {
        lock (stateLock)
        {
            if (sender != ws || reconnectRequested)
            {
                return;
            }
            TimeSinceLastMessage = 0;
            slowConnectionNotified = false;
        }
        if (e.Data.Contains("\"H\":\"" + hubName + "\""))
        {
            Rootobject rootObj = SignalRSerialization.DeserializeObject<Rootobject>(e.Data);
            if (rootObj.M.Length > 0)
            {

                HubInvocation hubInvocation = rootObj.M[0];
                if (hubInvocation != null)
                {
                    if (hubInvocation.S != null)
                    {
                        // A UserId event is queued when the server's state carries a UserId that
                        // State lacks or that differs by object.Equals; State then becomes the
                        // server's dictionary.
                        if (hubInvocation.S.ContainsKey("UserId"))
                        {
                            if (State.ContainsKey("UserId"))
                            {
                                if (!object.Equals(hubInvocation.S["UserId"], State["UserId"]))
                                {
                                    
                                    WebSocketSignalRClient.instance.QueueEvent(SignalRClient.instance.OnUserId, hubInvocation.S["UserId"].ToString());
                                }
                            }
                            else
                            {
                                WebSocketSignalRClient.instance.QueueEvent(SignalRClient.instance.OnUserId, hubInvocation.S["UserId"].ToString());
                            }
                            
                        }
                        State = hubInvocation.S;
                    }
                    if (hubInvocation.M == "ReturnModelMessage")
                    {
                        WebSocketSignalRClient.instance.QueueEvent(SignalRClient.instance.OnReturnModelMessage, hubInvocation.A[0]);
                    }
                    if (hubInvocation.M == "ReturnModelCommand")
                    {
                        WebSocketSignalRClient.instance.QueueEvent(SignalRClient.instance.OnReturnModelCommand, hubInvocation.A[0]);
                    }
                }
            }
        }
    }

    void ws_OnError(object sender, ErrorEventArgs e)
    {
        lock (stateLock)
        {
            if (sender != ws || reconnectRequested)
            {
                return;
            }
        }
        // Errors change state only while Connecting or Reconnecting; Disconnected then passes
        // through OnDisconnected back to Connecting or Reconnecting, so Update keeps retrying.
        if (connectionState == ConnectionState.Connecting || connectionState == ConnectionState.Reconnecting)
        {
            SetState(ConnectionState.Disconnected);
        }
        SignalRLog.Log("Error: " + e.Message);
    }

    void _ws_OnClose(object sender, CloseEventArgs e)
    {
        lock (stateLock)
        {
            if (sender != ws || reconnectRequested)
            {
                return;
            }
        }
        SetState(ConnectionState.Disconnected);
        SignalRLog.Log(e.Reason + " Code: " + e.Code + " WasClean: " + e.WasClean);
    }

    public void Send(string method, string[] arguments)
    {
        HubInvocation hubInvocation = new HubInvocation
        {
            M = method,
            A = arguments,
            H = hubName
        };
        // State is attached only when non-empty, and the send completion result is discarded; ws
        // must already exist, so Connect must have run.
        if (State.Count > 0)
        {
            hubInvocation.S = State;
        }
        string msg = SignalRSerialization.SerializeObject(hubInvocation);
        Action<bool> callback = s => { };
        ws.SendAsync(msg, callback);
    }
    MyRandom myRandom;
}
public class MyRandom
{
    System.Random rnd;

	public MyRandom ()
	{
		rnd = new System.Random();
	}
    public int Range(int min, int max)
    {
        return rnd.Next(min, max);
    }

    /// <summary>
    /// Returns min when min &gt; max; otherwise it scales NextDouble, so Range(1f, 3f) is
    /// NextDouble() * 2 + 1.
    /// </summary>
    public float Range(float min, float max)
    {
        if (min > max)
        {
            return min;
        }
        return (float)rnd.NextDouble() * (max - min) + min;
    }
}
