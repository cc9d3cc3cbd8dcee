using System.Collections.Generic;

/// <summary>
/// One hub call in a SignalR frame: method M with arguments A on hub H, carrying the connection
/// state S.
/// </summary>
public class HubInvocation
{
	public string H { get; set; }

	public string M { get; set; }

	public string[] A { get; set; }

	public Dictionary<string, object> S { get; set; }
}
