/// <summary>
/// The server's answer to negotiate: where to connect, the token for it, and the timeouts in seconds.
/// </summary>
public class NegotiateResponse
{
	public string Url { get; set; }

	public string ConnectionToken { get; set; }

	public double KeepAliveTimeout { get; set; }

	public double DisconnectTimeout { get; set; }
}
