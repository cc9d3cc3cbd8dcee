/// <summary>
/// One player to ask the server's "GetPlayerInfo" about.
/// </summary>
public class PlayerInfoId
{
	public string Id;
	public PlayerInfoIdType Type;
}
