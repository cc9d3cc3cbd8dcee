/*
 * Enumerates ways to join a posse, with None as the zero default.
 */
namespace WestModel
{
	public enum PosseJoinType
	{
		None,
		Open,
		Invite,
		Request
	}
}
