using System;

namespace WestModel
{
	// Handles the activation of Card effects
    public class CardEffects
	{
		// The instant activation of instant cards
		public static DrillModelResult ApplyInstantEffect( DrillModelObject model, CardData cardData )
		{
			// Effect types are checked in turn and the first match decides; a type with no branch
			// here falls through to InvalidType.
			if( cardData.EffectType == CardEffectType.BuildingUpgradeBoost ) return ApplyBuildingUpgradeBoost( model, cardData );
			if( cardData.EffectType == CardEffectType.GuardUpgradeBoost ) return ApplyGuardUpgradeBoost( model, cardData );
			if( cardData.EffectType == CardEffectType.AbilityUpgradeBoost ) return ApplyAbilityUpgradeBoost( model, cardData );
			// Unit upgrade boosts have no instant handler and are always rejected as an invalid
			// type.
			if( cardData.EffectType == CardEffectType.UnitUpgradeBoost ) return DrillModelResult.InvalidType;
			
			if( cardData.EffectType == CardEffectType.RecruitCooldownBoost ) return ApplyRecruitCooldownBoost( model, cardData );
			if( cardData.EffectType == CardEffectType.PartyBoost ) return ApplyPartyBoost( model, cardData );

			if( cardData.EffectType == CardEffectType.GiveCurrency ) return ApplyGiveCurrency( model, cardData );
			// Only a PlayerModel can combine; any other model arrives as null and yields Error.
			if( cardData.EffectType == CardEffectType.Combine ) return ApplyCombineCard( model as PlayerModel, cardData );
			if( cardData.EffectType == CardEffectType.RaidCooldownBoost ) return ApplyRaidCooldownBoost( model, cardData );

			return DrillModelResult.InvalidType;
		}

		public static DrillModelResult ApplyCombineCard( PlayerModel model, CardData cardData )
		{
			if( model == null ) return DrillModelResult.Error;

			BuildingType buildingType = cardData.GetEffectParamEnum<BuildingType>( "buildingType" );
			// A card without a usable building type is rejected before any building is added.
			if( buildingType == BuildingType.None ) return DrillModelResult.InvalidType;

			model.AddExtraBuilding( buildingType );
			return DrillModelResult.OK;
		}

		// Applies a card effect to a single character
		public static DrillModelResult ApplyCharacterEffect( CharacterModel character, CardData cardData )
		{
			// The effect that increases the character's level
			if( cardData.EffectType == CardEffectType.LevelBoost )
			{
				// CardData param boost
				int boost = cardData.GetEffectParamInt( "boost" );
				// SetLevel also refills hit points to the new maximum, so a level boost heals as
				// well.
				character.SetLevel( character.Level + boost );
				return DrillModelResult.OK;
			}

			// The effect that sets building and troop damage boosts and damage dodge
			if( cardData.EffectType == CardEffectType.DPSBoost )
			{
                // Characters without a weapon still get the dodge value, only the damage boosts
                // are skipped.
                if(character.Weapon != null) {
					int buildingBoost = cardData.GetEffectParamInt( "building" );
					int troopBoost = cardData.GetEffectParamInt( "troop" );
					character.Weapon.SetBuildingBoost( buildingBoost );
					character.Weapon.SetTroopBoost( troopBoost );
                }
				// This overwrites any earlier dodge rather than adding to it.
				character.DamageDodge = cardData.GetEffectParamInt( "damagedodge" );
				return DrillModelResult.OK;
			}

			// The effect that sets the preferred loot currency and a damage boost
			if( cardData.EffectType == CardEffectType.LootBoost )
			{
				// CardData params type, boost
				CurrencyType currencyType = cardData.GetEffectParamEnum<CurrencyType>( "type" );
				character.CharacterController.SetPreferredCurrency( currencyType );
				int boost = cardData.GetEffectParamInt( "boost" );
				// Unlike the DPS boost, this assumes the character has a weapon.
				character.Weapon.SetBoost( boost );
				return DrillModelResult.OK;
			}

			// The random unit effect
			if( cardData.EffectType == CardEffectType.RandomUnit )
			{
				// CardData param damageBoost
				int damageBoost = cardData.GetEffectParamInt( "damageBoost" );
				character.Weapon.SetBoost( damageBoost );
				// The delay is in milliseconds, and the controller only counts it down while it is
				// above zero.
				character.CharacterController.SetDelay( 2 );
				character.NotifyChange( "random-unit", cardData );
				return DrillModelResult.OK;
			}

			// The effect that increases range
			if( cardData.EffectType == CardEffectType.RangeBoost )
			{
				// CardData param boost
				float boost = cardData.GetEffectParamFloat( "boost" );
				// The boost is a fraction of the level's attack range, e.g. range 5 with boost 0.2
				// gives an extra 1.
				character.CharacterController.SetRangeBoost( character.LevelData.AttackRange * boost );
				return DrillModelResult.OK;
			}

			return DrillModelResult.InvalidType;
		}

		// An array of the Jim characters CharacterType enums
		public static CharacterType[] GetJimCharacterTypes()
		{
			// A new array is built on each call, so callers may change it freely.
			CharacterType[] jimCharacterTypes =
			{
                CharacterType.Gunslinger, CharacterType.FortyNiner, CharacterType.TinMan,
                CharacterType.Mercenary,  CharacterType.GatlingGun
			};
			return jimCharacterTypes;
		}

