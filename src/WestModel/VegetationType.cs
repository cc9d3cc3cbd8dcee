/*
 * Enumerates tree, cactus and rock variants, from None at zero to Rock3B at 18.
 */
namespace WestModel
{
	public enum VegetationType
	{
		None,
		Tree1,
		Tree2,
		Rock1,
		Tree3,
		Cactus2B,
		Cactus3B,
		Cactus5B,
		CactusS,
		CactusT,
		RockFL,
		RockFS,
		RockR,
		RockSharp,
		RockSmall,
		RockT,
		Rocks3,
		Rock3,
		Rock3B
	}
}
