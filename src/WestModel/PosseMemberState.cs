/*
 * Enumerates posse membership states, including pending requests, pending invites and bans.
 */
namespace WestModel
{
	public enum PosseMemberState
	{
		None,
		Normal,
		PendingRequest,
		PendingInvite,
		Banned
	}
}
