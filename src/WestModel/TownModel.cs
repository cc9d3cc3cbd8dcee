/*
 * Holds the state of one town: its buildings, vegetation, characters, occupancy grid and the
 * battle flow that plays out on it. Initialize creates the model lists and the seeded random
 * source, and Start links every child to the town, sets the PVP deployment area, builds the grid
 * and collects the raid targets. Tick creates the characters on first use, ticks them, removes
 * cleared vegetation, decides when a raid or replay ends and releases attackers once the
 * deployment delay runs out. UpdateGrid rebuilds the row-major grid that pathfinding, road logic,
 * blocking and placement queries read, and building changes rebuild it through OnBuildingChange.
 * SetPlayer must be called before the first Tick, because SetupCharacters reads Player.
 */
namespace WestModel
{
	using System.Collections.Generic;
	using Newtonsoft.Json;
	using BaseModel;
	
	public class TownModel : DrillModelObject
	{
		/// <summary>
		/// Manager.Time of the first DeployTroop call. GetDeploymentDelay and Tick subtract it from
		/// the current time to find how much of DeploymentDelayInMillis is left. Start resets it to
		/// 0.
		/// </summary>
		public long DeploymentStartedTime;
		
		public int GridWidth {get;set;}
		public int GridHeight {get;set;}
		
		public ModelList<BuildingModel> Buildings { get; set; }
		public ModelList<VegetationModel> Vegetations { get; set; }
		
		public ModelRandom Random {get;set;}
		
		public string Scene {get;set;}
		
		public List<SpawnPoint> SpawnPoints {get;set;}
		public List<DeploymentArea> DeploymentAreas {get;set;}
		public List<BlockerObject> BlockerObjects {get;set;}
		public List<CustomObject> CustomObjects {get;set;}
		
		public List<RaidSiteModuleObject> RaidSiteModuleObjects {get;set;}
		
		public RaidSiteType RaidSiteType {get;set;}
		
		public int BattleTimeInSeconds {get;set;}
		
		// Do not save.
		[JsonIgnore()]
		public List<NotificationQueueItem> NotificationQueue {get;protected set;}
		
		// Do not save.
		[JsonIgnore()]
		public List<ActiveBattleAbility> ActiveBattleAbilities;
		
		// Do not save.
		[JsonIgnore()]
		public ModelList<CharacterModel> Characters {get;protected set;}
		
		[JsonIgnore()]
		public bool DeploymentStarted;
		
		[JsonIgnore()]
		public bool DeploymentDelayOver;
		
		public Vector3S TownBaseOffset {get;set;}
		
		public int NumCarpenters {get;set;}
		
		/// <summary>
		/// Cached result of NumFreeCarpenters. The value -1 marks the cache as stale, and Start and
		/// every Tick set it back to -1 so the count is recomputed.
		/// </summary>
		private int numFreeCarpenters = 0;
		[JsonIgnore()]
		public int NumFreeCarpenters
		{
			get
			{
				// Worked example: with NumCarpenters 2 and three buildings whose BuildTime is
				// above 0, carpenters falls to -1 and is clamped to 0.
				if (numFreeCarpenters == -1)
				{
					int carpenters = this.NumCarpenters;
					for (int i = 0; i < Buildings.Count; i++)
					{
						BuildingModel building = this.Buildings[i];
						if (building.BuildTime > 0)
						{
							carpenters--;
						}
					}
					
					numFreeCarpenters = System.Math.Max(carpenters, 0);
				}
				
				return numFreeCarpenters;
			}
			
			// The assigned value is ignored. Any assignment only marks the cache stale, so the
			// next get recounts from the buildings.
			set
			{
				numFreeCarpenters = -1;
			}
		}
				
		public long DeploymentDelayInMillis {get;set;}
		public int VegetationSpawnTime {get;set;}
		
		[JsonIgnore()]
		public bool ClientLoaded = false;
		
		[JsonIgnore()]
		public GridBounds townAreaBounds;
		[JsonIgnore()]
		public GridBounds unlockedTownAreaBounds;
		
		
		[JsonIgnore()]
		public PlayerModel Player { get; protected set; }
		
		// Do not save.
		[JsonIgnore()]
		public List<BuildingModel> TargetBuildings {get;protected set;}
		
		// Do not save.
		[JsonIgnore()]
		public BuildingModel GuardBuilding {get;protected set;}
		
		// Do not save.
		[JsonIgnore()]
		public bool InRaid { get; set; }
		
		// Do not save.
		[JsonIgnore()]
		public bool DestroyDefender { get; set; }
		
		// This is a more global "attack" flag. This is true during the whole raid and false only during the resting period (defender can still come outside of the town during the rest of the recovery period). This does not need to be bulletproof.
		[JsonIgnore()]
		public bool HasBeenRaidedSinceLastLogin { get; set; }
		
		// Grid building data is saved, but the grid itself is not.
		protected TownObjectModel[] grid = null;
		/// <summary>
		/// A single shared sentinel object. Grid cells that are off-limits (outside the town areas
		/// or in the town gate lane) and every out-of-range lookup return it, and IsBlocked treats
		/// it as blocked.
		/// </summary>
		protected TownObjectModel gridDummy = null;
		
		protected TownPathFinder pathFinder = null;
		protected RoadLogic roadLogic;
		
		/// <summary>
		/// Path that the healing queue lines up along, from beside the medicine wagon towards a far
		/// free cell. UpdateGrid rebuilds it, and GetQueuePosition samples it through
		/// healingQueueIterator.
		/// </summary>
		private List<GridPosition> healingQueuePath = null;
		private GridPathIterator healingQueueIterator = null;
		
		public TownModel()
			: base()
		{
			
		}
		
		/// <summary>
		/// Runs before Start. The lists get the manager before they are initialized, and Random is
		/// seeded from the manager, so spawn offsets and deploy jitter come from this one seeded
		/// source.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			
			InRaid = false;
			
			// Init model lists and their managers:
			
			Buildings = new ModelList<BuildingModel>();
			Buildings.SetManager(Manager);
			Buildings.Initialize();
			
			Vegetations = new ModelList<VegetationModel>();
			Vegetations.SetManager(Manager);
			Vegetations.Initialize();
			
			Random = new ModelRandom(Manager.GetRandomSeed());
		}
		
		public override void Start()
		{
			// Forces NumFreeCarpenters to recount on first read after loading.
			this.numFreeCarpenters = -1;
			this.NotificationQueue = new List<NotificationQueueItem>();
			this.ActiveBattleAbilities = new List<ActiveBattleAbility>();
			
			this.NumCarpenters = GameEconomyData.CarpenterStartingCount;
			
			// Loaded buildings are linked and subscribed here. AddBuilding subscribes only once
			// the town has started, so each building gets a single OnBuildingChange handler.
			for (int i = 0; i < Buildings.Count; i++)
			{
				BuildingModel building = Buildings[i];
				building.SetTown(this);
				building.Changed += OnBuildingChange;
			}
			
			for (int i = 0; i < Vegetations.Count; i++)
			{
				VegetationModel vegetation = Vegetations[i];
				vegetation.SetTown(this);
			}
			
			base.Start();
			
			// roadLogic and gridDummy must exist before UpdateGrid runs below: UpdateGrid writes
			// gridDummy into blocked cells and passes the finished grid to roadLogic.
			roadLogic = new RoadLogic(this);
			gridDummy = new TownObjectModel();
			
			// SetDeploymentArea reads the courthouse level through GetTownAreasUnlocked, so the
			// buildings must already be linked.
			if(Manager.VisitMode == VisitMode.PVP || Manager.VisitMode == VisitMode.ScoutPVP)
			{
				this.SetDeploymentArea();
			}
			
			// Vegetation is checked against the unlocked areas only in the player's own town, not
			// while visiting or raiding.
			UpdateGrid(Manager.VisitMode == VisitMode.None);
			
			// The targets depend on the visit mode and are collected only after the grid exists.
			CollectTargetBuildings();
			
			// A value of 0 means the save did not set a battle time, so the economy default is
			// used.
			if(this.BattleTimeInSeconds == 0)
			{
				this.BattleTimeInSeconds = GameEconomyData.PVPBattleTime;
			}
			
			if(Manager.VisitMode == VisitMode.None)
			{
				this.CheckIfRaidedSinceLastLogin();
			}
			
			this.DeploymentStarted = false;
			this.DeploymentDelayOver = false;
			this.DeploymentStartedTime = 0;
			// The deployment state always starts clean, whatever was loaded.
			this.DeploymentDelayInMillis = this.GameEconomyData.DeploymentDelayInMillis;
		}
		
		/// <summary>
		/// Existing vegetation that lies outside the unlocked bounds is removed, then every initial
		/// vegetation entry outside those bounds is spawned again. Locked areas are thus reset to
		/// their initial vegetation, while vegetation inside unlocked areas is kept. The method
		/// depends on unlockedTownAreaBounds, which UpdateGrid computes before calling it.
		/// </summary>
		public void CheckVegetationPositions()
		{
			if(this.GameEconomyData.InitialPlayerData.TownData.VegetationData == null ||
				this.Vegetations == null)
			{
				return;
			}
			
			// Indices are gathered first so the list is not changed while it is being scanned.
			List<int> indexOfRemoved = new List<int>();
			
			for(int i=0; i < this.Vegetations.Count; ++i)
			{
				VegetationModel veg = this.Vegetations[i];
				
				// Check if position is out of bounds
				if(veg.GridPosition.x < this.unlockedTownAreaBounds.MinX ||
					veg.GridPosition.x > this.unlockedTownAreaBounds.MaxX ||
					veg.GridPosition.y < this.unlockedTownAreaBounds.MinY ||
					veg.GridPosition.y > this.unlockedTownAreaBounds.MaxY)
				{
					indexOfRemoved.Add(i);
				}
			}
			
			// Do the removal from back to front, because the indices will not go stale like that
			for(int i=indexOfRemoved.Count-1; i>=0 ; --i)
			{
				this.Vegetations.RemoveAt(indexOfRemoved[i]);
			}
			
			
			// Add vegetations and check where they fall under unlocked
			for(int i=0; i < GameEconomyData.InitialPlayerData.TownData.VegetationData.Count; ++i)
			{
				// Entries inside the unlocked bounds are skipped here. Vegetation there is kept
				// from the saved list instead.
				InitialVegetationData vegData = this.GameEconomyData.InitialPlayerData.TownData.VegetationData[i];
				
				if(vegData.GridPositionX < this.unlockedTownAreaBounds.MinX ||
					vegData.GridPositionX > this.unlockedTownAreaBounds.MaxX ||
					vegData.GridPositionY < this.unlockedTownAreaBounds.MinY || 
					vegData.GridPositionY > this.unlockedTownAreaBounds.MaxY)
				{
					GridPosition position = new GridPosition(vegData.GridPositionX, vegData.GridPositionY);
					this.SpawnVegetation(vegData, position);
				}
			}
		}
		
