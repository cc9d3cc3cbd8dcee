using UnityEngine;

/// <summary>
/// The server connection's log line.
/// </summary>
public static class SignalRLog
{
	public static void Log(string message)
	{
		Debug.Log("SignalR: " + message);
	}
}
