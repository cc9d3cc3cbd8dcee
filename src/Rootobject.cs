/// <summary>
/// A SignalR frame from the server; M holds the hub calls it carries.
/// </summary>
public class Rootobject
{
	public HubInvocation[] M { get; set; }
}
