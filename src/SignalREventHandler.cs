/// <summary>
/// Callback for SignalRClient status, user id and request answers; answers may be null.
/// </summary>
public delegate void SignalREventHandler(string message);
