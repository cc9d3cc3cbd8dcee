public enum UpgradeType
{
	Building,
	Guard,
	Recovering,
	AbilityUpgrading,
	Troop,
	CowRaidsiteCooldown,
	HorseRaidsiteCooldown
}
