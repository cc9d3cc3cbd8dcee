/*
 * Enumerates waypoint modes of None, Loop or Restart, with None as zero.
 */
namespace WestModel
{
	public enum WaypointMode
	{
		None,
		Loop,
		Restart
	}
}
