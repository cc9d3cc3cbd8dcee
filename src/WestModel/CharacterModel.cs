/*
 * Holds a character's state: type, level, training, weapon, and damage-over-time and slow effects.
 * Initialize creates the controller and random source. Start resolves module levels at raid sites,
 * fills hit points, links the controller, and creates a Weapon only when the level deals damage.
 * Tick finishes training when BuildTime reaches zero, and InstantBuild and FinishTraining complete
 * training by ticking the remaining time. Every controller change starts or stops the weapon.
 */
using System;
using Newtonsoft.Json;

namespace WestModel
{
    // mutable type for troops.
    public class CharacterModel : TownObjectModel
	{
		public CharacterModel()
		{
		}

		public CharacterModel( CharacterType type, int level, bool attacker, bool isHealing = false )
		{
			Type = type;
			Level = level;
			Attacker = attacker;
			IsHealing = isHealing;
			DestroyPending = false;
		}
		
		// Attributes \\
		
		public CharacterType Type
		{
			get; set;
		}
		
		public int Level
		{
			get; set;
		}

		public long BuildTime
		{
			get; set; // milliseconds:  >= 0
		}
		
		public int BuildLevel
		{
			get; set;
		}

		public CharacterControllerModel CharacterController
		{
			get; set;
		}

		public BaseModel.ModelRandom Random
		{
			get; set;
		}

		[JsonIgnore] public bool IsHealing
		{
			get; set;
		}
		
		[JsonIgnore] public Weapon Weapon
		{
			get; protected set;
		}

		[JsonIgnore] public bool Attacker
		{
			get; protected set;
		}

		[JsonIgnore] public BuildingModel Building
		{
			get; protected set;
		}

		[JsonIgnore] public int DamageDodge
		{
			get;
			set;
		}
		
		[JsonIgnore] public CharacterData Data
		{
			get
			{
                // The data is looked up once by Type and cached, so a later change of Type is not
                // picked up.
                if( data == null )
                {
                    data = GameEconomyData.GetCharacterData( Type );
                }
                return data;
			}
		}

		[JsonIgnore] public override int MaxHitPoints
		{
			get{ return LevelData.HitPoints + HpBoost; }
		}
		
		// lookup CharacterLevelData of the CharacterType at the Level
		[JsonIgnore] public CharacterLevelData LevelData
		{
			get{ return Data.GetLevelData( Level ); }
		}
		
		// lookup the training time from CharacterLevelData of the CharacterType at the BuildLevel
		[JsonIgnore] public int BuildDuration
		{
			// TrainingTime is multiplied by 1000 to match BuildTime's milliseconds, so a
			// TrainingTime of 30 gives 30000.
			get{ return Data.GetLevelData( BuildLevel ).TrainingTime * 1000; }
		}

		// barrel rollers and barrels cannot be controlled
		[JsonIgnore] public bool CanControl
		{
			get
			{
				if( Type == CharacterType.BarrelRoller || Type == CharacterType.Barrel )
				{
					return false;
				}
				return true;
			}
		}

		[JsonIgnore] public int CharacterId
		{
			get{ return Town.GetCharacterId( this ); }
		}
		
		[JsonIgnore] public CardData Card
		{
			get
            {
                // The card is scanned for once and cached. If several cards match, the last one
                // wins; if none match, it stays null and is not searched for again. Later Level
                // changes do not refresh it.
                if( !cardDataChecked )
                {
                    for( int i = 0; i < GameEconomyData.CardData.Count; i++ )
                    {
                        if( GameEconomyData.CardData[ i ].CharacterType == Type && GameEconomyData.CardData[ i ].Rank == Level )
                        {
                            cardData = GameEconomyData.CardData[ i ];
                        }
                    }
                    cardDataChecked = true;
                }
                return cardData;
			}
		}
		
		[JsonIgnore] public string ModuleId
		{
			get;
			set;
		}
		
		public int SlowEffect
		{
			get;
			private set;
		}

		public override void Initialize()
		{
			base.Initialize();
			CharacterController = new CharacterControllerModel();
			CharacterController.SetManager( Manager );
			CharacterController.Initialize();
			Random = new BaseModel.ModelRandom( Manager.GetRandomSeed() );
        }

