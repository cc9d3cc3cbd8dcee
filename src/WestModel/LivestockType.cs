/*
 * Enumerates livestock kinds, and None is zero, the default for unset values.
 */
namespace WestModel
{
	public enum LivestockType
	{
		None,
		Cow,
		Horse
	}
}
