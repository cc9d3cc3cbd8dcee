/*
 * Models one building in a town: its type, current and target level, construction timer, optional
 * producer, currency storages and guard character, and the rules for building, upgrading, moving
 * and being destroyed. Static stats come from the economy's BuildingData and the BuildingLevelData
 * for Level, so derived values such as hit points, capacities and production rate follow whichever
 * level is current. Initialize must run before Start: it creates the producer and storages that
 * Start then binds to the building, sizes and hooks to change events. Tick counts BuildTime down
 * and calls SetBuildComplete. StartBuild, InstantBuild, FinishBuild and BoostUpgrade can also
 * reach SetBuildComplete, which pushes the new level into production, storages, guard, player XP
 * and notifications.
 */
using System.Collections.Generic;
using BaseModel;

namespace WestModel
{
    public class BuildingModel : TownObjectModel
    {
        /// <summary>
        /// Cache filled on the first read of Data; a later change to Type does not refresh it.
        /// </summary>
        private BuildingData data;

        /// <summary>
        /// Counter behind GetSpawnSide; it is not serialized, so a loaded instance starts again at
        /// zero.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        protected int spawnIndex;

        public BuildingModel()
        {
        }

        /// <summary>
        /// Level and BuildLevel start equal and BuildTime stays 0, so Completed is true and
        /// IsBuilding is false.
        /// </summary>
        public BuildingModel(BuildingType type, int level)
        {
            Type = type;
            Level = level;
            BuildLevel = level;
            DestroyPending = false;
        }

        public BuildingType Type
        {
            get;
            set;
        }

        public int Level
        {
            get;
            set;
        }

        public long BuildTime
        {
            get;
            set;
        }

        /// <summary>
        /// Target level of the current or last build; SetBuildComplete copies it into Level.
        /// </summary>
        public int BuildLevel
        {
            get;
            set;
        }

        public ProducerModel Producer
        {
            get;
            set;
        }

        public ModelList<StorageModel> Storages
        {
            get;
            set;
        }

        public CharacterModel Guard
        {
            get;
            set;
        }

        /// <summary>
        /// Time collected by Tick while the manager is not in its Normal state; the next normal
        /// Tick adds it to its delta and clears it.
        /// </summary>
        public long PendingTick
        {
            get;
            set;
        }

