/// <summary>
/// Kinds of player id; HashedId is the only one listed.
/// </summary>
public enum PlayerInfoIdType
{
	HashedId
}
