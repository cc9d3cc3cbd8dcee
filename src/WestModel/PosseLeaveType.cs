/*
 * Enumerates posse leave kinds, including kicks, bans and rejected or cancelled invites.
 */
namespace WestModel
{
	public enum PosseLeaveType
	{
		None,
		MemberLeave,
		LeaderLeave,
		RejectInvite,
		CancelInvite,
		RejectRequest,
		CancelRequest,
		Kick,
		Ban
	}
}
