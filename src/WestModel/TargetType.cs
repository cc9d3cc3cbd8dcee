/*
 * Enumerates target categories of currency, troops or buildings, with None as zero.
 */
namespace WestModel
{
	public enum TargetType
	{
		None,
		Currency,
		Troops,
		Buildings
	}
}
