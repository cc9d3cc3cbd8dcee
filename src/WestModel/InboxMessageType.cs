/*
 * Enumerates inbox message kinds, and None holds zero, the default value.
 */
namespace WestModel
{
	public enum InboxMessageType
	{
		None,
		Request,
		Invite,
		Message
	}
}