		public override void Start()
		{
			if( Data == null )
            {
				Debug.LogError( "Missing character data " + Type + " level " + Level );
			}
			
			if( ModuleId != null && Town.RaidSiteType != RaidSiteType.None )
			{
				// In PVE and scout PVE visits, a module character's level comes from the module
				// difficulty for the attacking player's level. A result of 0 keeps the stored
				// level, and other results are clamped to 1..MaxLevel, so 15 with MaxLevel 10
				// becomes 10.
				if( Manager.VisitMode == BaseModel.VisitMode.PVE || Manager.VisitMode == BaseModel.VisitMode.ScoutPVE )
				{
					int level = GameEconomyData.GetModuleDifficulty( Town.RaidSiteType ).GetLevel( Manager.AttackingPlayer.Level, ModuleId, Type );
					if( level != 0 )
					{
						BuildLevel = level;
						Level = level;
						BuildLevel = Math.Max( 1, Math.Min( Data.MaxLevel, BuildLevel ) );
						Level = Math.Max( 1, Math.Min( Data.MaxLevel, Level ) );
					}
				}
			}
			
			// This check comes after the module adjustment because LevelData depends on the final
			// Level.
			if( LevelData == null )
            {
				Debug.LogError( "Missing character data " + Type + " level " + Level );
			}
			
			GridSize = new GridSize( 1, 1 );
            HitPoints = MaxHitPoints;
            CharacterController.SetCharacter( this );
			CharacterController.Changed += OnControllerChange;
			base.Start();
			// Characters whose level deals no damage per second get no Weapon, so Weapon may be
			// null and this class checks it before each use.
			if( LevelData.DamagePerSecond > 0 )
			{
				Weapon = new Weapon( this );
			}
		}

		public override void Tick( long deltaTime )
		{
			// if dead, only the weapon ticks
			if( HitPoints == 0 )
			{
				if( Weapon != null ) Weapon.Tick( deltaTime );
				return;
			}

			// count down the build time of the character, upon completion the character reaches its build level
			if( BuildTime > 0 )
			{
				BuildTime = Math.Max( BuildTime - deltaTime, 0 );
				if( BuildTime == 0 ) // Upgrade Complete
				{
					Level = BuildLevel;
					Debug.Log( "Upgraded " + Type + " to level " + Level );
					NotifyChange( "level" );
					// The upgrade notification is queued only on the client while the town is not
					// yet loaded.
					if( Manager.Mode == BaseModel.ModelManagerMode.Client && !Town.ClientLoaded )
					{
						Town.AddNotificationQueueItem( new NotificationQueueItem() { LocalizationKey = "LOC_UPGRADED", ModelId = ModelId, Name = GameManager.instance.GetCharacterName( Type ), Level = Level.ToString() } );
					}
					Town.Player.AddXP( LevelData.Xp );
				}
			}
			
			base.Tick( deltaTime );
			if( Weapon != null ) Weapon.Tick( deltaTime );
		
			if( dpsEffect > 0 )
			{
				// A zero duration applies dpsEffect once as direct damage. Otherwise each tick
				// deals dps × elapsed ms / 1000, capped by the remaining duration, so dps 40 over
				// 250 ms deals 10.
				if( dpsEffectDuration == 0 )
				{
					TakeDamage( dpsEffect, null, EffectType.Direct );
					dpsEffect = 0;
				}
				else
				{
					TakeDamage( dpsEffect * (int) Math.Min( deltaTime, dpsEffectDuration ) / 1000, null, EffectType.Direct );
					dpsEffectDuration = Math.Max( 0, dpsEffectDuration - deltaTime );
					if( dpsEffectDuration == 0 )
					{
						dpsEffect = 0;
					}
				}
			}
			
			if( SlowEffect != 0 )
			{
				// A slow with zero duration is cleared on the next tick.
				if( slowEffectDuration == 0 )
				{
					SlowEffect = 0;
				}
				else
				{
					slowEffectDuration = Math.Max( 0, slowEffectDuration - deltaTime );
					if( slowEffectDuration == 0 )
					{
						SlowEffect = 0;
					}
				}
			}
		}

		public override bool IsValid()
		{
			return base.IsValid() && Data != null;
		}
		
		public void SetAttacker( bool attacker )
		{
			Attacker = attacker;
		}

		public void SetBuilding( BuildingModel building )
		{
			if( Building != null )
			{
				Building.Changed -= OnBuildingChange;
			}
			
			Building = building;
			
			if( building != null )
			{
				Building.Changed += OnBuildingChange;
			}

			NotifyChange( "building" );
		}

		public void SetLevel( int level )
		{
			// Hit points are reset to the new level's maximum, which also heals any damage.
			Level = level;
			HitPoints = MaxHitPoints;
			NotifyChange( "level" );
		}
		
		// Training costs
		public int GetBuildCostCoins( int targetLevel )
		{
			return Data.GetLevelData( targetLevel ).CostCoins;
		}
		
