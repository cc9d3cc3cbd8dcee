/// <summary>
/// The settings a build is made with, read from the BuildConfiguration resource.
/// </summary>
public class BuildConfiguration
{
	public static BuildConfiguration Active
	{
		get { return BuildConfigurationManager.Instance.Configuration; }
	}

	public string Branch;
	/// <summary>
	/// "host:port" of the game server.
	/// </summary>
	public string ServerHostPort;
	public bool ServerSecureConnection;
	public bool UseBundles;
}
