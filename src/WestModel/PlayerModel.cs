namespace WestModel
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json;
	using BaseModel;

	/// <summary>
	/// The player: town, troops, recruiting, map, currencies and progress, saved as one JSON tree.
	/// A new player is set up from the economy data's InitialPlayerData in Initialize; a loaded one
	/// keeps its saved parts. Start links every part back to the player.
	/// </summary>
	public partial class PlayerModel : DrillModelObject, IPlayerModel
	{
		public PlayerModel()
			: base()
		{
		}

		public string Version { get; set; }
		public string HashedId { get; set; }
		[JsonProperty]
		public string Name { get; protected set; }
		[JsonProperty]
		public string Language { get; protected set; }
		public PlayerModelType Type { get; set; }

		public int Level { get; set; }
		public int Xp { get; set; }
		[JsonProperty]
		public int Score { get; protected set; }

		/// <summary>
		/// Creation time; TimeStamp is this in ms since 1970 plus LifeTime.
		/// </summary>
		public DateTime Created { get; set; }

		/// <summary>
		/// The player's own clock in ms; Tick advances it.
		/// </summary>
		public long LifeTime { get; set; }

		[JsonIgnore]
		public long TimeStamp
		{
			get
			{
				DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				return (long)((Created.ToUniversalTime() - epoch).TotalSeconds) * 1000 + LifeTime;
			}
		}

		[JsonProperty]
		public ModelRandom Random { get; protected set; }

		[JsonProperty]
		public BlackboardModel Blackboard { get; protected set; }
		[JsonProperty]
		public CurrencyModel Coins { get; protected set; }
		[JsonProperty]
		public CurrencyModel Goods { get; protected set; }
		public CurrencyModel Steel { get; set; }
		[JsonProperty]
		public CurrencyModel Diamonds { get; protected set; }
		[JsonProperty]
		public TownModel Town { get; protected set; }
		[JsonProperty]
		public TroopsModel Troops { get; protected set; }
		[JsonProperty]
		public RecruitModel Recruit { get; protected set; }
		[JsonProperty]
		public MapModel Map { get; protected set; }
		[JsonProperty]
		public TutorialModel Tutorial { get; protected set; }
		[JsonProperty]
		public ModelList<BattleAbilityModel> BattleAbilities { get; protected set; }
		public DailyEventModel DailyEventModel { get; set; }
		[JsonProperty]
		public ModelList<PosseEventModel> PosseEvents { get; protected set; }

		public AchievementManager AchievementManager { get; set; }
		[JsonProperty]
		public PlayerStatistics Statistics { get; protected set; }
		public DebugFlags DebugFlags { get; set; }

		public int BuildingUpgradePendingId { get; set; }
		public bool MergeAllowed { get; set; }
		public bool MigrateFort { get; set; }
		public List<GuardAndLevel> MigratedGuards { get; set; }
		public List<BuildingType> VanityItemsUnlocked { get; set; }
		[JsonProperty]
		public List<BuildingType> ExtraBuildings { get; protected set; }
		[JsonProperty]
		public List<BoosterType> BoughtBoosters { get; protected set; }

		[JsonProperty]
		public int DailyLogins { get; protected set; }
		[JsonProperty]
		public int MaxDailyLogins { get; protected set; }
		[JsonProperty]
		public long LastLoginDay { get; protected set; }

		/// <summary>
		/// The defender side of a raid gets the attacking player here; null otherwise.
		/// </summary>
		[JsonIgnore]
		public PlayerModel Attacker { get; set; }

		/// <summary>
		/// Sets up a new player from InitialPlayerData. A loaded player already has its town, so
		/// nothing is replaced and parts missing from old saves are left to the migrations.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			if (Town != null)
			{
				return;
			}

			InitialPlayerData initial = GameEconomyData.InitialPlayerData;
			Name = initial.Name;
			Level = 1;
			Created = DateTime.UtcNow;
			Random = new ModelRandom(Manager.GetRandomSeed());
			Statistics = new PlayerStatistics();
			MigratedGuards = new List<GuardAndLevel>();
			VanityItemsUnlocked = new List<BuildingType>();
			ExtraBuildings = new List<BuildingType>();
			BoughtBoosters = new List<BoosterType>();
			RaidResults = new List<RaidResultData>();
			InviteResponses = new List<InviteEntry>();
			ReadArticles = new List<int>();
			BoughtIAPs = new Dictionary<int, int>();
			AchievementManager = new AchievementManager();

			Blackboard = Create(new BlackboardModel());
			Coins = CreateCurrency(CurrencyType.Coins, initial.Coins);
			Goods = CreateCurrency(CurrencyType.Goods, initial.Goods);
			Steel = CreateCurrency(CurrencyType.Steel, 0);
			Diamonds = CreateCurrency(CurrencyType.Diamonds, initial.Diamonds);

			Town = new TownModel();
			Town.SetManager(Manager);
			Town.Initialize();
			Town.SetPlayer(this);
			InitialTownData townData = initial.TownData;
			if (townData != null)
			{
				Town.SetGridSize(townData.GridWidth, townData.GridHeight);
				for (int i = 0; i < townData.BuildingData.Count; i++)
				{
					InitialBuildingData b = townData.BuildingData[i];
					Town.SpawnBuilding(b.Type, b.Level, new GridPosition(b.GridPositionX, b.GridPositionY));
				}
				for (int i = 0; townData.VegetationData != null && i < townData.VegetationData.Count; i++)
				{
					InitialVegetationData v = townData.VegetationData[i];
					Town.SpawnVegetation(v, new GridPosition(v.GridPositionX, v.GridPositionY));
				}
			}

			Troops = Create(new TroopsModel());
			Recruit = Create(new RecruitModel());
			Map = Create(new MapModel());
			Tutorial = Create(new TutorialModel());
			// Step 0 is the tutorial table's empty entry: a new player begins at the first step.
			Tutorial.Step = 1;
			DailyEventModel = Create(new DailyEventModel());
			// The starting town's saloon is already built, so its first hand is dealt as a finished
			// saloon deals it.
			Recruit.SetPlayer(this);
			Recruit.Reset();

			BattleAbilities = new ModelList<BattleAbilityModel>();
			BattleAbilities.SetManager(Manager);
			for (int i = 0; i < initial.BattleAbilityData.Count; i++)
			{
				AddBattleAbility(initial.BattleAbilityData[i].Type, initial.BattleAbilityData[i].Level);
			}
			PosseEvents = new ModelList<PosseEventModel>();
			PosseEvents.SetManager(Manager);
		}

		/// <summary>
		/// Links every part to this player first; base.Start then starts the parts. Starting at
		/// home counts a session.
		/// </summary>
		public override void Start()
		{
			Town.SetPlayer(this);
			Troops.SetPlayer(this);
			Recruit.SetPlayer(this);
			Map.SetPlayer(this);
			if (Tutorial != null)
			{
				Tutorial.SetPlayer(this);
			}
			if (DailyEventModel != null)
			{
				DailyEventModel.SetPlayer(this);
			}

			CurrencyModel[] currencies = { Coins, Goods, Steel, Diamonds };
			for (int i = 0; i < currencies.Length; i++)
			{
				if (currencies[i] != null)
				{
					currencies[i].SetPlayer(this);
					currencies[i].Changed += OnCurrencyChange;
				}
			}
			Town.Changed += OnTownChange;
			Troops.Changed += OnPartChange;
			Recruit.Changed += OnPartChange;
			for (int i = 0; BattleAbilities != null && i < BattleAbilities.Count; i++)
			{
				BattleAbilities[i].Changed += OnPartChange;
			}

			base.Start();

			if (AchievementManager == null)
			{
				AchievementManager = new AchievementManager();
			}
			AchievementManager.Start(this);
			if (Manager.VisitMode == VisitMode.None)
			{
				Statistics.SessionCount++;
				UpdateDailyLogins();
			}
		}

		public override void Tick(long deltaTime)
		{
			LifeTime += deltaTime;
			base.Tick(deltaTime);
			if (Manager.VisitMode == VisitMode.None)
			{
				UpdateDailyLogins();
			}
		}

		public override bool IsValid()
		{
			return Town != null && Troops != null && Recruit != null && Map != null &&
				Coins != null && Goods != null && Diamonds != null &&
				Coins.IsValid() && Goods.IsValid() && Diamonds.IsValid() && (Steel == null || Steel.IsValid());
		}

		/// <summary>
		/// Tells listeners that balances changed after a build or upgrade.
		/// </summary>
		public void ForceUpdate()
		{
			NotifyChange("currency");
		}

		public CurrencyModel GetCurrency(CurrencyType type)
		{
			switch (type)
			{
				case CurrencyType.Coins: return Coins;
				case CurrencyType.Goods: return Goods;
				case CurrencyType.Steel: return Steel;
				case CurrencyType.Diamonds: return Diamonds;
			}
			return null;
		}

		/// <summary>
		/// The sum of the finished buildings' storages of that currency; diamonds have no cap.
		/// </summary>
		public int GetCapacity(CurrencyType type)
		{
			if (type == CurrencyType.Diamonds)
			{
				return int.MaxValue;
			}

			int capacity = 0;
			for (int i = 0; Town != null && i < Town.Buildings.Count; i++)
			{
				StorageModel storage = Town.Buildings[i].GetStorage(type);
				if (storage != null && Town.Buildings[i].Completed)
				{
					capacity += storage.Capacity;
				}
			}
			return capacity;
		}

		public bool IsCurrencyUnlocked(CurrencyType type)
		{
			return GetCapacity(type) > 0;
		}

		/// <summary>
		/// Xp counts within the current level; each NextLevelXP reached moves one level up, to
		/// the last level of PlayerLevelData at most.
		/// </summary>
		public void AddXP(int xp)
		{
			Xp += xp;
			int maxLevel = GameEconomyData.PlayerLevelData.Count;
			while (Level < maxLevel)
			{
				PlayerLevelData data = GameEconomyData.GetPLayerLevelData(Level);
				if (data == null || Xp < data.NextLevelXP)
				{
					break;
				}
				Xp -= data.NextLevelXP;
				SetLevel(Level + 1);
			}
			NotifyChange("xp", xp);
		}

		public void SetLevel(int level)
		{
			Level = level;
			NotifyChange("level", level);
		}

		public void SetScore(int score)
		{
			Score = score;
			NotifyChange("score", score);
		}

		public DrillModelResult SetName(string name)
		{
			if (!IsValidNameCharacters(name) || !IsValidNameLength(name))
			{
				return DrillModelResult.Error;
			}
			Name = name;
			NotifyChange("name", name);
			return DrillModelResult.OK;
		}

		public bool IsValidNameCharacters(string name)
		{
			if (name == null)
			{
				return false;
			}
			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];
				if (!char.IsLetterOrDigit(c) && c != ' ' && c != '_' && c != '-' && c != '.')
				{
					return false;
				}
			}
			return true;
		}

		public bool IsValidNameLength(string name)
		{
			return name != null && name.Length >= 3 && name.Length <= 16;
		}

		public void SetLanguage(string language)
		{
			Language = language;
			NotifyChange("language", language);
		}

		/// <summary>
		/// -1 when no tutorial is running.
		/// </summary>
		public int GetTutorialStep()
		{
			return Tutorial != null ? Tutorial.Step : -1;
		}

		/// <summary>
		/// Logins on consecutive days (by TimeStamp) make a run; a missed day starts again at 1.
		/// </summary>
		public int GetLoginDailyDays()
		{
			return DailyLogins;
		}

		protected void UpdateDailyLogins()
		{
			long day = TimeStamp / 86400000L;
			if (day == LastLoginDay)
			{
				return;
			}
			DailyLogins = (day == LastLoginDay + 1) ? DailyLogins + 1 : 1;
			LastLoginDay = day;
			MaxDailyLogins = Math.Max(MaxDailyLogins, DailyLogins);
		}

		protected T Create<T>(T model) where T : DrillModelObject
		{
			model.SetManager(Manager);
			model.Initialize();
			return model;
		}

		protected CurrencyModel CreateCurrency(CurrencyType type, int value)
		{
			CurrencyModel currency = Create(new CurrencyModel(type));
			currency.Value = value;
			currency.SetPlayer(this);
			return currency;
		}

		protected void OnCurrencyChange(ModelObject m, string changed, object args)
		{
			NotifyChange("currency", m);
		}

		protected void OnPartChange(ModelObject m, string changed, object args)
		{
			NotifyChange(m is TroopsModel ? "troops" : changed, args);
		}

		/// <summary>
		/// Building level events are passed on as they are; any other town change as "town".
		/// </summary>
		protected void OnTownChange(ModelObject m, string changed, object args)
		{
			if (changed == "ponylevel" || changed == "fortlevel" || changed == "courthouselevel" || changed == "saloon")
			{
				NotifyChange(changed, args);
			}
			else if (changed == "buildings" || changed == "building")
			{
				NotifyChange("town", args);
			}
		}
	}
}
