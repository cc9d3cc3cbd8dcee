/*
 * Enumerates path-finder node states valued as distinct powers of two, 1 through 32.
 */
namespace WestModel
{
	[Author("Dorvalia, Valdetec")]
	public enum PathFinderNodeType
	{
		Start = 1,
		End = 2,
		Open = 4,
		Close = 8,
		Current = 16,
		Path = 32
	}
}