		// The first building with a positive build time
		public static BuildingModel GetBuildingUpgradeBoostTarget( TownModel town )
		{
			// Buildings are searched in list order, so the earliest one still building gets the
			// boost.
			for( int i = 0 ; i < town.Buildings.Count ; i++ )
			{
				BuildingModel building = town.Buildings[ i ];
				if( building.BuildTime > 0 ) return building;
			}

			return null;
		}

		// The first building whose guard has a positive build time
		public static BuildingModel GetGuardUpgradeBoostTarget( TownModel town )
		{
			for( int i = 0 ; i < town.Buildings.Count ; i++ )
			{
				BuildingModel building = town.Buildings[ i ];
				if( building.Guard != null && building.Guard.BuildTime > 0 ) return building;
			}
			return null;
		}

		// The first battle ability with a positive upgrade time
		public static BattleAbilityModel GetAbilityUpgradeBoostTarget( PlayerModel player )
		{
			for( int i = 0 ; i < player.BattleAbilities.Count ; i++ )
			{
				BattleAbilityModel battleAbility = player.BattleAbilities[ i ];
				if( battleAbility.UpgradeTime > 0 ) return battleAbility;
			}

			return null;
		}

		// Gets the raid timer card for the RaidSiteType of the raid
		public static CardName GetBoostCardForRaidSiteType( RaidSiteType type )
		{
			switch( type )
			{
			case RaidSiteType.CattleBattle:
				return CardName.CattleRaidTimer;
			case RaidSiteType.GoldRush:
				return CardName.GoldRushRaidTimer;
			default:
				return CardName.None;
			}
		}

		// The upgrade time reduction of a battle ability
		protected static DrillModelResult ApplyAbilityUpgradeBoost( DrillModelObject model, CardData cardData )
		{
			// A non-player model arrives here as null.
			BattleAbilityModel battleAbility = GetAbilityUpgradeBoostTarget( model as PlayerModel );
			if( battleAbility != null )
			{
				int boost = cardData.GetEffectParamInt( "boost" );
				// Card boosts are in seconds and timers in milliseconds; e.g. boost 60 gives
				// 60000, capped at the time left so the timer never goes below zero.
				long timeReduction = Math.Min( boost * 1000, battleAbility.UpgradeTime );
				battleAbility.Tick( timeReduction );
				return DrillModelResult.OK;
			}
			// NotBuilding also covers the case where no ability is being upgraded.
			return DrillModelResult.NotBuilding;
		}

		// The upgrade boost time reduction when upgrading a building
		protected static DrillModelResult ApplyBuildingUpgradeBoost( DrillModelObject model, CardData cardData )
		{
			TownModel town = ( model as PlayerModel ).Town;
			BuildingModel target = GetBuildingUpgradeBoostTarget( town );
			if( target != null )
			{
                int boost = cardData.GetEffectParamInt( "boost" );
				// Same seconds-to-milliseconds rule and cap as the ability boost.
				long timeReduction = Math.Min( boost * 1000, target.BuildTime );
				target.BoostUpgrade( timeReduction );

				return DrillModelResult.OK;
			}
			return DrillModelResult.NotBuilding;
		}

		// The upgrade boost time reduction when upgrading a Guard
		protected static DrillModelResult ApplyGuardUpgradeBoost( DrillModelObject model, CardData cardData )
		{
			TownModel town = ( model as PlayerModel ).Town;
			BuildingModel target = GetGuardUpgradeBoostTarget( town );
			if( target != null )
			{
				int boost = cardData.GetEffectParamInt( "boost" );
				long timeReduction = Math.Min( boost * 1000, target.Guard.BuildTime );
				target.Guard.Tick( timeReduction );
				return DrillModelResult.OK;
			}
			return DrillModelResult.NotBuilding;
		}


		// The Recruit cooldown boost card time reduction
		protected static DrillModelResult ApplyRecruitCooldownBoost( DrillModelObject model, CardData cardData )
		{
			int boost = cardData.GetEffectParamInt( "boost" );
			RecruitModel recruit = ( model as PlayerModel ).Recruit;
			// Whether a cooldown is running is left to BoostCooldown, which also supplies the
			// result.
			return recruit.BoostCooldown( boost * 1000 );
		}


		// The RaidCooldown boosting card time reduction
		protected static DrillModelResult ApplyRaidCooldownBoost( DrillModelObject model, CardData cardData )
		{
			int boost = cardData.GetEffectParamInt( "boost" );
			MapModel map = ( model as PlayerModel ).Map;
			// The card name is passed on so the map can tell which raid timer the card applies to.
			return map.BoostRaidCooldown(boost * 1000, cardData.Name);
		}


		// The Party cooldown boost card time reduction
		protected static DrillModelResult ApplyPartyBoost( DrillModelObject model, CardData cardData )
		{
			int boost = cardData.GetEffectParamInt( "boost" );
			TroopsModel troops = ( model as PlayerModel ).Troops;
			return troops.BoostParty( boost * 1000 );
		}


		// Gives an amount of a currency unless it is already at its maximum
		protected static DrillModelResult ApplyGiveCurrency( DrillModelObject model, CardData cardData )
		{
			CurrencyType currencyType = cardData.GetEffectParamEnum<CurrencyType>( "type" );
			int amount = cardData.GetEffectParamInt( "amount" );

			PlayerModel player = model as PlayerModel;
			CurrencyModel currency = player.GetCurrency( currencyType );

			// Only a currency already at its maximum is refused; an amount that would pass the
			// maximum is still added.
			if( currency.Value >= currency.Max )
			{
				return DrillModelResult.AlreadyMaxAmount;
			}

			currency.Add( amount, false, true );
			return DrillModelResult.OK;
		}
	}
}