        public BuildingOrientation Orientation
        {
            get;
            set;
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool RepositionInProgress
        {
            get;
            set;
        }

        [Newtonsoft.Json.JsonIgnore]
        public GridPosition OldPosition
        {
            get;
            set;
        }

        [Newtonsoft.Json.JsonIgnore]
        public GridPosition CenterPosition
        {
            get;
            protected set;
        }

        [Newtonsoft.Json.JsonIgnore]
        public int DefenseBoostLevel
        {
            get;
            protected set;
        }

        [Newtonsoft.Json.JsonIgnore]
        public int ProductionBoostLevel
        {
            get;
            protected set;
        }

        [Newtonsoft.Json.JsonIgnore]
        public int LastCollectAmount
        {
            get;
            protected set;
        }

        [Newtonsoft.Json.JsonIgnore]
        public CharacterModel Prospector
        {
            get;
            protected set;
        }

        [Newtonsoft.Json.JsonIgnore]
        public BuildingEffect Effect
        {
            get;
            private set;
        }

        /// <summary>
        /// Looks up the type's economy data on first use and keeps it in the data field.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
		public BuildingData Data
        {
            get
            {
                if(data == null)
                {
                    data = this.GameEconomyData.GetBuildingData(Type);
                }
                return data;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public override int MaxHitPoints
        {
            // Level hit points plus the boost set through SetBoostLevel; 1000 base with a 200
            // boost gives 1200.
            get
            {
                return LevelData.HitPoints + HpBoost;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public BuildingLevelData LevelData
        {
            get
            {
                return Data.GetLevelData(Level);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public int BuildDuration
        {
            // Full build time for the target BuildLevel, scaled by 1000 into the unit BuildTime
            // counts down in; a level value of 30 gives 30000.
            get
            {
                return Data.GetLevelData(BuildLevel).BuildTime * 1000;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool Completed
        {
            // False only while a first build to level 1 or below is still running; any zero
            // BuildTime, or any target above 1, counts as completed.
            get
            {
                return BuildTime == 0 || BuildLevel > 1;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public int BuildingId
        {
            get
            {
                return Town.GetBuildingId(this);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool CanBeMoved
        {
            // Always true, so MoveBuilding never returns Error.
            get
            {
                return true;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool CanBeAttacked
        {
            // Gate, rail station, road, mine and mud pit cannot be attacked; CanBeDestroyed leaves
            // the mine out of its list, so a mine can still be destroyed.
            get
            {
                return
					Type != BuildingType.TownGate &&
					Type != BuildingType.RailStation &&
					Type != BuildingType.Road &&
					Type != BuildingType.Mine &&
                    Type != BuildingType.MudPit;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool CanBeDestroyed
        {
            get
            {
                return
					Type != BuildingType.TownGate &&
					Type != BuildingType.RailStation &&
					Type != BuildingType.Road &&
                    Type != BuildingType.MudPit;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool CanBeSelected
        {
            get
            {
                return Type != BuildingType.TownGate && Type != BuildingType.RailStation;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsPassable
        {
            // Only a building that got a BuildingEffect in Start can be passable; without one the
            // answer is false.
            get
            {
                if(Effect == null)
                {
                    return false;
                }
                return Effect.Passable;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool Recovering
        {
            get;
            set;
        }

        /// <summary>
        /// Hit points the building had when Start found it damaged at home; Start refills HitPoints
        /// afterwards, so the damaged value survives only here.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int RecoveryHitPoints
        {
            get;
            protected set;
        }

        [Newtonsoft.Json.JsonIgnore]
        public string ModuleId
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a producer when the type produces a currency, and one storage for each currency
        /// whose capacity at the current Level is nonzero. Each is given the same manager and
        /// initialized before use. The list is built anew, replacing whatever Storages held before.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if(Data.ProductionType != CurrencyType.None)
            {
                Producer = new ProducerModel(Data.ProductionType);
                Producer.SetManager(Manager);
                Producer.Initialize();
            }

            Storages = new ModelList<StorageModel>();
            Storages.SetManager(Manager);
            Storages.Initialize();
            if(LevelData.CoinsCapacity != 0)
            {
                StorageModel coinStorage = new StorageModel(CurrencyType.Coins);
                coinStorage.SetManager(Manager);
                coinStorage.Initialize();
                Storages.Add(coinStorage);
            }
            if(LevelData.GoodsCapacity != 0)
            {
                StorageModel goodStorage = new StorageModel(CurrencyType.Goods);
                goodStorage.SetManager(Manager);
                goodStorage.Initialize();
                Storages.Add(goodStorage);
            }
            if(LevelData.SteelCapacity != 0)
            {
                StorageModel steelStorage = new StorageModel(CurrencyType.Steel);
                steelStorage.SetManager(Manager);
                steelStorage.Initialize();
                Storages.Add(steelStorage);
            }
        }

        /// <summary>
        /// Settles level and hit points and binds the building to its town and children; it must
        /// follow Initialize because it walks Storages.
        /// </summary>
        public override void Start()
        {
            if(Data == null)
            {
                Debug.LogError("Missing building data " + Type);
            }

            // Set level for PvE
            if(ModuleId != null && Town.RaidSiteType != RaidSiteType.None)
            {
                // In PvE and scouted PvE the module difficulty table picks a level from the
                // attacking player's level, the module id and the type; a result of zero keeps the
                // stored level.
                if(Manager.VisitMode == VisitMode.PVE || Manager.VisitMode == VisitMode.ScoutPVE)
                {
                    int level = this.GameEconomyData.GetModuleDifficulty(Town.RaidSiteType).GetLevel(
                        Manager.AttackingPlayer.Level,
                        ModuleId,
                        Type
                    );
                    if(level != 0)
                    {
                        BuildLevel = level;
                        Level = level;
                        // Clamps into 1..MaxLevel: with MaxLevel 10, a table value of 12 becomes
                        // 10 and a negative value becomes 1. The guard is clamped to the
                        // building's MaxLevel as well.
                        BuildLevel = System.Math.Max(1, System.Math.Min(Data.MaxLevel, BuildLevel));
                        Level = System.Math.Max(1, System.Math.Min(Data.MaxLevel, Level));
                        if(Guard != null)
                        {
                            Guard.BuildLevel = level;
                            Guard.Level = level;
                            Guard.BuildLevel = System.Math.Max(1, System.Math.Min(Data.MaxLevel, Guard.BuildLevel));
                            Guard.Level = System.Math.Max(1, System.Math.Min(Data.MaxLevel, Guard.Level));
                        }
                    }
                }
            }

            // Checked after the PvE override because LevelData follows the Level just set.
            if(LevelData == null)
            {
                Debug.LogError("Missing building data " + Type);
            }
            // UpdateCenterPosition reads GridSize, so GridSize is set first.
            GridSize = Data.GridSize;
            UpdateCenterPosition();

            // At home, with a negative tutorial step, a damaged building is flagged Recovering and
            // its damaged hit points are kept; HitPoints is then refilled to the maximum in every
            // case.
            if(HitPoints != MaxHitPoints)
            {
                if(Manager.VisitMode == VisitMode.None && Manager.Player.GetTutorialStep() < 0)
                {
                    Recovering = true;
                    RecoveryHitPoints = HitPoints;
                }
            }
            HitPoints = MaxHitPoints;

            // OnChange reacts to destruction and moves; the guard subscription passes the guard's
            // build and level changes to OnGuardChange.
            Changed += OnChange;
            if(Guard != null)
            {
                Guard.SetTown(Town);
                Guard.SetBuilding(this);
                Guard.Changed += OnGuardChange;
            }

            if(Producer != null)
            {
                Producer.SetBuilding(this);
                UpdateProduction();
            }

            for(int i = 0; i < Storages.Count; ++i)
            {
                StorageModel storage = Storages[i];
                storage.SetBuilding(this);
            }
            // Sets capacities from LevelData and adds a steel storage if none exists, except in
            // PvE modes.
            UpdateStorages();

            // Effects exist only in PvE, PvP and replay, and only for levels that define effect
            // parameters.
            if(LevelData.EffectParams != null && LevelData.EffectParams.Keys.Count > 0)
            {
                if(Manager.VisitMode == VisitMode.PVE || Manager.VisitMode == VisitMode.PVP || Manager.VisitMode == VisitMode.Replay)
                {
                    Effect = new BuildingEffect(this);
                }
            }

            base.Start();
        }

        /// <summary>
        /// Parks the building at a fixed grid cell while it is being moved and saves the previous
        /// cell; StopReposition puts back whatever OldPosition holds.
        /// </summary>
        public void StartReposition()
        {
            OldPosition = GridPosition;
            GridPosition = new GridPosition(47, 1);
            RepositionInProgress = true;
            NotifyChange("reposition-start");
        }

        public void StopReposition()
        {
            GridPosition = OldPosition;
            RepositionInProgress = false;
            NotifyChange("reposition-end");
        }

        public override bool IsValid()
        {
            // Valid only when the base checks pass and data exists for both the type and the
            // current Level.
            return base.IsValid() && Data != null && LevelData != null;
        }

        /// <summary>
        /// Cuts the remaining build time by deltaTime without going below zero and completes the
        /// build at zero; ignored when nothing is building. With 5000 left, a 2000 boost leaves
        /// 3000.
        /// </summary>
        public void BoostUpgrade(long deltaTime)
        {
            if(BuildTime > 0)
            {
                BuildTime = System.Math.Max(BuildTime - deltaTime, 0);
                if(BuildTime == 0)
                {
                    SetBuildComplete();
                }
            }
        }

        public override void Tick(long deltaTime)
        {
            // Effects tick only while the building still has hit points and the town's deployment
            // delay is over.
            if(Effect != null && HitPoints > 0 && Town.DeploymentDelayOver)
            {
                Effect.Tick(deltaTime);
            }

            // Outside the Normal manager state only the guard of a finished building ticks; the
            // building's own time is banked in PendingTick.
            if(Manager.State != DrillModelManagerState.Normal)
            {
                if(Guard != null && BuildTime == 0)
                {
                    Guard.Tick(deltaTime);
                }
                PendingTick += deltaTime;
                return;
            }

            if(PendingTick > 0)
            {
                deltaTime += PendingTick;
                PendingTick = 0;
            }

            // If the build ends inside this step, the remaining build time is ticked first, which
            // completes the build, and the rest is ticked at the new level. With BuildTime 300 and
            // deltaTime 1000, Tick(300) completes the build and the outer call goes on with 700.
            // PendingTick was cleared above, so the nested call does not add it again.
            if(BuildTime > 0 && BuildTime < deltaTime)
            {
                Debug.Log("BuildingModel.Tick Finish build");
                long remainingTime = BuildTime;
                Tick(remainingTime);
                deltaTime -= remainingTime;
            }

            // While the tutorial step is from 0 to 10, the courthouse neither runs its base tick
            // nor counts down its build.
            if(Town.Player != null && Town.Player.GetTutorialStep() >= 0 &&
                Type == BuildingType.Courthouse && Town.Player.GetTutorialStep() < 11)
            {
                return;
            }

            base.Tick(deltaTime);

            if(BuildTime > 0)
            {
                BuildTime = System.Math.Max(BuildTime - deltaTime, 0);
                if(BuildTime == 0)
                {
                    SetBuildComplete();
                }
            }
        }

        public void SetBuildComplete()
        {
            // The town's only Camp, finishing level 1, goes straight to level 2.
            if(Type == BuildingType.Camp && BuildLevel == 1 && Town.GetBuildingAmount(Type) == 1)
            {
                BuildLevel = 2;
            }
            // Fort migration takes the last entry in the fort level list whose courthouse
            // requirement is met, then clears the flag. With requirements 1, 3 and 5 for levels 1,
            // 2 and 3 and a level 4 courthouse, the fort becomes level 2. A Courthouse must exist.
            if(Town.Player.MigrateFort && Type == BuildingType.Fort && BuildLevel == 1)
            {
                BuildingModel courthouse = Town.GetBuilding(BuildingType.Courthouse);
                int fortLevel = 1;
                List<BuildingLevelData> fortLevels = this.GameEconomyData.GetBuildingData(BuildingType.Fort).LevelData;
                for(int i = 0; i < fortLevels.Count; ++i)
                {
                    if(fortLevels[i].CourthouseLevelRequired <= courthouse.Level)
                    {
                        fortLevel = fortLevels[i].Level;
                    }
                }
                BuildLevel = fortLevel;
                Town.Player.MigrateFort = false;
            }
            Level = BuildLevel;
            Debug.Log("Built " + Type + " to level " + Level);
            // Refills to the new level's maximum and stops the timer.
            HitPoints = MaxHitPoints;
            BuildTime = 0;
            Town.NumFreeCarpenters = -1;
            // With BuildTime now zero, producer and storages pick up the new level's rate and
            // capacities.
            UpdateProduction();
            UpdateStorages();
            // Types that have a guard get one created at this level, or the existing guard is
            // raised to it.
            if(Data.Guard != CharacterType.None)
            {
                if(Guard == null)
                {
                    CreateGuard(data.Guard, Level);
                }
                else
                {
                    Guard.Level = Level;
                    Guard.NotifyChange("level");
                }
                Debug.Log("Create guard");
            }

            Town.Player.BuildingUpgradePendingId = Town.GetBuildingId(this);

            NotifyChange("level");
            // The upgrade notification is queued only in client mode while the town has not
            // finished loading; it names the guard's character when there is one, otherwise the
            // building.
            if(Manager.Mode == ModelManagerMode.Client && !Town.ClientLoaded)
            {
                if(Guard == null)
                {
                    Town.AddNotificationQueueItem(
                        new NotificationQueueItem()
                        {
                            LocalizationKey = "LOC_UPGRADED",
                            ModelId = ModelId,
                            Name = GameManager.instance.GetBuildingName(Type),
                            Level = Level.ToString()
                        }
                    );
                }
                else
                {
                    Town.AddNotificationQueueItem(
                        new NotificationQueueItem()
                        {
                            LocalizationKey = "LOC_UPGRADED",
                            ModelId = ModelId,
                            Name = GameManager.instance.GetCharacterName(Guard.Type),
                            Level = Level.ToString()
                        }
                    );
                }
            }
            Town.Player.AddXP(LevelData.Xp);
            // Type-specific notices let listeners follow saloon, pony express, fort and courthouse
            // levels; a saloon upgrade also resets recruiting.
            if(Type == BuildingType.Saloon)
            {
                Town.Player.Recruit.Reset();
                NotifyChange("saloon", this);
            }
            if(Type == BuildingType.PonyExpress)
            {
                NotifyChange("ponylevel", Level);
            }
            if(Type == BuildingType.Fort)
            {
                NotifyChange("fortlevel", Level);
            }
            if(Type == BuildingType.Courthouse)
            {
                NotifyChange("courthouselevel", Level);
            }

            // The event carries the lowercased type name and the new level.
            if(Manager.Analytics != null)
            {
                Dictionary<string, string> e = new Dictionary<string, string>();
                e.Add("building", Type.ToString().ToLowerInvariant());
                e.Add("level", Level.ToString());
                Manager.Analytics.CreateEvent("levelup", e);
            }
        }

        public DrillModelResult Flip()
        {
            // Left becomes Right; any other orientation becomes Left.
            if(Orientation == BuildingOrientation.Left)
            {
                Orientation = BuildingOrientation.Right;
            }
            else
            {
                Orientation = BuildingOrientation.Left;
            }
            NotifyChange("flip");
            return DrillModelResult.OK;
        }

        /// <summary>
        /// A null argument keeps the current guard; either way model objects are refreshed and OK
        /// is returned.
        /// </summary>
        public DrillModelResult SetGuard(CharacterModel newGuard)
        {
            if(newGuard != null)
            {
                Guard = newGuard;
                Guard.SetBuilding(this);
                Guard.Changed += OnGuardChange;
            }
            UpdateModelObjects();
            return DrillModelResult.OK;
        }

        public void SetProspector(CharacterModel prospector)
        {
            // prospector must not be null, since its SetBuilding is called.
            Prospector = prospector;
            prospector.SetBuilding(this);
        }

        public int GetBoostLevel(BuildingBoostType type)
        {
            if(type == BuildingBoostType.Defense)
            {
                return DefenseBoostLevel;
            }
            else if(type == BuildingBoostType.Production)
            {
                return ProductionBoostLevel;
            }

            // Boost types other than Defense and Production report 0.
            return 0;
        }

        /// <summary>
        /// Defense adds base HP times level times multiplier, truncated: 1000 HP, level 2 and
        /// multiplier 0.1 give 200. Production scales the level rate by level times multiplier plus
        /// one, so rate 50 with the same inputs gives 60. A later UpdateProduction sets the rate
        /// back to LevelData.ProductionRate.
        /// </summary>
        public void SetBoostLevel(BuildingBoostType type, int level)
        {
            float boostMultiplier = this.GameEconomyData.BuildingBoostMultiplier;

            if(type == BuildingBoostType.Defense)
            {
                DefenseBoostLevel = level;
                SetHPBoost((int)(LevelData.HitPoints * DefenseBoostLevel * boostMultiplier));
            }
            else if(type == BuildingBoostType.Production)
            {
                ProductionBoostLevel = level;
                if(Producer != null)
                {
                    int productionRate = (int)(LevelData.ProductionRate * ((ProductionBoostLevel * boostMultiplier) + 1));
                    Producer.SetRate(productionRate);
                }
            }
        }

        public bool IsBuilding()
        {
            return BuildTime > 0;
        }

        public bool IsUpgradingGuard()
        {
            if(Guard != null && Guard.BuildTime > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs a producer (see CanCollect). Returns OK only when the producer hands back a
        /// positive amount, and LastCollectAmount keeps the amount even on Error.
        /// </summary>
        public DrillModelResult Collect()
        {
            LastCollectAmount = Producer.Collect();
            if(LastCollectAmount > 0)
            {
                NotifyChange("collected");
                return DrillModelResult.OK;
            }
            return DrillModelResult.Error;
        }

        public DrillModelResult MoveBuilding(GridPosition moveTo)
        {
            if(CanBeMoved)
            {
                SetGridPosition(moveTo);
                // The medicine wagon sends an extra notice after it moves.
                if(Type == BuildingType.MedicineWagon)
                {
                    NotifyChange("medicineposition");
                }
                return DrillModelResult.OK;
            }
            return DrillModelResult.Error;
        }

        /// <summary>
        /// Cost lookups use the target level's data, not the current Level.
        /// </summary>
        public int GetBuildCostCoins(int targetLevel)
        {
            return Data.GetLevelData(targetLevel).CostCoins;
        }

        public int GetBuildCostGoods(int targetLevel)
        {
            return Data.GetLevelData(targetLevel).CostGoods;
        }

        public int GetBuildCostSteel(int targetLevel)
        {
            return Data.GetLevelData(targetLevel).CostSteel;
        }

        /// <summary>
        /// Checks run in this order: a Fort cannot upgrade while a battle ability is upgrading, no
        /// build may be running, and the target must not exceed MaxLevel. Guard migration and rail
        /// stations build for free in zero time. Other builds check carpenters, courthouse level,
        /// player level and all three currencies before anything is spent.
        /// </summary>
        public DrillModelResult StartBuild(int targetLevel, bool guardMigrate = false)
        {
            if(Type == BuildingType.Fort)
            {
                if(Town.Player.IsBattleAbilityUpgrading())
                {
                    return DrillModelResult.Error;
                }
            }

            if(IsBuilding())
            {
                return DrillModelResult.AlreadyBuilding;
            }
            if(targetLevel > Data.MaxLevel)
            {
                return DrillModelResult.AlreadyMaxLevel;
            }

            if(guardMigrate || Type == BuildingType.RailStation) // railstation is "built" for free
            {
                BuildTime = 0;
            }
            else
            {
                if(Town.NumFreeCarpenters == 0)
                {
                    return DrillModelResult.NoFreeCarpenters;
                }

                CurrencyModel coinsCurrency = Town.Player.GetCurrency(CurrencyType.Coins);
                CurrencyModel goodsCurrency = Town.Player.GetCurrency(CurrencyType.Goods);
                CurrencyModel steelCurrency = Town.Player.GetCurrency(CurrencyType.Steel);
                BuildingLevelData levelData = Data.GetLevelData(targetLevel);
                // Courthouse and player-level shortfalls also return AlreadyMaxLevel; the town
                // must contain a Courthouse.
                if(Town.GetBuilding(BuildingType.Courthouse).Level < levelData.CourthouseLevelRequired)
                {
                    return DrillModelResult.AlreadyMaxLevel;
                }
                if(Town.Player.Level < levelData.PlayerLevelRequired)
                {
                    return DrillModelResult.AlreadyMaxLevel;
                }
                if(
                    coinsCurrency.Value < levelData.CostCoins ||
                    goodsCurrency.Value < levelData.CostGoods ||
                    steelCurrency.Value < levelData.CostSteel
                )
                {
                    return DrillModelResult.NotEnoughCurrency;
                }

                Debug.Log("Building " + Type + " to level " + targetLevel);

                // All three costs are taken only after every check has passed.
                coinsCurrency.Subtract(levelData.CostCoins);
                goodsCurrency.Subtract(levelData.CostGoods);
                steelCurrency.Subtract(levelData.CostSteel);

                // Level build time times 1000 gives the countdown Tick uses.
                BuildTime = levelData.BuildTime * 1000;
            }
            Town.NumFreeCarpenters = -1;

            BuildLevel = targetLevel;
            // While BuildTime is nonzero, UpdateProduction sets the producer rate to 0.
            UpdateProduction();
            NotifyChange("build");
            // Zero-time builds complete at once.
            if(BuildTime == 0)
            {
                SetBuildComplete();
            }

            Town.Player.ForceUpdate();
            return DrillModelResult.OK;
        }

        /// <summary>
        /// Pays diamonds for the coin cost, the goods cost and the build time, then completes at
        /// once. Steel is not part of the price, and free carpenters are not checked.
        /// </summary>
        public DrillModelResult InstantBuild(int targetLevel)
        {
            if(IsBuilding())
            {
                return DrillModelResult.AlreadyBuilding;
            }
            if(targetLevel > Data.MaxLevel)
            {
                return DrillModelResult.AlreadyMaxLevel;
            }

            CurrencyModel diamondsCurrency = Town.Player.GetCurrency(CurrencyType.Diamonds);

            BuildingLevelData levelData = Data.GetLevelData(targetLevel);
            int price = this.GameEconomyData.CurrencyToDiamonds(GetBuildCostCoins(targetLevel)) +
                this.GameEconomyData.CurrencyToDiamonds(GetBuildCostGoods(targetLevel)) +
                this.GameEconomyData.TimeToDiamonds(levelData.BuildTime * 1000);

            if(Town.GetBuilding(BuildingType.Courthouse).Level < levelData.CourthouseLevelRequired)
            {
                return DrillModelResult.AlreadyMaxLevel;
            }
            if(Town.Player.Level < levelData.PlayerLevelRequired)
            {
                return DrillModelResult.AlreadyMaxLevel;
            }
            if(diamondsCurrency.Value < price)
            {
                return DrillModelResult.NotEnoughCurrency;
            }

            Debug.Log("Instant building " + Type + " to level " + targetLevel);

            diamondsCurrency.Subtract(price);
            // BuildTime is set first so UpdateProduction sees a running build; SetBuildComplete
            // then zeroes it.
            BuildTime = levelData.BuildTime * 1000;
            BuildLevel = targetLevel;
            UpdateProduction();
            NotifyChange("build");
            SetBuildComplete();

            Town.Player.ForceUpdate();
            return DrillModelResult.OK;
        }

        public int GetFinishCost()
        {
            // Diamond price of the BuildTime still remaining.
            return this.GameEconomyData.TimeToDiamonds(BuildTime);
        }

        public DrillModelResult FinishBuild()
        {
            if(BuildTime == 0)
            {
                return DrillModelResult.NotBuilding;
            }

            CurrencyModel diamonds = Town.Player.Diamonds;
            int diamondsNeeded = GetFinishCost();
            if(diamonds.Value < diamondsNeeded)
            {
                return DrillModelResult.NotEnoughCurrency;
            }
            diamonds.Subtract(diamondsNeeded);
            SetBuildComplete();

            return DrillModelResult.OK;
        }

        /// <summary>
        /// Places a new guard on this building's cell and starts its build at the given level. If
        /// that build fails, the guard is not attached and the failure code is returned.
        /// </summary>
        public DrillModelResult CreateGuard(CharacterType characterType, int level)
        {
            CharacterModel guard = new CharacterModel(characterType, level, false, false);
            guard.SetManager(Manager);
            guard.Initialize();
            guard.SetTown(Town);
            guard.SetGridPosition(GridPosition);
            guard.Start();
            DrillModelResult response = guard.StartBuild(level);
            if(response != DrillModelResult.OK)
            {
                return response;
            }
            return SetGuard(guard);
        }

        public StorageModel GetStorage(CurrencyType type)
        {
            // Returns the first storage of the type, or null.
            for(int i = 0; i < Storages.Count; ++i)
            {
                StorageModel storage = Storages[i];
                if(storage.Type == type)
                {
                    return storage;
                }
            }
            return null;
        }

        public bool CanCollect()
        {
            if(Producer == null)
            {
                return false;
            }

            // True while the player's stock of the produced currency is below its maximum.
            CurrencyModel production = Town.Player.GetCurrency(Producer.Type);
            return production.Value < production.Max;
        }

        public bool CanRecruit()
        {
            if(Type == BuildingType.Saloon && BuildTime == 0)
            {
                return true;
            }

            return false;
        }

        public bool CanRecruitNow()
        {
            // Needs a finished saloon plus either no cooldown or an instant deck selected.
            return CanRecruit() && (GetRecruitCooldownTime() == 0 || Town.Player.Recruit.CurrentInstantDeckType != DeckName.None);
        }

        public long GetRecruitCooldownTime()
        {
            return Town.Player.Recruit.CooldownTime;
        }

        public bool IsPartying()
        {
            // Only a saloon in the Normal manager state, with troops still healing, counts as
            // partying.
            if(Manager.State == DrillModelManagerState.Normal)
            {
                if(Type == BuildingType.Saloon && Town.Player.Troops.TotalHealingTime > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public void UpdateCenterPosition()
        {
            // Center is position plus half the size: position (10, 4) with size (3, 2) gives
            // (11.5, 5).
            CenterPosition = new GridPosition(GridPosition);
            CenterPosition.x += GridSize.x * 0.5f;
            CenterPosition.y += GridSize.y * 0.5f;
        }

        public int GetSpawnSide()
        {
            // Successive calls return 0, 1, 2, 3, 0, and so on.
            int side = spawnIndex % 4;
            spawnIndex++;
            return side;
        }

        protected void UpdateProduction()
        {
            // Skipped in PvE and scouted PvE. While building, the rate is 0 and capacity keeps its
            // value; otherwise rate and capacity follow LevelData.
            if(Manager.VisitMode == VisitMode.PVE || Manager.VisitMode == VisitMode.ScoutPVE)
            {
                return;
            }

            if(Producer != null)
            {
                CurrencyModel currency = Town.Player.GetCurrency(Data.ProductionType);
                Producer.SetCurrency(currency);
                if(IsBuilding())
                {
                    Producer.SetRate(0);
                }
                else
                {
                    Producer.SetRate(LevelData.ProductionRate);
                    Producer.SetCapacity(LevelData.ProductionCapacity);
                }
            }
        }

        protected void UpdateStorages()
        {
            // Skipped in PvE modes. A steel storage is made sure of first, so even a level with
            // zero steel capacity ends up with one, set to 0.
            if(Manager.VisitMode == VisitMode.PVE || Manager.VisitMode == VisitMode.ScoutPVE)
            {
                return;
            }

            CheckUpgradedStorages(CurrencyType.Steel);
            for(int i = 0; i < Storages.Count; ++i)
            {
                StorageModel storage = Storages[i];
                if(storage.Type == CurrencyType.Coins)
                {
                    storage.SetCapacity(LevelData.CoinsCapacity);
                }
                else if(storage.Type == CurrencyType.Goods)
                {
                    storage.SetCapacity(LevelData.GoodsCapacity);
                }
                else if(storage.Type == CurrencyType.Steel)
                {
                    storage.SetCapacity(LevelData.SteelCapacity);
                }
            }
        }

        protected void OnManufacturerChange(ModelObject m, string changed, object args)
        {
            NotifyChange("manufacturer");
            UpdateProduction();
        }

        protected void OnGuardChange(ModelObject m, string changed, object args)
        {
            // Only the guard's build and level changes are passed on, as a guard notice plus a
            // production refresh.
            if(changed == "build" || changed == "level")
            {
                NotifyChange("guard");
                UpdateProduction();
            }
        }

        protected void OnChange(ModelObject m, string changed, object args)
        {
            // On destruction with an attacker present, battle abilities and deployment points are
            // earned, and camps, outlaw camps, cow paddocks and cart stations are replaced by a
            // deployment area. The guard dies with the building, taking damage equal to its own
            // hit points from the same instigator, so args must be the DamageInfo of that hit.
            if(changed == "hitpoints" && HitPoints == 0)
            {
                if(Manager.Player.Attacker != null)
                {
                    if(Manager.RaidLogic != null)
                    {
                        Manager.RaidLogic.EarnBattleAbilities(this);
                    }
                    Manager.Player.Attacker.Troops.EarnDeploymentPoints(this);
                    if(Type == BuildingType.Camp || Type == BuildingType.OutlawCamp || Type == BuildingType.CowPaddock || Type == BuildingType.CartStation)
                    {
                        DeploymentArea area = Town.ReplaceBuildingWithDeploymentArea(this);
                        NotifyChange("NewDeploymentArea", area);
                    }
                }

                if(Guard != null)
                {
                    DamageInfo damage = args as DamageInfo;
                    Guard.TakeDamage(Guard.HitPoints, damage.Instigator, damage.EffectType);
                }
            }
            else if(changed == "position")
            {
                // Keeps CenterPosition in step with moves.
                UpdateCenterPosition();
            }
        }

        /// <summary>
        /// Adds one storage of the given currency when none exists; a null Storages list counts as
        /// empty in the search.
        /// </summary>
        private void CheckUpgradedStorages(CurrencyType currencyType)
        {
            bool hasSteelStorage = false;
            for(int i = 0; i < (Storages == null ? 0 : Storages.Count); i++)
            {
                if(Storages[i].Type == currencyType)
                {
                    hasSteelStorage = true;
                    break;
                }
            }

            if(!hasSteelStorage)
            {
                StorageModel steelStorage = new StorageModel(currencyType);
                steelStorage.SetManager(Manager);
                steelStorage.Initialize();
                Storages.Add(steelStorage);
            }
        }
    }
}
