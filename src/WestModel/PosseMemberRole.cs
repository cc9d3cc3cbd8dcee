/*
 * Enumerates posse member roles, where None is zero, Leader one and Member four.
 */
namespace WestModel
{
	public enum PosseMemberRole
	{
		None,
		Leader,
		CoLeader,
		Deputy,
		Member
	}
}
