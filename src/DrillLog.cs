using UnityEngine;

/// <summary>
/// The client's log line; it goes to the engine log.
/// </summary>
public static class DrillLog
{
	public static void Log(string message)
	{
		Debug.Log(message);
	}
}