		public int GetBuildCostGoods( int targetLevel )
		{
			return Data.GetLevelData( targetLevel ).CostGoods;
		}

		public DrillModelResult StartBuild( int targetLevel )
		{
			Debug.Log( "Building " + Type + " to level " + targetLevel );
			BuildLevel = targetLevel;
			// Unlike InstantBuild, this neither checks for an ongoing build nor charges currency.
			BuildTime = BuildDuration;
			NotifyChange( "build" );
			return DrillModelResult.OK;
		}

		public DrillModelResult InstantBuild( int targetLevel )
		{
			if( BuildTime > 0 )
			{
				Debug.LogError( "Already building" );
				return DrillModelResult.AlreadyBuilding;
			}
			if( targetLevel > Data.MaxLevel )
			{
				Debug.LogError( "Tried to build above max level" );
				return DrillModelResult.AlreadyMaxLevel;
			}
			CurrencyModel diamonds = Town.Player.GetCurrency( CurrencyType.Diamonds );
			CharacterLevelData levelData = Data.GetLevelData( targetLevel );
			// The diamond price is the converted coin cost plus the converted goods cost plus the
			// converted training time.
			int cost = GameEconomyData.CurrencyToDiamonds( GetBuildCostCoins( targetLevel ) ) + GameEconomyData.CurrencyToDiamonds( GetBuildCostGoods( targetLevel ) ) + GameEconomyData.TimeToDiamonds( levelData.TrainingTime * 1000 );
			if( diamonds.Value < cost )
			{
				return DrillModelResult.NotEnoughCurrency;
			}
			Debug.Log( "Instant building " + Type + " to level " + targetLevel );
			diamonds.Subtract( cost );
			BuildTime = levelData.TrainingTime * 1000;
			BuildLevel = targetLevel;
			NotifyChange( "build" );
			// Ticking by the full training time finishes at once through the normal completion
			// path (level, notification, XP). That single Tick also advances base state, the
			// weapon and any running effects by the same amount.
			Tick( BuildTime );
			return DrillModelResult.OK;
		}

		public int GetFinishCost()
		{
			return GameEconomyData.TimeToDiamonds( BuildTime );
		}

		public DrillModelResult FinishTraining()
		{
			if( BuildTime == 0 )
			{
				return DrillModelResult.Error;
			}
			CurrencyModel diamonds = Town.Player.Diamonds;
			// The cost covers only the remaining BuildTime.
			int cost = GameEconomyData.TimeToDiamonds( BuildTime );
			if( diamonds.Value < cost )
			{
				return DrillModelResult.Error;
			}
			diamonds.Subtract( cost );
			Tick( BuildTime );
			return DrillModelResult.OK;
		}

		public void Nerf(float multiplier)
		{
			// Scales the current hit points and DPS through the boost values. With 200 HP, a base
			// of 150 and a multiplier of 0.5, the boost is 100 - 150 = -50, so MaxHitPoints
			// becomes 100.
			int hitpointNerf = (int)(this.HitPoints *multiplier);
			this.SetHPBoost(hitpointNerf - this.LevelData.HitPoints);
			if( this.Weapon != null )
			{
				int dpsNerf = (int)(this.Weapon.DamagePerSecond * multiplier);
				this.Weapon.SetBoost(dpsNerf - this.LevelData.DamagePerSecond);
			}
		}

		public void SetDpsEffect( int dps, int duration )
		{
			// A new effect replaces any running one rather than adding to it; the duration is in
			// milliseconds.
			dpsEffect = dps;
			dpsEffectDuration = duration;
		}

		public void SetSlowEffect( int slow, int duration )
		{
			SlowEffect = slow;
			slowEffectDuration = duration;
		}

		// Starts or stops firing with the controller's attack state
		private void OnControllerChange( BaseModel.ModelObject m, string changed, object args )
		{
			// This runs on every controller notification, not only state changes, so StartFiring
			// is called again when a new target arrives during an attack.
			if( Weapon != null )
			{
				if( CharacterController.State == CharacterState.Attack )
				{
					Weapon.StartFiring( CharacterController.AttackTarget );
				}
				else
				{
					Weapon.StopFiring();
				}
			}
		}

		// only position changes of the building are passed on
		private void OnBuildingChange( BaseModel.ModelObject m, string changed, object args )
		{
			if( changed == "position" ) NotifyChange( "building" );
		}
		
        private CharacterData data = null;
        bool cardDataChecked = false;
        private CardData cardData = null;
        private int dpsEffect = 0;
        private long dpsEffectDuration = 0, slowEffectDuration = 0;
    }
}