		/// <summary>
		/// Removes the player's combat troops but keeps girls, prospectors and characters that are
		/// in the healing queue. Matches are gathered first and removed afterwards, so the scan
		/// over Characters is not disturbed.
		/// </summary>
		public void ClearTroops()
		{
			List<CharacterModel> remove = new List<CharacterModel>();
			for (int i = 0; i < Characters.Count; i++)
			{
				if(Characters[i].Type != CharacterType.Girl && Characters[i].Type != CharacterType.Prospector && !Characters[i].IsHealing)
				{
					remove.Add(Characters[i]);
				}
			}
			
			for (int i = 0; i < remove.Count; i++)
			{
				Characters.Remove(remove[i]);
			}
		}
		
		/// <summary>
		/// Finds a character whose type and level match the card. Because the loop does not break,
		/// the last match in the list is chosen. Hit points are set to 0 before removal, so
		/// listeners on the character see it die.
		/// </summary>
		public void ClearTroop(TroopCard troop)
		{
			CharacterModel target = null;
			for (int i = 0; i < Characters.Count; i++)
			{
				if(troop.CardData.CharacterType == Characters[i].Type && troop.CardData.Rank == Characters[i].Level)
				{
					target = Characters[i];
				}
			}
			
			if(target != null)
			{
				target.SetHitPoints(0);
				Characters.Remove(target);
			}
		}
		
		/// <summary>
		/// Builds the single first deployment area for a PVP raid, replacing any previous areas. X
		/// position and width come from the economy data, or from the built-in 34,2 and 6x36 when a
		/// configured size is zero. The vertical span is then stretched to cover the unlocked town
		/// areas.
		/// </summary>
		public void SetDeploymentArea()
		{
			DeploymentArea deploymentArea = new DeploymentArea();
			deploymentArea.FirstDeploymentArea = true;
			
			if(this.GameEconomyData.PVPDeploymentAreaSizeX != 0 && 
				this.GameEconomyData.PVPDeploymentAreaSizeY != 0)
			{
				deploymentArea.Position = new GridPosition( this.GameEconomyData.PVPDeploymentAreaStartX, this.GameEconomyData.PVPDeploymentAreaStartY );
				deploymentArea.Size = new GridSize( this.GameEconomyData.PVPDeploymentAreaSizeX, this.GameEconomyData.PVPDeploymentAreaSizeY );
			}
			else
			{
				int startX = 34;
				int sizeX = 6;
				int sizeY = 36;
				
				deploymentArea.Position = new GridPosition( startX, 2 );
				deploymentArea.Size = new GridSize( sizeX, sizeY );
			}
			
			int townAreasUnlocked = this.GetTownAreasUnlocked();
			if(townAreasUnlocked != -1)
			{
				// Area positions are stored relative to the grid centre, so GridHeight/2 is added.
				// Example: GridHeight 40, an area at y -10 with height 20 gives minY 10 and maxY
				// 30, so the deployment area spans y 10 to 30.
				int minY = this.GridHeight;
				int maxY = 0;
				// Takes the first townAreasUnlocked entries in list order. Without a courthouse
				// the count is -1, and the default vertical span above is kept.
				for(int i=0; i < townAreasUnlocked; ++i)
				{
					TownAreaData data = this.GameEconomyData.TownAreaData[i];
					
					minY = System.Math.Min(minY, (int)data.Position.y + this.GridHeight/2);
					maxY = System.Math.Max(maxY, (int)(data.Position.y + this.GridHeight/2 + data.Size.y));
				}
				
				deploymentArea.Position.y = minY;
				deploymentArea.Size.y = maxY-minY;
			}

			if(DeploymentAreas == null)
			{
				DeploymentAreas = new List<DeploymentArea>();
			}
			
			DeploymentAreas.Clear();
			DeploymentAreas.Add(deploymentArea);
		}
	
		public void AddNotificationQueueItem(NotificationQueueItem item)
		{
			this.NotificationQueue.Add(item);
		}
		
		public void FindBoostedRoute(BuildingModel building, List<BuildingModel> roadBlocks)
		{
			this.roadLogic.FindBoostedRoute(building, roadBlocks);
		}
		
		/// <summary>
		/// A town is valid only once it has a non-zero grid size.
		/// </summary>
		public override bool IsValid()
		{
			return this.GridWidth > 0 && this.GridHeight > 0;
		}
		
		// This is where we tick all the submodels.
		public override void Tick(long deltaTime)
		{
			// The free carpenter count is invalidated every tick so it follows BuildTime changes.
			this.numFreeCarpenters = -1;
			if(this.Characters == null)
			{
				// Characters are created lazily on the first tick, when Player is available.
				this.SetupCharacters();
			}
			
			this.Characters.Tick(deltaTime);
			
			base.Tick(deltaTime);
			
			// Loops backwards so removing an element does not skip the next one. Each removal
			// rebuilds the grid, so the cleared cells become free right away.
			for (int i = this.Vegetations.Count - 1; i >= 0; i--)
			{
				VegetationModel vegetation = this.Vegetations[i];
				if(vegetation.Removed)
				{
					this.Vegetations.Remove(vegetation);
					this.UpdateGrid();
					NotifyChange("vegetations", vegetation);
				}
			}
			
			if(Manager.State == DrillModelManagerState.Defending)
			{
				this.CheckRaidState();
				
				if(Manager.VisitMode == VisitMode.Replay)
				{
					this.CheckReplayState();
				}
			}
			
			// The deployment delay starts with the first DeployTroop. Example: delay 3000 ms,
			// started at 10000, now 13001 gives 3000 - 3001 < 0. The block then runs once, because
			// DeploymentDelayOver stops it from repeating.
			if(Manager.State == DrillModelManagerState.Defending && DeploymentStarted && (!DeploymentDelayOver))
			{
				if ((this.DeploymentDelayInMillis - (Manager.Time - DeploymentStartedTime)) < 0 )
				{

					this.DeploymentDelayOver = true;
					// The rally flag timer restarts at the moment the troops are released, and
					// defenders are unpacified only at that point.
					ResetRallyTime();
					NotifyChange ("deploytimeout", null);
					SetAttackersMoving();
					this.SetDefendersPacify(false);
				}
			}
		}
		
		/// <summary>
		/// Pacifies or releases both free defender characters and the guards posted in buildings. A
		/// null list counts as empty.
		/// </summary>
		private void SetDefendersPacify(bool pacified)
		{
			for (int i = 0; i < (Characters == null ? 0 : Characters.Count); i++) 
			{
				if(!Characters[i].Attacker)
				{
					Characters[i].CharacterController.Logic.SetPacified(pacified);
				}
			}
			
			for (int i = 0; i < (Buildings == null ? 0 : Buildings.Count); i++) 
			{
				CharacterModel building = Buildings[i].Guard;
				if(building != null)
				{
					building.CharacterController.Logic.SetPacified(pacified);
				}
			}
		}
		private void SetAttackersPacify(bool pacified)
		{
			for (int i = 0; i < (Characters == null ? 0 : Characters.Count); i++) 
			{
				if(Characters[i].Attacker)
				{
					Characters[i].CharacterController.Logic.SetPacified(pacified);
				}
			}
		}
		/// <summary>
		/// Ends a PVE or PVP raid once the defenders have lost (every target destroyed) or the
		/// attackers have lost. Attackers have lost when no attacker is alive, no unused troop card
		/// is affordable with the remaining deployment points, or the battle time is over outside
		/// the tutorial. The InRaid flag makes the end sequence run only once.
		/// </summary>
		private void CheckRaidState()
		{
			if(Manager.VisitMode == VisitMode.PVE || Manager.VisitMode == VisitMode.PVP)
			{
				bool defendersDead = true;
				bool attackersDead = true;
				
				if(!this.IsTargetDestroyed())
				{
					defendersDead = false;
				}
					
				// One living attacker is enough to keep the raid going.
				for(int i=0; i < Characters.Count; ++i)
				{
					CharacterModel character = Characters[i];
					if(character.Attacker && character.HitPoints > 0)
					{
						attackersDead = false;
						break;
					}
				}
				
				if(this.Manager.Player.Attacker != null)
				{
					// Cheapest unused card with a real character type. If no card qualifies,
					// minCardCost stays int.MaxValue and the check below cannot keep the attackers
					// alive.
					int minCardCost = int.MaxValue;
					for(int i=0; i < this.Manager.Player.Attacker.Troops.Cards.Count; ++i)
					{
						TroopCard troopCard = this.Manager.Player.Attacker.Troops.Cards[i];
						if(troopCard.CardData.CharacterType == CharacterType.None)
						{
							continue;
						}
						
						if(!troopCard.Used && troopCard.CardData.DeploymentCost < minCardCost)
						{
							minCardCost = troopCard.CardData.DeploymentCost;
						}
					}
					
					if(minCardCost <= this.Manager.Player.Attacker.Troops.DeploymentPoints)
					{
						attackersDead = false;
					}
				}
				
				if(this.Manager.Player.Attacker != null)
				{
					if(this.Manager.RaidLogic != null)
					{
						// Timeout in milliseconds. Example: 180 s battle, raid started at 5000,
						// now 185000 gives 180000 - 180000 = 0, and the raid counts as lost for
						// the attacker, even if targets remain.
						if( this.BattleTimeInSeconds*1000 - (this.Manager.Time - this.Manager.RaidLogic.RaidStartTime) <= 0)
						{
							// During the tutorial (step 0 or above) the time limit is not applied.
							if(this.Manager.Player.Attacker.GetTutorialStep() < 0)
							{
								attackersDead = true;
								defendersDead = false;
							}
						}
					}
				}
				
				if(attackersDead || defendersDead)
				{
					// Only do this the first time.
					if(InRaid)
					{
						DestroyDefender = defendersDead;
						
						InRaid = false;
						
						// Both sides are stopped and pacified before the remaining defenders and
						// buildings are destroyed, so no combat carries on after the result.
						SetAttackersIdle();
						SetAttackersPacify(true);
						SetDefendersIdle();
						SetDefendersPacify(true);
						
						if(defendersDead)
						{
							DestroyDefenders();
							DestroyBuildings();
						}
						
						NotifyChange("RaidComplete", null);
					}
				}
			}
		}
		
