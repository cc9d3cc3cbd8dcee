/*
 * Enumerates railroad connection states, and None is zero, the default value.
 */
namespace WestModel
{
	public enum RailroadConnectionType
	{
		None,
		CanConnect,
		Highlighted,
		Connected,
		Unrevealed
	}
}
