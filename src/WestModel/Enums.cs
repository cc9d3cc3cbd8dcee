/*
 * Named values for the model: command results, manager states, characters, currencies, decks,
 * buildings, cards, effects, boosters and blackboard entries, plus a delegate for blackboard
 * changes. Only DrillModelResult.OK sets a value, so every other member takes its position
 * counting from zero, and inserting or reordering members renumbers every member after it.
 */
namespace WestModel
{
	/// <summary>
	/// Outcome of a model command. OK must stay 0: group commands return int 0 for success.
	/// </summary>
	public enum DrillModelResult
	{
		OK = 0,
		/// <summary>
		/// Error is 1 and each later member counts up by one, so Cancelled is 20.
		/// </summary>
		Error,
		InvalidType,
		InvalidPosition,
		NotEnoughCurrency,
		NotEnoughCapacity,
		NotEnoughCards,
		NotEnoughPoints,
		NotBuilding,
		AlreadyBuilding,
		AlreadyMaxAmount,
		AlreadyMaxLevel,
		AlreadyRemoving,
		CooldowndInProgress,
		FortLevelTooLow,
		SaloonLevelTooLow,
		NoFreeCarpenters,
		NoPosse,
		NotSender,
		MismatchAttackers,
		Cancelled
	}

	public enum DrillModelManagerState
	{
		Normal,
		Defending,
		Attacking
	}

	public enum CharacterType
	{
		/// <summary>
		/// None is 0, so a CharacterType field that was never set reads as None; Any sits last, at
		/// 25.
		/// </summary>
		None,
		Sheriff,
		Girl,
		Prospector,
		Shaman,
		Jim,
		Gunslinger,
		TinMan,
		FortyNiner,
		Wrangler,
		Bigfoot,
		GatlingGun,
		Mercenary,
		Ranger,
		Outlaw,
		Deputy,
		OutlawGuard,
		DynamiteLady,
		PinkertonAgent,
		BarrelRoller,
		Barrel,
		Bandit,
		Cowboy,
		Hero,
		Worker,
		Any
	}

	public enum CurrencyType
	{
		/// <summary>
		/// None is 0 and Invalid comes last at 5, so the named currencies are 1 through 4.
		/// </summary>
		None,
		Coins,
		Goods,
		Diamonds,
		Steel,
		Invalid
	}

	public enum DeckName
	{
		/// <summary>
		/// None is 0 and Undefined is last at 11, so the named decks are 1 through 10.
		/// </summary>
		None,
		Basic,
		Silver,
		Premium1,
		Premium2,
		TrainPack1,
		TrainPack2,
		TrainPack3,
		TrainPackGR1,
		TrainPackGR2,
		TrainPackGR3,
		Undefined
	}

	public enum BuildingType
	{
		None,
		Courthouse,
		Saloon,
		Fort,
		Camp,
		RailStation,
		Road,
		PonyExpress,
		MudPit,
		Mine,
		MedicineWagon,
		TownGate,
		Roadblock,
		ProspectorsCabin,
		XmasTree,
		Pumpkin,
		OutlawCamp,
		SheriffsOffice,
		CowPaddock,
		CartStation,
		OilDerrick,
		Bank,
		Barn,
		Farm,
		Furnace,
		SteelStorage,
		OilRefinery,
		Windmill,
		DeputyBuilding,
		DynamiteLadyBuilding,
		PinkertonAgentBuilding,
		SheriffBuilding,
		EarthTotem,
		SkyTotem
	}

	public enum BattleAbilityType
	{
		None,
		Rally,
		Deployment,
		Stun,
		Damage,
		Heal
	}

	/// <summary>
	/// A card id is Name + "_" + rank.
	/// </summary>
	public enum CardName
	{
		None,
		Gunslinger,
		TinMan,
		FortyNiner,
		Wrangler,
		Shaman,
		Ranger,
		Mercenary,
		GatlingGun,
		Bigfoot,
		JakobAmmann,
		GangOfBuckaroos,
		MrGoodyGoods,
		WealthyWilliam,
		FrankJones,
		JamesSpencer,
		SpiritHealer,
		CattleRaidTimer,
		GoldRushRaidTimer
	}

	public enum EffectType
	{
		/// <summary>
		/// Direct is the only member, so default(EffectType) is Direct.
		/// </summary>
		Direct
	}

	public enum BuildingBoostType
	{
		Defense,
		Production
	}

	public enum BoosterType
	{
		None,
		SilverPack,
		ExtraDraw,
		ExtraCard,
		SilverPackBundle,
		StarterBundle,
		StarterBundle2,
		TrickOrTreatBundle,
		XmasBundle
	}

	public enum CharacterState
	{
		/// <summary>
		/// Idle is 0, so a new CharacterState starts as Idle.
		/// </summary>
		Idle,
		Move,
		Attack
	}

	public enum CardSource
	{
		None,
		Start,
		Bought,
		Ad,
		BasicPack,
		SilverPack,
		PremiumPack,
		Merge
	}

	/// <summary>
	/// What the attacking client reports at the end of a raid; None until it reports.
	/// </summary>
	public enum ClientResult
	{
		None,
		Won,
		Lost
	}

	public enum CardFallbackOption
	{
		None,
		KeepValue
	}

	public enum BlackboardEntryType
	{
		Toggle,
		Unlock,
		Counter
	}

	public enum CardEffectType
	{
		None,
		GiveCurrency,
		BuildingUpgradeBoost,
		GuardUpgradeBoost,
		GuardUpgrade,
		AbilityUpgradeBoost,
		PartyBoost,
		RecruitCooldownBoost,
		UnitUpgradeBoost,
		Combine,
		RaidCooldownBoost,
		LevelBoost,
		DPSBoost,
		LootBoost,
		RandomUnit,
		RangeBoost
	}

	public enum BuildingOrientation
	{
		Left,
		Right
	}

	/// <summary>
	/// Ordered by rarity: RecruitCard compares these with less than and greater than.
	/// </summary>
	public enum CardRarityRange
	{
		/// <summary>
		/// Common is 0, so an unset rarity reads as Common, and Legendary at 3 compares greatest.
		/// </summary>
		Common,
		Rare,
		Epic,
		Legendary
	}

	/// <summary>
	/// Receives the kind of blackboard entry that changed and its key.
	/// </summary>
	public delegate void BlackboardChangedHandler(BlackboardEntryType type, string key);
}

/// <summary>
/// Declared outside the WestModel namespace, so it sits in the global namespace.
/// </summary>
public enum RaidSiteModuleType
{
	None
}