		/// <summary>
		/// Ends a replay once it has played through or all targets are destroyed. EndStarted on the
		/// attacker's ReplayLogic keeps this from running more than once.
		/// </summary>
		private void CheckReplayState()
		{
			DrillModelManager attackerModelManager = Manager.Player.Attacker.Manager;
			if(attackerModelManager.ReplayLogic != null && !attackerModelManager.ReplayLogic.EndStarted)
			{
				if(attackerModelManager.ReplayLogic.ReplayCompleted || this.IsTargetDestroyed())
				{
					attackerModelManager.ReplayLogic.EndStarted = true;
					
					if(this.IsTargetDestroyed())
					{
						DestroyDefender = true;
						DestroyDefenders();
						DestroyBuildings();
					}
					
					NotifyChange("RaidComplete", null);
				}
			}
		}
		
		/// <summary>
		/// Returns true when every target has 0 hit points or fewer. An empty target list counts as
		/// destroyed.
		/// </summary>
		public bool IsTargetDestroyed()
		{
			for(int i=0; i < TargetBuildings.Count; ++i)
			{
				if(TargetBuildings[i].HitPoints > 0)
				{
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// PVP, replay and PVP scouting target only the courthouse. PVE and PVE scouting target
		/// every oil derrick, cow paddock and cart station. Any other mode leaves the list empty.
		/// </summary>
		protected void CollectTargetBuildings()
		{
			TargetBuildings = new List<BuildingModel>();
			
			if(Manager.VisitMode == VisitMode.PVP || Manager.VisitMode == VisitMode.Replay || Manager.VisitMode == VisitMode.ScoutPVP)
			{
				BuildingModel building = GetBuilding(BuildingType.Courthouse);
				TargetBuildings.Add(building);
			}
			else if (Manager.VisitMode == VisitMode.PVE || Manager.VisitMode == VisitMode.ScoutPVE)
			{
				for (int i = 0; i < Buildings.Count; i++)
				{
					var building = Buildings[i];
					
					if( building.Type == BuildingType.OilDerrick ||
						building.Type == BuildingType.CowPaddock ||
						building.Type == BuildingType.CartStation )
					{
						TargetBuildings.Add(building);						
					}
				}
			}
			
			Debug.Log("Found " + TargetBuildings.Count + " target buildings");
		}
		
		/// <summary>
		/// Only defenders still alive are destroyed, so the same character is not destroyed twice.
		/// </summary>
		private void DestroyDefenders()
		{
			for(int i=0; i < Characters.Count; ++i)
			{
				CharacterModel character = Characters[i];
				if(!character.Attacker && character.HitPoints > 0)
				{
					character.DestroyImmediate();
				}
			}
		}
		
		public void DestroyBuildings()
		{
			for (int i = 0; i < Buildings.Count; i++)
			{
				BuildingModel building = Buildings[i];
				if(building.HitPoints > 0)
				{
					building.DestroyImmediate();
				}
			}
		}
		
		/// <summary>
		/// The grid array is dropped only when the size really changes. The next UpdateGrid then
		/// allocates one of the new size instead of reusing a wrong-sized array.
		/// </summary>
		public void SetGridSize(int gridWidth, int gridHeight)
		{
			if(gridWidth != this.GridWidth || gridHeight != this.GridHeight)
			{
				this.grid = null;
			}
			
			this.GridWidth = gridWidth;
			this.GridHeight = gridHeight;
		}
		
		public void SetPlayer(PlayerModel player)
		{
			this.Player = player;
		}
		
		/// <summary>
		/// Before the town has started, only the list entry and town link are made. Start later
		/// subscribes the building and builds the grid. After start, the grid and healing queue
		/// must follow the new footprint at once.
		/// </summary>
		public void AddBuilding(BuildingModel building)
		{
			this.Buildings.Add(building);
			building.SetTown(this);
			
			if(this.started)
			{
				building.Changed += OnBuildingChange;
				this.UpdateGrid();
				
				if ( this.Player != null && this.Player.Troops != null )
				{
					this.Player.Troops.UpdateHealingQueue();
				}
			}
			
			NotifyChange("buildings", building);
		}
		
		protected void AddCharacter(CharacterModel character)
		{
			this.Characters.Add(character);
			character.SetTown(this);
			
			NotifyChange("characters", character);
		}
		
		protected void AddVegetation(VegetationModel vegetation)
		{
			this.Vegetations.Add(vegetation);
			vegetation.SetTown(this);
			NotifyChange("vegetations", vegetation);
		}
		
		/// <summary>
		/// Once the town has started, the building is started before AddBuilding so it is fully set
		/// up when the grid is rebuilt. Outside the tutorial, a new prospector's cabin also brings
		/// a prospector at the cabin position.
		/// </summary>
		public BuildingModel SpawnBuilding(BuildingType buildingType, int level, GridPosition gridPosition)
		{
			BuildingModel building = new BuildingModel(buildingType, level);
			building.SetManager(this.Manager);
			building.Initialize();
			
			building.SetGridPosition(gridPosition);
			
			if(this.started)
			{
				building.SetTown(this);
				building.Start();
			}
			
			this.AddBuilding(building);
			
			// Tutorial prospector
			if(this.started)
			{
				if(building.Type == BuildingType.ProspectorsCabin)
				{
					if(Player.GetTutorialStep() < 0)
					{
						this.SpawnCharacter(CharacterType.Prospector, 1, gridPosition, false);
					}
				}
			}
			
			return building;
		}
		
		/// <summary>
		/// The character is started before it joins Characters. A delay is passed on only when
		/// positive, so 0 means it can act at once.
		/// </summary>
		public CharacterModel SpawnCharacter(CharacterType type, int level, GridPosition gridPosition, bool attacker, int delay = 0, bool isHealing = false, string moduleId = null)
		{
			CharacterModel character = new CharacterModel(type, level, attacker, isHealing);
			character.SetManager(this.Manager);
			character.Initialize();
			
			character.SetGridPosition(gridPosition);
			character.SetTown(this);
			character.ModuleId = moduleId;
			
			character.Start();
			
			if(delay > 0)
			{
				character.CharacterController.SetDelay(delay);
			}
			
			this.AddCharacter(character);
			
			return character;
		}
		
		/// <summary>
		/// First building with no guard whose current level has at least one garrison slot, or
		/// null.
		/// </summary>
		public BuildingModel GetEmptyBuilding()
		{
			for (int i = 0; i < Buildings.Count; i++)
			{
				BuildingModel building = Buildings[i];
				BuildingLevelData level = this.GameEconomyData.GetBuildingData(building.Type).GetLevelData(building.Level);
				if (building.Guard == null && level.GarrisonSlots > 0)
				{
					return building;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Values are taken from the passed entry. The grid is not rebuilt here, so callers that
		/// need the cells marked must run UpdateGrid.
		/// </summary>
		public void SpawnVegetation(InitialVegetationData vege, GridPosition position)
		{
			VegetationModel vegetation = new VegetationModel(vege.Type);
			vegetation.SetManager(Manager);
			vegetation.Initialize();
			
			vegetation.SetGridPosition(position);
			
			if(started)
			{
				vegetation.SetTown(this);
				vegetation.Start();
			}
			
			
			if(vege == null)
			{
				VegetationData data = this.GameEconomyData.GetVegetationData(vege.Type);
				vegetation.CostType = data.CostType;
				vegetation.BonusType = data.BonusType;
				vegetation.Cost = data.Cost;
				vegetation.Bonus = data.Bonus;
			}
			else
			{
				vegetation.CostType = vege.CostType;
				vegetation.BonusType = vege.BonusType;
				vegetation.Cost = vege.Cost;
				vegetation.Bonus = vege.Bonus;
			}
			
			AddVegetation(vegetation);
		}
		
		/// <summary>
		/// The courthouse level sets building dependencies. Returns -1 when there is no courthouse.
		/// </summary>
		public int GetBuildingDependencyLevel()
		{
			for (int i = 0; i < Buildings.Count; i++)
			{
				BuildingModel building = Buildings[i];
				if (building.Type == BuildingType.Courthouse)
				{
					return building.Level;
				}
			}
			
			return -1;
		}
		
		public int GetBuildingAmount(BuildingType type)
		{
			int buildings = 0;
			for (int i = 0; i < Buildings.Count; i++)
			{
				if (Buildings[i].Type == type)
				{
					buildings++;
				}
			}
			
			return buildings;
		}
		
		/// <summary>
		/// Number of town areas the courthouse level unlocks. Returns -1 when there is no
		/// courthouse, and callers treat that as "no area limits".
		/// </summary>
		public int GetTownAreasUnlocked()
		{
			BuildingModel courthouse = this.GetBuilding(BuildingType.Courthouse);
			if(courthouse != null)
			{
				BuildingLevelData data = this.GameEconomyData.GetBuildingData(BuildingType.Courthouse).GetLevelData(courthouse.Level);
				return data.TownAreasUnlocked;
			}
			
			return -1;
		}
		
		public BuildingModel GetBuilding(BuildingType type)
		{
			for (int i = 0; i < Buildings.Count; i++ )
			{
				BuildingModel building = Buildings[i];
				if(building.Type == type)
				{
					return building;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Returns the first building whose footprint contains the position. If that building
		/// cannot be selected, the result is null even when a later building overlaps the same
		/// cell.
		/// </summary>
		public BuildingModel GetBuilding(GridPosition gridPosition)
		{
			for(int i = 0; i < Buildings.Count; i++)
			{
				BuildingModel building = Buildings[i];
				GridPosition buildingPosition = building.GridPosition;
				GridSize buildingSize = building.Data.GridSize;
				if(IsInside(ref gridPosition, ref buildingPosition, ref buildingSize))
				{
					if(!building.CanBeSelected)
					{
						return null;
					}
					return building;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Half-open test. Example: a 3x3 building at (10,10) contains x 10.0 to 12.999 but not 13.
		/// </summary>
		protected bool IsInside(ref GridPosition gridPosition, ref GridPosition pos, ref GridSize size)
		{
			return gridPosition.x >= pos.x && gridPosition.x < pos.x + size.x && gridPosition.y >= pos.y && gridPosition.y < pos.y + size.y;
		}
		
		/// <summary>
		/// Only Rally is handled, and only one rally entry is kept: an existing one is moved to the
		/// new target and time instead of a second being added. Other ability types change nothing
		/// but still return OK.
		/// </summary>
		public DrillModelResult SetBattleAbility(GridPosition target, long commandStart, int duration, BattleAbilityType type)
		{
			if(type == BattleAbilityType.Rally)
			{
				bool rallyMoved = false;
				
				for(int i=0; i < this.ActiveBattleAbilities.Count; ++i)
				{
					ActiveBattleAbility ability = this.ActiveBattleAbilities[i];
					if(ability.AbilityType == BattleAbilityType.Rally)
					{
						ability.ActivationTime = commandStart;
						ability.Target = target;
						ability.Duration = duration;
						rallyMoved = true;
						break;
					}
				}
				
				if(!rallyMoved)
				{
					this.ActiveBattleAbilities.Add( new ActiveBattleAbility()
					{
						AbilityType = type,
						ActivationTime = commandStart,
						Duration = duration,
						Target = target
					});
				}
			}
			
			return DrillModelResult.OK;
		}
		
		public void ResetRallyTime()
		{
			for(int i=0; i < this.ActiveBattleAbilities.Count; ++i)
			{
				ActiveBattleAbility ability = this.ActiveBattleAbilities[i];
				if(ability.AbilityType == BattleAbilityType.Rally)
				{
					ability.ActivationTime = this.Manager.Time;
					
					break;
				}
			}
		}
		
		/// <summary>
		/// An ability is active while the elapsed time is at most its Duration, end included.
		/// </summary>
		public ActiveBattleAbility GetActiveBattleAbility(BattleAbilityType type)
		{
			for(int i=0; i < this.ActiveBattleAbilities.Count; ++i)
			{
				ActiveBattleAbility ability = this.ActiveBattleAbilities[i];
				if(ability.AbilityType == type &&
					(this.Manager.Time - ability.ActivationTime <= ability.Duration) )
				{
					return ability;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Points attackers at the active rally flag. It attacks the building under the flag if
		/// that building can be attacked and still stands, otherwise it moves to the flag cell.
		/// Shamans are never redirected. With a character given, only that character is handled,
		/// otherwise every controllable living attacker is.
		/// </summary>
		public DrillModelResult CheckRallyFlag(CharacterModel deployedCharacter = null)
		{
			ActiveBattleAbility rallyFlag = this.GetActiveBattleAbility(BattleAbilityType.Rally);
			if(rallyFlag == null)
			{
				return DrillModelResult.OK;
			}
			
			BuildingModel flagTarget = GetBuilding(rallyFlag.Target);
			
			if(deployedCharacter != null && deployedCharacter.Type != CharacterType.Shaman)
			{
				if(flagTarget != null && flagTarget.CanBeAttacked && flagTarget.HitPoints > 0)
				{
					// The time argument is what is left of the rally. Example: activation 5000,
					// duration 8000. After the delay, at time 9000, it is 13000 - 9000 = 4000.
					// While the delay is still running it is the full 8000, because the rally
					// timer restarts when the delay ends.
					deployedCharacter.CharacterController.SetAttackTarget(flagTarget, true, rallyFlag.ActivationTime + rallyFlag.Duration -(this.GetDeploymentDelay() <= 0 ? this.Manager.Time : rallyFlag.ActivationTime), this.GetDeploymentDelay());
				}
				else
				{
					deployedCharacter.CharacterController.SetMoveTarget(rallyFlag.Target, rallyFlag.ActivationTime + rallyFlag.Duration -(this.GetDeploymentDelay() <= 0 ? this.Manager.Time : rallyFlag.ActivationTime), this.GetDeploymentDelay());
				}
			}
			else if(deployedCharacter == null)
			{
				for(int i=0; i < this.Characters.Count; ++i)
				{
					CharacterModel character = this.Characters[i];
					if(character.Attacker && character.CanControl && character.HitPoints > 0 && character.Type != CharacterType.Shaman)
					{
						if(flagTarget != null && flagTarget.CanBeAttacked && flagTarget.HitPoints > 0)
						{
							character.CharacterController.SetAttackTarget(flagTarget, true, rallyFlag.ActivationTime + rallyFlag.Duration - (this.GetDeploymentDelay() <= 0 ? this.Manager.Time : rallyFlag.ActivationTime), this.GetDeploymentDelay());
						}
						else
						{
							character.CharacterController.SetMoveTarget(rallyFlag.Target, rallyFlag.ActivationTime + rallyFlag.Duration - (this.GetDeploymentDelay() <= 0 ? this.Manager.Time : rallyFlag.ActivationTime), this.GetDeploymentDelay());
						}
					}
				}
			}
			
			return DrillModelResult.OK;
		}
		
		/// <summary>
		/// Sums lootable amounts of one currency over completed buildings only: the producer's loot
		/// plus that of every storage of that currency.
		/// </summary>
		public int GetLoot(CurrencyType currencyType)
		{
			int loot = 0;
			
			for (int i = 0; i < this.Buildings.Count; i++)
			{
				BuildingModel building = this.Buildings[i];
				if(building.Completed)
				{
					if(building.Producer != null && building.Producer.Type == currencyType)
					{
						loot += building.Producer.Loot;
					}
					
					for(int j = 0; j < building.Storages.Count; ++j)
					{
						StorageModel storage = building.Storages[j];
						if(storage.Type == currencyType)
						{
							loot += storage.Loot;
						}
					}
				}
			}
			
			return loot;
		}
		
		/// <summary>
		/// Without a path finder (it is created only for client or visit managers) the path is just
		/// the target point, so movers go straight to it.
		/// </summary>
		public List<GridPosition> FindPath(GridPosition position, GridPosition target)
		{
			if(this.pathFinder == null)
			{
				return new List<GridPosition>{ new GridPosition(target) };
			}
			return this.pathFinder.FindPath(position, target);
		}
		
		public List<GridPosition> FindPathToBuilding(GridPosition position, BuildingModel target)
		{
			if(this.pathFinder == null)
			{
				return new List<GridPosition>{ new GridPosition(target.CenterPosition) };
			}
			return this.pathFinder.FindPathToBuilding(position, target);
		}
		
		/// <summary>
		/// Two buildings count as adjacent when, on each axis, their centre distance is at most the
		/// sum of their half sizes, so touching edges count. Example: a 2x2 centred at (5,5) and a
		/// 3x3 centred at (7.5,5): dx 2.5 &lt;= 1 + 1.5, dy 0, so they are adjacent.
		/// </summary>
		public List<BuildingModel> FindAdjacentBuildings(BuildingModel around)
		{
			GridPosition center = around.CenterPosition;
			float xRadius = around.GridSize.x * 0.5f;
			float yRadius = around.GridSize.y * 0.5f;
			
			List<BuildingModel> adjacent = new List<BuildingModel>();
			for (int i = 0; i < this.Buildings.Count; i++)
			{
				if(this.Buildings[i] == around)
				{
					continue;
				}
				
				GridPosition position = this.Buildings[i].CenterPosition;
				GridPosition distance = position - center;
				distance.x = System.Math.Abs(distance.x);
				distance.y = System.Math.Abs(distance.y);
				
				float maxX = xRadius + this.Buildings[i].GridSize.x * 0.5f;
				float maxY = yRadius + this.Buildings[i].GridSize.y * 0.5f;
				
				if(distance.x <= maxX && distance.y <= maxY)
				{
					adjacent.Add(this.Buildings[i]);
				}
			}
			return adjacent;
		}
		
		/// <summary>
		/// Unlike FindPath, there is no fallback here, so it can be used only once UpdateGrid has
		/// created the path finder.
		/// </summary>
		public GridPosition GetAttackPosition(GridPosition position, TownObjectModel target, float distance)
		{
			return this.pathFinder.GetAttackPosition(position, target, distance);
		}
		
		public void FreeAttackPosition(GridPosition attackPosition)
		{
			this.pathFinder.FreeAttackPosition(attackPosition);
		}
		
		public GridPosition FindTownMovementPosition(GridPosition p)
		{
			if(pathFinder == null)
			{
				return p;
			}
			return this.pathFinder.FindTownMovementPosition(p);
		}
		
		public bool ReleaseTownMovementPosition(GridPosition p)
		{
			if(pathFinder == null)
			{
				return false;
			}
			return this.pathFinder.ReleaseTownMovementPosition(p);
		}
		
		/// <summary>
		/// The grid is row-major. Example: with GridWidth 40, cell (3,2) is index 2*40+3 = 83.
		/// Out-of-range coordinates return gridDummy, so callers see the edge as blocked instead of
		/// indexing outside the array.
		/// </summary>
		public TownObjectModel GetGridObject(int x, int y)
		{
			if(x >= 0 && x < GridWidth && y >= 0 && y < GridHeight)
			{
				return this.grid[(y * this.GridWidth) + x];
			}
			
			return gridDummy;
		}
		
		/// <summary>
		/// Same lookup with a margin: with safeZone 2 on a 40-wide grid, only x from 2 to 37 read
		/// the grid, and everything else returns gridDummy.
		/// </summary>
		public TownObjectModel GetGridObject(int x, int y, int safeZone)
		{
			if(x >= 0 + safeZone && x < GridWidth - safeZone && y >= 0 + safeZone && y < GridHeight - safeZone)
			{
				return this.grid[(y * this.GridWidth) + x];
			}
			
			return gridDummy;
		}
		
		/// <summary>
		/// Later passes overwrite earlier ones: the gate lane, then buildings, then locked town
		/// areas, then cells outside all areas, then vegetation. The finished grid goes to
		/// roadLogic and the path finder, and the healing queue path is recomputed from it.
		/// </summary>
		public void UpdateGrid(bool checkVegetations = false)
		{
			if (this.grid == null)
			{
				// The array is allocated from the current size only when missing. SetGridSize
				// clears it when the size changes.
				this.grid = new TownObjectModel[this.GridWidth * this.GridHeight];
			}
			else
			{
				for (int i = 0; i < this.grid.Length; i++)
				{
					this.grid[i] = null;
				}
			}
			
			// In the player's own town, the full-height column strip under the town gate is marked
			// off-limits. The gate building then overwrites its own cells in the building pass.
			if (Manager.VisitMode == VisitMode.None)
			{
				// Mark opening gate area
				BuildingModel gate = this.GetBuilding(BuildingType.TownGate);
				if (gate != null && gate.GridSize != null)
				{
					int buildingX = (int)gate.GridPosition.x;
					for (int x1 = buildingX; x1 < buildingX + gate.GridSize.x; x1++)
					{
						for (int y = 0; y < this.GridHeight; y++)
						{
							this.grid[(y * this.GridWidth) + x1] = this.gridDummy;
						}
					}
				}
			}
			
			// Go through buildings
			for (int j = 0; j < this.Buildings.Count; j++)
			{
				BuildingModel building = this.Buildings[j];
				int buildingX = (int)building.GridPosition.x;
				int buildingY = (int)building.GridPosition.y;
				int buildingSizeX = building.Data.GridSize.x;
				int buildingSizeY = building.Data.GridSize.y;
				
				// Mark building blocks
				for (int y = buildingY; y < buildingY + buildingSizeY; y++)
				{
					for (int x1 = buildingX; x1 < buildingX + buildingSizeX; x1++)
					{
						this.grid[(y * this.GridWidth) + x1] = building;
					}
				}
			}
			
			// Mark Area Blocks
			int townAreasUnlocked = GetTownAreasUnlocked();
			if(townAreasUnlocked != -1 && this.GameEconomyData.TownAreaData != null 
					&& this.GameEconomyData.TownAreaData.Count > 0)
			{
				// One blocker per locked area index, shared by all cells of that area, so
				// IsBlocked can identify it. Entries below townAreasUnlocked stay null and are
				// never used, because only locked areas are written.
				BlockerModel[] blockers = new BlockerModel[this.GameEconomyData.TownAreaData.Count];
				for(int i=townAreasUnlocked; i < blockers.Length; ++i)
				{
					blockers[i] = new BlockerModel();
					blockers[i].index = i;
				}
				
				this.townAreaBounds = new GridBounds();
				this.unlockedTownAreaBounds = new GridBounds();
				
				for(int i=0; i < this.GameEconomyData.TownAreaData.Count; ++i)
				{
					TownAreaData blockerData = this.GameEconomyData.TownAreaData[i];
					
					// Area data is stored relative to the grid centre. Example: GridWidth 40 and
					// Position.x -10 give column 10.
					int x = (int)blockerData.Position.x + GridWidth/2;
					int y = (int)blockerData.Position.y + GridHeight/2;
					int sizeX = blockerData.Size.x;
					int sizeY = blockerData.Size.y;
					int index = blockerData.Index;
					
					this.townAreaBounds.Encapsulate( new GridBounds( x,y,sizeX,sizeY ) );
					
					// The comparison uses the area's Index field, while the unlocked deployment
					// span in SetDeploymentArea uses list order.
					if(index >= townAreasUnlocked)
					{
						for(int j=y; j < y + sizeY; ++j)
						{
							for(int k=x; k < x + sizeX; ++k)
							{
								this.grid[(j * this.GridWidth) + k] = blockers[index];
							}
						}
					}
					else
					{
						this.unlockedTownAreaBounds.Encapsulate(new GridBounds(x, y, sizeX, sizeY));
					}
				}
				
				// Rows and columns outside the combined town area bounds get gridDummy, so nothing
				// can path or be placed there.
				for(int y= 0; y < this.GridHeight; ++y)
				{
					if(y < this.townAreaBounds.MinY || y >= this.townAreaBounds.MaxY)
					{
						for(int x=0; x < this.GridWidth; ++x)
						{
							this.grid[(y * this.GridWidth) + x] = this.gridDummy;
						}
					}
					else
					{
						for(int x=0; x < this.townAreaBounds.MinX; ++x)
						{
							this.grid[(y * this.GridWidth) + x] = this.gridDummy;
						}
						
						for(int x=this.townAreaBounds.MaxX; x < this.GridWidth; ++x)
						{
							this.grid[(y * this.GridWidth) + x] = this.gridDummy;
						}
					}
				}
			}
			
			// This must run after the bounds above are computed, because CheckVegetationPositions
			// reads unlockedTownAreaBounds.
			if(checkVegetations)
			{
				this.CheckVegetationPositions();
			}
			
			for (int k = 0; k < this.Vegetations.Count; k++)
			{
				VegetationModel vegetation = this.Vegetations[k];
				int vegetationAreaMinX = (int)vegetation.GridPosition.x;
				int vegetationAreaMinY = (int)vegetation.GridPosition.y;
				int vegetationAreaSizeX = vegetation.GridSize.x;
				int vegetationAreaSizeY = vegetation.GridSize.y;
				
				// Mark vegetation blocks
				for (int y = vegetationAreaMinY; y < vegetationAreaMinY + vegetationAreaSizeY; y++)
				{
					for (int x = vegetationAreaMinX; x < vegetationAreaMinX + vegetationAreaSizeX; x++)
					{
						this.grid[(y * this.GridWidth) + x] = vegetation;
					}
				}
			}
			
			if(roadLogic != null)
			{
				this.roadLogic.UpdateGrid(this.grid, this.GridWidth, this.GridHeight);
			}
			
			if(Manager.Mode == ModelManagerMode.Client || Manager.IsVisitManager)
			{
				// The path finder is created once and reset on every rebuild so it reads the new
				// grid.
				if(this.pathFinder == null)
				{
					this.pathFinder = new TownPathFinder(this);
				}
				this.pathFinder.Reset();
			}
			
			BuildingModel medicineWagon = GetBuilding(BuildingType.MedicineWagon);
			
			if(this.pathFinder != null && medicineWagon != null)
			{
				// The queue starts 2.5 cells right of the medicine wagon origin. The path to the
				// furthest free cell is found, the start is appended, and the list is reversed so
				// the path begins at the wagon end.
				GridPosition start = new GridPosition();
				start.x = medicineWagon.GridPosition.x + 2.5f;
				start.y = medicineWagon.GridPosition.y;

				GridPosition end = this.FindFurthestGridPosition(start);
				this.healingQueuePath = this.pathFinder.FindPath(start, end);
				this.healingQueuePath.Add(new GridPosition(start));
				this.healingQueuePath.Reverse();
				
				this.healingQueueIterator = new GridPathIterator(this.healingQueuePath);
			}
			else
			{
				// Without a path finder or medicine wagon, a two-point stub path is used so
				// healingQueueIterator is never null.
				this.healingQueuePath = new List<GridPosition>();
				this.healingQueuePath.Add(new GridPosition(0, 0));
				this.healingQueuePath.Add(new GridPosition(1, 0));
				this.healingQueueIterator = new GridPathIterator(this.healingQueuePath);
			}
		}
		
		/// <summary>
		/// Dispatches change events from buildings by name. Position and level changes rebuild the
		/// grid and healing queue. A building whose hit points reach 0 is reported as destroyed and
		/// rebuilds the grid. Other hit point changes with arguments are passed on as damage.
		/// Guard, saloon and some level events are forwarded unchanged.
		/// </summary>
		protected void OnBuildingChange(ModelObject m, string changed, object args)
		{
			if (changed == "position" ||
				changed == "level")
			{
				this.UpdateGrid();
				Player.Troops.UpdateHealingQueue();
				NotifyChange("building", args);
			}
			
			if (changed == "medicineposition" )
			{
				this.Player.Troops.UpdateHealingQueue();
			}
			if(changed == "ponylevel" ||
				changed == "fortlevel" ||
				changed == "courthouselevel")
			{
				NotifyChange(changed, args);
			}
			
			if (changed == "hitpoints")
			{
				// Only objects with hit points are expected here, and only buildings rebuild the
				// grid.
				var targetModel = m as TownObjectModel;
				if(targetModel.HitPoints == 0)
				{
					NotifyChange("destroyed", targetModel);
					
					if( targetModel is BuildingModel )
					{
						this.UpdateGrid();
					}
				}
				else if(args != null)
				{
					NotifyChange("damage", args);
				}
			}
			
			if(changed == "guard")
			{
				NotifyChange("guard", args);
			}
			
			if(changed == "saloon")
			{
				NotifyChange("saloon", args);
			}
		}
		
		/// <summary>
		/// The upgrade is allowed only if the rail station exists, is below the requested level and
		/// is not under construction, and the courthouse meets that level's requirement. The level
		/// data is read before these checks.
		/// </summary>
		public bool CanUpgradeRailStation(int level)
		{
			BuildingModel railStation = this.GetBuilding(BuildingType.RailStation);
			BuildingModel courthouse = this.GetBuilding(BuildingType.Courthouse);
			
			int courthouselevelRequired = this.GameEconomyData.GetBuildingData(BuildingType.RailStation).GetLevelData(level).CourthouseLevelRequired;
			
			return railStation != null && railStation.Level < level && railStation.BuildTime == 0 && courthouse != null && !(courthouse.Level < courthouselevelRequired);
		}
		
		public bool IsRailStationUpgraded()
		{
			BuildingModel railStation = this.GetBuilding(BuildingType.RailStation);
			
			// Only level 2 exactly counts as upgraded.
			if(railStation != null && railStation.Level == 2)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Called from the first Tick. It subscribes to troop changes even during the tutorial, but
		/// spawns nothing until the tutorial step is negative. Townsfolk and the healing queue
		/// appear only at home or on a plain visit. Troops and PVE spawn points are handled in
		/// every mode.
		/// </summary>
		public void SetupCharacters()
		{
			this.Characters = new ModelList<CharacterModel>();
			this.Characters.SetManager(Manager);
			this.Characters.Start();
			
			this.Player.Troops.Changed += OnTroopsChange;
			
			if(this.Player.GetTutorialStep() >= 0)
			{
				return;
			}
			
			if(Manager.VisitMode == VisitMode.None || Manager.VisitMode == VisitMode.Visit)
			{
				this.SpawnTownCharacters();
				this.SpawnHealingQueueCharacters();
			}
			this.SpawnTroopCharacters();
			this.SpawnPVECharacters();
		}
		
		/// <summary>
		/// Five girls start at the courthouse origin, or at (20,20) without a courthouse, and each
		/// prospector's cabin gets one prospector at its position.
		/// </summary>
		public void SpawnTownCharacters()
		{
			GridPosition defaultPosition = this.GetBuildingPosition(BuildingType.Courthouse);
			if(defaultPosition == null)
			{
				defaultPosition = new GridPosition(20, 20);
			}
			
			for(int i=0; i < 5; ++i)
			{
				this.SpawnCharacter(CharacterType.Girl, 1, defaultPosition, false);
			}
			
			for (int i = 0; i < this.Buildings.Count; i++) 
			{
				BuildingModel building = this.Buildings[i];
				if(building.Type == BuildingType.ProspectorsCabin)
				{
					this.SpawnCharacter(CharacterType.Prospector, 1, building.GridPosition, false);
				}
			}
		}
		
		/// <summary>
		/// At home the player's cards are used and injured ones are skipped. In PVP, PVP scouting
		/// and replay the Defenders list is used and injured cards are not skipped. In every case
		/// characters are spawned with isAttacker false and, when the card has a camp, linked to
		/// that building.
		/// </summary>
		public void SpawnTroopCharacters()
		{
			if(this.pathFinder != null)
			{
				this.pathFinder.RefreshGrids();
			}
			
			List<TroopCard> troops = this.Player.Troops.Cards;
			bool attacker = false;
			if(Manager.VisitMode == VisitMode.PVP || Manager.VisitMode == VisitMode.ScoutPVP || Manager.VisitMode == VisitMode.Replay)
			{
				troops = this.Player.Troops.Defenders;
				attacker = true;
			}
			
			for(int i=0; i < troops.Count; ++i)
			{
				TroopCard card = troops[i];
				if(attacker != true && card.Injured)
				{
					continue;
				}
				var character = this.SpawnTroopCharacter(card.CardId, null, false, false, card);
				if(character != null && card.CampId != 0)
				{
					var building = this.GetBuilding(card.CampId);
					character.SetBuilding(building);
				}
			}
		}
		
		protected void SpawnPVECharacters()
		{
			if(this.SpawnPoints != null)
			{
				// Difficulty filtering applies only to raid site towns visited in PVE or PVE
				// scouting, and only to spawn points tagged with a module id.
				bool raidsiteModule = this.RaidSiteType != RaidSiteType.None && (Manager.VisitMode == VisitMode.ScoutPVE || Manager.VisitMode == VisitMode.PVE);
				for(int i=0; i < this.SpawnPoints.Count; ++i)
				{
					SpawnPoint spawnPoint = this.SpawnPoints[i];
					
					for(int amountIter=0; amountIter < spawnPoint.CharacterAmount; ++amountIter)
					{
						if(spawnPoint.ModuleId != null && raidsiteModule)
						{
							int level = GameEconomyData.GetModuleDifficulty(RaidSiteType).GetLevel(Manager.AttackingPlayer.Level, spawnPoint.ModuleId, spawnPoint.CharacterType);
							if(level == -1)
							{
								continue; // Don't spawn this unit
							}
						}
						
						// The spawn point cell is converted to its centre by adding 0.5.
						GridPosition gridPosition = new GridPosition(spawnPoint.Position);
						gridPosition.x += 0.5f;
						gridPosition.y += 0.5f;

						int randomBits = 128;
						if (spawnPoint.Radius > 0)
						{
							// A random angle and a distance scaled by the square root of a random
							// fraction spread units evenly over a disc of the given radius.
							// Example: radius 4 with draws 32 and 64 out of 128 gives angle pi/2
							// and distance 4*sqrt(0.5), about 2.83, so the offset is (0, 2.83).
							FixedPoint spawnAngle = FixedPoint.PI * (FixedPoint)2 * (FixedPoint)Random.Next(randomBits) / (FixedPoint)randomBits;
							FixedPoint spawnDistance = (FixedPoint)spawnPoint.Radius * FixedPoint.Sqrt((FixedPoint)Random.Next(randomBits) / (FixedPoint)randomBits);
							gridPosition.x += (float)(spawnDistance * FixedPoint.Cos(spawnAngle));
							gridPosition.y += (float)(spawnDistance * FixedPoint.Sin(spawnAngle));
						}

						CharacterModel character = this.SpawnCharacter(spawnPoint.CharacterType, spawnPoint.CharacterLevel, gridPosition, false, 0, false, spawnPoint.ModuleId);
						if (spawnPoint.WaypointMode != WaypointMode.None)
						{
							character.CharacterController.SetWaypoints(spawnPoint.WaypointMode, spawnPoint.Waypoints);
						}
					}
					
				}
			}
		}
		
		/// <summary>
		/// "add" spawns a character for the new card and "remove" clears the matching one. Both
		/// queue events spawn queue characters, and "healing-change" does nothing.
		/// </summary>
		protected void OnTroopsChange(ModelObject m, string changed, object args)
		{
			if (changed == "add")
			{
				TroopCard card = args as TroopCard;
				this.SpawnTroopCharacter(card.CardId, null, false, false, card);
			}
			else if (changed == "remove")
			{
				TroopCard card = args as TroopCard;
				this.ClearTroop(card);
			}
			else if(changed == "healing-change")
			{
			}
			else if(changed == "begin-healing")
			{
				this.SpawnHealingQueueCharacters();
			}
			else if(changed == "start-healing")
			{
				this.SpawnHealingQueueCharacters();
			}
		}
		
		/// <summary>
		/// Nothing is spawned while defending. Cards that already have a QueueCharacter are
		/// skipped, so repeated calls add no duplicates. Jim cards never get a queue character, but
		/// they keep their index, so later cards keep their positions.
		/// </summary>
		protected void SpawnHealingQueueCharacters()
		{
			if(Manager.State == DrillModelManagerState.Defending)
			{
				return;
			}

			if(this.Player.Troops.HealingQueue.Count > 0 )
			{
				for(int i=0; i < this.Player.Troops.HealingQueue.Count; ++i)
				{
					TroopCard troopCard = this.Player.Troops.HealingQueue[i];
					if(troopCard.CardData.CharacterType == CharacterType.Jim)
					{
						continue;
					}
					if(troopCard.QueueCharacter == null)
					{
						this.SpawnCharacterForHealing(troopCard, i);
					}
				}
			}
		}
		
		/// <summary>
		/// Position 0 is the spot just beside the wagon, a negative position is one cell further
		/// right, and positive positions lie along the queue path. The result is clamped to the
		/// grid. Example: path length 3 with 10 queued gives spacing min(0.5, 0.3) = 0.3, so
		/// position 4 is 1.2 along the path.
		/// </summary>
		public GridPosition GetQueuePosition(int position)
		{
			BuildingModel medicineWagon = this.GetBuilding(BuildingType.MedicineWagon);
			if(medicineWagon == null)
			{
				return new GridPosition(this.GridWidth/2, this.GridHeight/2);
			}
			
			GridPosition end = new GridPosition();
			end += medicineWagon.GridPosition;
			
			float queueSpacing = 0.5f;
			if (this.Player.Troops.HealingQueue.Count > 0)
			{
				queueSpacing = System.Math.Min(queueSpacing, this.healingQueueIterator.PathLength / this.Player.Troops.HealingQueue.Count);
			}
			
			if (position == 0)
			{
				end.x = end.x + 2.5f;
				end.y = end.y + 1.5f;
			}
			else if (position < 0)
			{
				end.x = end.x + 3;
				end.y = end.y + 1.5f;
			}
			else
			{
				end = healingQueueIterator.GetPositionOnPath(position * queueSpacing);
			}
					
			if (end.x < 0)
			{
				end.x = 0;
			}
			
			if (end.y < 0)
			{
				end.y = 0;
			}

			if (end.x > this.GridWidth)
			{
				end.x = this.GridWidth;
			}
				
			if (end.y > this.GridHeight)
			{
				end.y = this.GridHeight;
			}

			return end;
		}
		
		/// <summary>
		/// The medicine wagon must exist, since its position is read directly. The card keeps a
		/// reference to the character so it is not spawned twice, and the character is ticked once
		/// before being sent to its queue spot.
		/// </summary>
		protected void SpawnCharacterForHealing(TroopCard troopCard, int queuePosition)
		{
			CharacterType type = troopCard.CardData.CharacterType;
			int level = troopCard.CardData.Rank;
			GridPosition defaultPosition = this.GetBuilding(BuildingType.MedicineWagon).GridPosition;
			
			CharacterModel character = this.SpawnCharacter(type, level, defaultPosition, false, 0, true);
			troopCard.QueueCharacter = character;
			character.CharacterController.SetHealingQueuePosition(queuePosition);
			
			character.Tick(0);
			character.CharacterController.SetIdleTarget(GetQueuePosition(queuePosition));
		}
		
		/// <summary>
		/// Falls back to a multiplier of 1 when the wagon, its data or its level data is missing.
		/// </summary>
		public float GetRecoveryMultiplier()
		{
			BuildingModel medicineWagon = this.GetBuilding(BuildingType.MedicineWagon);
			
			if(medicineWagon == null)
			{
				Debug.Log("No medicine wagon in town!");
				return 1f;
			}
			
			BuildingData medicineWagonData = this.GameEconomyData.GetBuildingData(BuildingType.MedicineWagon);
			
			if(medicineWagonData == null)
			{
				Debug.Log("No medicine wagon data in GED");
				return 1f;
			}
			
			BuildingLevelData medicineLevelData = medicineWagonData.GetLevelData(medicineWagon.Level);
			
			if(medicineLevelData == null)
			{
				Debug.Log("No medicine wagon level data in GED");
				return 1f;
			}
			
			return medicineLevelData.RecoveryMultiplier;
		}
		
		/// <summary>
		/// Returns null, spawning nothing, for cards with no character type, for Jim cards on the
		/// defending side, and for defending troops away from home whose level has no defense. A
		/// Jim card on the attack becomes a random type drawn from the attacking player's town
		/// random. Attackers are sent to the rally flag at once.
		/// </summary>
		protected CharacterModel SpawnTroopCharacter(string cardId, GridPosition spawnPosition, bool isAttacker, bool isDeployed, TroopCard troop, int delay = 0)
		{
			CardData cardData = this.GameEconomyData.GetCardData(cardId);
			CharacterType characterType = cardData.CharacterType;
			if (characterType == CharacterType.None)
			{
				return null;
			}
			
			// check if this is a jim to handle the transformation
			if(characterType == CharacterType.Jim)
			{
				// only allow jim for attackers
				if(!isAttacker)
				{
					return null;
				}
				
				CharacterType[] jimList = CardEffects.GetJimCharacterTypes();
				
				ModelRandom random = this.Player.Attacker.Town.Random;
				
				characterType = random.GetRandomElement<CharacterType>(jimList);
			}
			
			// A defense of 1 leaves the character unchanged. Any other value nerfs it after card
			// effects are applied.
			float defense = 1;
			if (isAttacker == false && (this.Manager.VisitMode != VisitMode.None))
			{
				CharacterLevelData levelData = this.GameEconomyData.GetCharacterData(characterType).GetLevelData(cardData.Rank);
				if(levelData.Defense <= 0f)
				{
					return null;
				}
				defense =  levelData.Defense;
			}
			
			if(spawnPosition == null)
			{
				spawnPosition = GetTroopSpawnPosition(troop);				
			}
			
			CharacterModel character = SpawnCharacter(characterType, cardData.Rank, spawnPosition, isAttacker, delay);
			character.CharacterController.SetDeployed(isDeployed);
			
			if (cardData.EffectType != CardEffectType.None)
			{
				CardEffects.ApplyCharacterEffect(character, cardData);
			}
			
			if(defense != 1)
			{
				character.Nerf(defense);
			}
			
			character.Tick(0);
		
			if(isAttacker == true)
			{
				CheckRallyFlag(character);
			}
			
			return character;
		}
		
		/// <summary>
		/// Static blocker rectangles are checked first (half-open). Then the grid cell is blocked
		/// when it is off-limits, vegetation or a locked area. Buildings and empty cells are not
		/// blocked.
		/// </summary>
		public bool IsBlocked(GridPosition gridPosition)
		{
			if(this.BlockerObjects != null)
			{
				for(int i=0; i < this.BlockerObjects.Count; ++i)
				{
					BlockerObject blocker = this.BlockerObjects[i];
					var blockerPosition = blocker.Position;
					var blockerSize = blocker.Size;
					
					if(gridPosition.x >= blockerPosition.x && gridPosition.x < blockerPosition.x + blockerSize.x && gridPosition.y >= blockerPosition.y && gridPosition.y < blockerPosition.y + blockerSize.y)
					{
						return true;
					}
					
				}
			}
			
			TownObjectModel model = this.GetGridObject((int)gridPosition.x, (int)gridPosition.y);
			
			if(model == this.gridDummy)
			{
				return true;
			}
			else if(model is VegetationModel)
			{
				return true;
			}
			else if(model is BlockerModel)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Buildings are matched to positions by ModelId, and each moved one keeps its OldPosition.
		/// If the resulting layout fails HasBuildingsPlacedCorrectly, every building with a
		/// recorded OldPosition is moved back, marked in progress again, and Error is returned.
		/// </summary>
		public DrillModelResult RepositionBuildings(System.Collections.Generic.List<int> buildings, System.Collections.Generic.List<GridPosition> positions)
		{
			for (int i = 0; i < this.Buildings.Count; i++)
			{
				for(int j=0; j < buildings.Count; ++j)
				{
					if (this.Buildings[i].ModelId == buildings[j])
					{
						this.Buildings[i].OldPosition = this.Buildings[i].GridPosition;
						this.Buildings[i].GridPosition = positions[j];
						this.Buildings[i].RepositionInProgress = false;
						break;
					}
				}
			}
			
			if (this.HasBuildingsPlacedCorrectly())
			{
				return DrillModelResult.OK;
			}
			
			for (int i = 0; i < this.Buildings.Count; i++)
			{
				if(this.Buildings[i].OldPosition != null)
				{
					this.Buildings[i].GridPosition = this.Buildings[i].OldPosition;
					this.Buildings[i].RepositionInProgress = true;
				}
			}
			
			return DrillModelResult.Error;
		}
		
		public bool HasBuildingsPlacedCorrectly()
		{
			for (int i = 0; i < this.Buildings.Count; i++)
			{
				if (this.CanPlace(this.Buildings[i]) == false)
				{
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// The origin must be at least 2 cells from every edge. Example: on a 40-wide grid, x 2 to
		/// 37 pass. Overlap tests use strict inequalities, so buildings and vegetation may touch
		/// edge to edge but not share a cell.
		/// </summary>
		public bool CanPlace(BuildingModel building)
		{	
			var position = building.GridPosition;
			
			if (position.x < 2 || position.x >= this.GridWidth - 2 || position.y < 2 || position.y >= this.GridHeight - 2)
			{
				return false;
			}
			
			for (int i = 0; i < this.Buildings.Count; i++)
			{
				if (this.Buildings[i] != building && 
					this.Buildings[i].GridPosition.x < building.GridPosition.x + building.GridSize.x && 
					this.Buildings[i].GridPosition.x + this.Buildings[i].GridSize.x > building.GridPosition.x && 
					this.Buildings[i].GridPosition.y + this.Buildings[i].GridSize.y > building.GridPosition.y && 
					this.Buildings[i].GridPosition.y < building.GridPosition.y + building.GridSize.y)
				{
					Debug.Log("Building " + this.Buildings[i].ModelId + " everlaps building:" + building.ModelId);
					return false;
				}
			}
			
			for (int i = 0; i < this.Vegetations.Count; i++)
			{
				if (this.Vegetations[i].GridPosition.x < building.GridPosition.x + building.GridSize.x && 
					this.Vegetations[i].GridPosition.x + this.Vegetations[i].GridSize.x > building.GridPosition.x && 
					this.Vegetations[i].GridPosition.y + this.Vegetations[i].GridSize.y > building.GridPosition.y && 
					this.Vegetations[i].GridPosition.y < building.GridPosition.y + building.GridSize.y)
				{
					Debug.Log("vegetation " + this.Vegetations[i].ModelId + " everlaps building:" + building.ModelId);
					return false;
				}
			}
			
			return true;
		}
		
		
		/// <summary>
		/// With no deployment areas set, every position is accepted. Otherwise the position must
		/// fall inside at least one area, or InvalidPosition is returned.
		/// </summary>
		public DrillModelResult DeployTroop(string cardId, GridPosition gridPosition, bool attacker)
		{
			bool inside = true;
			if(this.DeploymentAreas != null)
			{
				inside = false;
				for (int i = 0; i < this.DeploymentAreas.Count; i++)
				{
					inside = this.CheckIfInside(this.DeploymentAreas[i], gridPosition);
					if(inside)
					{
						break;
					}
				}
			}
			
			if(!inside)
			{
				return DrillModelResult.InvalidPosition;
			}
			
			GridPosition spawnPosition = new GridPosition(gridPosition);
			
			if(attacker)
			{
				// Attackers are placed at a random offset inside the chosen cell: the whole cell
				// coordinate plus a fraction drawn in steps of 1/128.
				FixedPoint spawnPosX = Random.Next(128) / (FixedPoint)128;
				FixedPoint spawnPosY = Random.Next(128) / (FixedPoint)128;
				spawnPosition.x = (float)((spawnPosX) + ((int)spawnPosition.x));
				spawnPosition.y = (float)((spawnPosY) + ((int)spawnPosition.y));
			}	
			
			// The first deployment starts the delay clock and restarts the rally timer.
			if(!DeploymentStarted)
			{
				this.DeploymentStartedTime = this.Manager.Time;
				DeploymentStarted = true;
				ResetRallyTime();
			}
			int deploymentDelay = GetDeploymentDelay();
			SpawnTroopCharacter(cardId, spawnPosition, attacker, true, null, deploymentDelay);
			
			return DrillModelResult.OK;
		}
		
		/// <summary>
		/// Before any deployment it returns the full delay. After that it returns the time left,
		/// clamped at 0. Example: delay 3000, started at 10000, now 11200 gives 1800.
		/// </summary>
		public int GetDeploymentDelay()
		{
			int deploymentElapsedTime = (int) (this.DeploymentDelayInMillis - (Manager.Time - this.DeploymentStartedTime));
			
			if(deploymentElapsedTime < 0)
			{
				deploymentElapsedTime = 0;
			}
			
			return (int) (DeploymentStarted ? deploymentElapsedTime : DeploymentDelayInMillis);
		}
		
		/// <summary>
		/// Returns a copy, so callers can change it without moving the building, or null when there
		/// is no such building.
		/// </summary>
		protected GridPosition GetBuildingPosition(BuildingType type)
		{
			for (int i = 0; i < this.Buildings.Count; i++) 
			{
				BuildingModel building = this.Buildings[i];
				if(building.Type == type)
				{
					return new GridPosition(building.GridPosition);
				}
			}
			return null;
		}
		
		/// <summary>
		/// A troop with a camp appears on the camp side chosen by GetSpawnSide, kept 0.25 inside
		/// the far edge where needed. Without a camp it appears on the saloon's right edge, or at
		/// the grid centre when there is no saloon. A camp id that matches no building is not
		/// handled.
		/// </summary>
		protected GridPosition GetTroopSpawnPosition(TroopCard troop)
		{
			GridPosition position;
			if(troop.CampId != 0)
			{
				BuildingModel building = this.GetBuilding(troop.CampId);
				position = new GridPosition(building.GridPosition); // bottom left
				
				switch (building.GetSpawnSide())
				{
					case 0:
						// right
						position.x += building.GridSize.x - 0.25f;
						position.y += building.GridSize.y * this.Random.Next();
						break;
						
					case 1:
						// top
						position.x += building.GridSize.x * this.Random.Next();
						break;

					case 2:
						// top (backwards)
						position.x += building.GridSize.x * this.Random.Next();
						position.y += building.GridSize.y - 0.25f;
						break;
						
					case 3:
						// left
						position.y += building.GridSize.y * this.Random.Next();
						break;
				}
			}
			else
			{
				BuildingModel saloon = this.GetBuilding(BuildingType.Saloon);
				if(saloon != null)
				{
					position = new GridPosition(saloon.GridPosition);
					position.x += saloon.GridSize.x - 0.25f;
					position.y += saloon.GridSize.y * this.Random.Next();
				}
				else
				{
					position = new GridPosition(this.GridWidth/2, this.GridHeight/2);
				}
			}
			
			return position;
		}
		
		/// <summary>
		/// The source is cleared before the guard is handed to the target, and the target's
		/// SetGuard result is returned.
		/// </summary>
		public DrillModelResult MoveGuard(BuildingModel source, BuildingModel target)
		{
			if(source.Guard != null)
			{
				CharacterModel guard = source.Guard;
				source.Guard = null;
				return target.SetGuard(guard);
			}
			else
			{
				return DrillModelResult.Error;
			}
		}
		
		public CharacterModel GetGuardToUpgrade(CharacterType characterType)
		{
			for (int i = 0; i < Buildings.Count; i++)
			{
				CharacterModel guard = Buildings[i].Guard;
				if (guard != null && guard.Type == characterType)
				{
					return guard;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Building under construction with the smallest positive BuildTime, the first one on ties,
		/// or null when nothing is being built.
		/// </summary>
		public BuildingModel GetCarpenterBuilding()
		{
			BuildingModel buildingModel = null;
			long shorterBuildTime = long.MaxValue;
			for (int i = 0; i < Buildings.Count; i++)
			{
				if(Buildings[i].BuildTime > 0 && Buildings[i].BuildTime < shorterBuildTime)
				{
					buildingModel = Buildings[i];
					shorterBuildTime = Buildings[i].BuildTime;
				}
			}
			return buildingModel;
		}
		
		public bool IsUpgradingGuard()
		{
			for (int i = 0; i < Buildings.Count; i++)
			{
				if (Buildings[i].IsUpgradingGuard())
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Ids are 1-based list positions, so a character that is not in the list gets 0. They
		/// shift when earlier characters are removed. GetCharacter reverses this.
		/// </summary>
		public int GetCharacterId(CharacterModel character)
		{
			return this.Characters.IndexOf(character) + 1;
		}
		
		public CharacterModel GetCharacter(int characterId)
		{
			return Characters[characterId - 1];
		}
		
		public int GetBuildingId(BuildingModel building)
		{
			return this.Buildings.IndexOf(building) + 1;
		}

		/// <summary>
		/// Counts earlier buildings of the same type. Example: the third saloon in list order gets
		/// 2. A building that is not in the list also gets 0.
		/// </summary>
		public int GetBuildingLocalId(BuildingModel building)
		{
			int localId = 0;
			for (int i = 0; i < this.Buildings.Count; i += 1)
            {
				if (Buildings[i] == building)
                {
					return localId;
				}
                else if (Buildings[i].Type == building.Type)
                {
					localId += 1;
                }
            }
			return 0;
		}
		
		public BuildingModel GetBuilding(int buildingId)
		{
			return Buildings[buildingId - 1];
		}
		
		/// <summary>
		/// Looks up how many of the guard's building type the courthouse level allows. Returns 0
		/// without a courthouse.
		/// </summary>
		public int GetMaxGuardAmount(CharacterType characterType)
		{
			BuildingModel courthouse = this.GetBuilding(BuildingType.Courthouse);
			
			if(courthouse != null)
			{
				BuildingDependencyLevelData dependencyLevelData = this.GameEconomyData.BuildingDependencyData.GetLevelData(courthouse.Level);
				return dependencyLevelData.GetBuildingAmount(GameEconomyData.GetBuildingForGuard(characterType));
			}
			
			return 0;
		}
		
		public int GetGuardAmount(CharacterType characterType)
		{
			int guards = 0;
			for (int i = 0; i < Buildings.Count; i++)
			{
				BuildingModel building = Buildings[i];
				if(building.Guard != null && building.Guard.Type == characterType)
				{
					guards++;
				}
			}
			
			return guards;
		}
		
		//returns the amount of guards available to place considering: possible GuardBuildings for bilding X allowed Guard amounts in DependencyLevelData
		public int GetAvailableGuardAmount()
		{
			int amountLeft = 0;
			
			int courthouseLevel = GetBuildingDependencyLevel();
			
			BuildingDependencyLevelData data = GameEconomyData.BuildingDependencyData.GetLevelData(courthouseLevel);
			
			for (int i = 0; i < this.GameEconomyData.CharacterData.Count; i++)
			{
				CharacterData characterData = this.GameEconomyData.CharacterData[i];
				
				if (characterData.IsGuard() == false)
				{
					continue;
				}
				
				if (characterData.IsOutlawGuard() == true)
				{
					continue;
				}
				
				int allowedGuardAmount = GetBuildingAmount(GameEconomyData.GetBuildingForGuard(characterData.Type));
				int maxGuardAmount = data.GetBuildingAmount(GameEconomyData.GetBuildingForGuard(characterData.Type));
				
				if(allowedGuardAmount < maxGuardAmount)
				{
					amountLeft += (maxGuardAmount - allowedGuardAmount);
				}
			}
			
			return amountLeft;
		}
		
		/// <summary>
		/// The new area covers the building's footprint with a 2-cell border and is appended to the
		/// existing areas, which must already exist.
		/// </summary>
		public DeploymentArea ReplaceBuildingWithDeploymentArea(BuildingModel model)
		{
			DeploymentArea newArea = new DeploymentArea();
			
			newArea.Position = new GridPosition(model.GridPosition.x, model.GridPosition.y);
			newArea.Size = new GridSize ( model.GridSize.x, model.GridSize.y );
			newArea.BorderWidth =  2;
			newArea.BorderHeight = 2;
			newArea.FirstDeploymentArea = false;
			
			this.DeploymentAreas.Add(newArea);
			
			return newArea;
		}
		
		/// <summary>
		/// Only in the player's own town. Every new raid result is marked recovered whatever its
		/// outcome. If any unrecovered PVP raid was won by the attacker, every attackable building
		/// is set to recovering.
		/// </summary>
		protected void CheckIfRaidedSinceLastLogin()
		{
			if(Manager.VisitMode == VisitMode.None && Manager.Player.HasNewRaidResults)
			{
				List<RaidResultData> raidResultDatas = Manager.Player.RaidResults;
				for(int i=0; i < raidResultDatas.Count; ++i)
				{
					
					if(this.NewPVPRaidWasLost(raidResultDatas[i])) 
					{
						this.HasBeenRaidedSinceLastLogin = true;
					}
					
					// Either way, set the raid result to recovered, so it cannot prevent second raid attempt after login
					raidResultDatas[i].IsRecovered = true;
				}
				
				if(this.HasBeenRaidedSinceLastLogin)
				{
					for (int i = 0; i < Buildings.Count; i++)
					{
						if(Buildings[i].CanBeAttacked)
						{
							Buildings[i].Recovering = true;
						}
					}
				}
			}
		}
		
		private bool NewPVPRaidWasLost(RaidResultData raidResultData)
		{
			return raidResultData.IsPVE == false && raidResultData.IsRecovered == false && raidResultData.AttackerWon == true;
		}

		/// <summary>
		/// Walks a square spiral over the unlocked area bounds for up to 5 rings. It tracks the
		/// farthest cell overall and the farthest empty cell. When a ring completes and an empty
		/// cell was found, that cell is returned. Otherwise, after 5 rings, the farthest cell of
		/// any kind is returned.
		/// </summary>
		private GridPosition FindFurthestGridPosition(GridPosition from)
		{
			SquareSpiralIterator iterator = new SquareSpiralIterator(this.unlockedTownAreaBounds.MinX, this.unlockedTownAreaBounds.MinY, this.unlockedTownAreaBounds.w, this.unlockedTownAreaBounds.h);
			
			int lastNormalDone = 0;
			GridPosition closedEnd = new GridPosition();
			GridPosition end = new GridPosition();
			GridPosition t = new GridPosition();
			float maxClosed = 0;
			float maxTotal = 0;
			while (iterator.CirclesDone < 5)
			{
				t.x = iterator.GetX();
				t.y = iterator.GetY();
				
				float length = GridPosition.Distance(t, from);
				if (length > maxTotal)
				{
					maxTotal = length;
					end.x = t.x;
					end.y = t.y;
				}
				
				if (this.GetGridObject(iterator.GetX(), iterator.GetY()) == null && length > maxClosed)
				{
					maxClosed = length;
					closedEnd.x = t.x;
					closedEnd.y = t.y;
				}
				
				if (lastNormalDone != iterator.CirclesDone)
				{
					if (maxClosed > 0)
					{
						return closedEnd;
					}
					lastNormalDone = iterator.CirclesDone;
				}
				
				iterator.MoveNext();
			}
			
			return end;
		}
		
		private void SetAttackersMoving()
		{
			this.SetAttackerState(this.Characters, CharacterState.Move);
		}
		
		private void SetAttackersIdle()
		{
			this.SetAttackerState(this.Characters, CharacterState.Idle);
		}
		
		private void SetDefendersIdle()
		{
			for(int i=0; i < (Characters == null ? 0 : Characters.Count); ++i)
			{
				if(!Characters[i].Attacker)
				{
					Characters[i].CharacterController.ClearAttackTarget();
					Characters[i].CharacterController.SetState(CharacterState.Idle);
				}
			}
			
			for(int i=0; i < (Buildings == null ? 0 : Buildings.Count); ++i)
			{
				CharacterModel building = Buildings[i].Guard;
				if(building != null)
				{
					building.CharacterController.ClearAttackTarget();
					building.CharacterController.SetState(CharacterState.Idle);
				}
			}
		}
		
		/// <summary>
		/// Null lists and null entries are skipped, and only attackers are changed.
		/// </summary>
		private void SetAttackerState(ModelList<CharacterModel> characters, CharacterState state)
		{
			for(int i=0; i < (characters == null ? 0 : characters.Count); ++i)
			{
				if(characters[i] != null && characters[i].Attacker)
				{
					characters[i].CharacterController.SetState(state);
				}
			}
		}
		
		/// <summary>
		/// Half-open test, so the far edges of the area are outside.
		/// </summary>
		private bool CheckIfInside(DeploymentArea deploymentArea, GridPosition gridPosition)
		{
			GridPosition pos = deploymentArea.Position;
			GridSize size = deploymentArea.Size;
			
			if(gridPosition.x >= pos.x && gridPosition.x < pos.x + size.x && gridPosition.y >= pos.y && gridPosition.y < pos.y + size.y)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Module i is placed at RaidSiteModuleObjects[i], so that list must be at least as long as
		/// modules. Buildings and spawn points are tagged with the module id, which
		/// SpawnPVECharacters uses for difficulty lookups, then every module's contents are
		/// appended to the town's lists.
		/// </summary>
		public void LoadRaidSiteModules(List<RaidSiteModule> modules)
		{
			for (int i = 0; i < modules.Count; i++)
            {
                RaidSiteModule src = modules[i];
                GridPosition srcPosition = RaidSiteModuleObjects[i].Position;
                src.Offset(srcPosition, GridWidth, GridHeight);

                // Tag src.Buildings with the module id
                for (int j = 0; j < src.Buildings.Count; j++)
                {
                    src.Buildings[j].ModuleId = src.Id;
                }

                // Tag src.SpawnPoints with the module id
                for (int j = 0; j < src.SpawnPoints.Count; j++)
                {
                    src.SpawnPoints[j].ModuleId = src.Id;
                }
				
				BlockerObjects = AddRange(BlockerObjects, src.BlockerObjects);
				Buildings.Models = AddRange(Buildings.Models, src.Buildings);
				CustomObjects = AddRange(CustomObjects, src.CustomObjects);
				SpawnPoints = AddRange(SpawnPoints, src.SpawnPoints);
				Vegetations.Models = AddRange(Vegetations.Models, src.Vegetations);
            }
		}
		
		/// <summary>
		/// A null source leaves the destination as it is, even null. A null destination is created
		/// only when there is something to add.
		/// </summary>
		protected List<T> AddRange<T>(List<T> dst, List<T> src)
		{
			if (src != null)
			{
				if (dst == null)
				{
					dst = new List<T>();
				}
				dst.AddRange(src);
			}
			return dst;
		}
	}
}
