using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using BaseModel;

namespace WestModel
{
	/// <summary>
	/// The game's model manager: owns the local player, the economy data and the services, runs save
	/// migrations on load, and during a visit holds a second manager for the visited town.
	/// A player is set up in this order: SetManager, Initialize, migrations, Start.
	/// </summary>
	public class DrillModelManager : ModelManager
	{
		static readonly IMessageSerializer messageSerializer = new MessageSerializer();
		static List<DrillModelMigration> migrations;
		string gedHash;

		public DrillModelManager(GameEconomyData gameEconomyData, IServerServiceV1 serverService = null)
		{
			GameEconomyData = gameEconomyData;
			ServerService = serverService;
			PushNotificationHelper = new PushNotificationHelper(this);
			VisitMode = VisitMode.None;
			State = DrillModelManagerState.Normal;
		}

		public PlayerModel Player { get; protected set; }

		public GameEconomyData GameEconomyData { get; protected set; }

		/// <summary>
		/// Hash of the economy data; client and server must agree on it for a replay to match.
		/// </summary>
		public string GEDHash
		{
			get
			{
				if (gedHash == null && GameEconomyData != null)
				{
					byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(messageSerializer.SerializeObject(GameEconomyData)));
					gedHash = Convert.ToHexString(hash);
				}
				return gedHash;
			}
			set { gedHash = value; }
		}

		/// <summary>
		/// May be null; every caller checks.
		/// </summary>
		public IServerServiceV1 ServerService { get; set; }

		/// <summary>
		/// May be null; every caller checks.
		/// </summary>
		public IAnalytics Analytics { get; set; }

		public PushNotificationHelper PushNotificationHelper { get; protected set; }

		public VisitMode VisitMode { get; protected set; }

		/// <summary>
		/// Manager of the visited town while visiting; null otherwise.
		/// </summary>
		public DrillModelManager VisitManager { get; protected set; }

		public bool IsVisitManager { get; protected set; }

		/// <summary>
		/// On a visit manager, the visiting player.
		/// </summary>
		public PlayerModel AttackingPlayer { get; protected set; }

		/// <summary>
		/// While not Normal, the models bank their elapsed time and catch up later.
		/// </summary>
		public DrillModelManagerState State { get; protected set; }

		public RaidLogic RaidLogic { get; protected set; }

		public ReplayLogic ReplayLogic { get; protected set; }

		public ReplayData ReplayData { get; protected set; }

		/// <summary>
		/// The newest migration version; a new player starts at it.
		/// </summary>
		public static string CurrentVersion
		{
			get
			{
				List<DrillModelMigration> all = GetMigrations();
				return all.Count > 0 ? all[all.Count - 1].Version : "0.0.0";
			}
		}

		public void SetState(DrillModelManagerState state)
		{
			State = state;
		}

		public IMessageSerializer GetMessageSerializer()
		{
			return messageSerializer;
		}

		/// <summary>
		/// Reads a saved player and sets it up as this manager's player.
		/// </summary>
		public PlayerModel LoadPlayer(string json)
		{
			PlayerModel player = messageSerializer.DeserializeObject<PlayerModel>(json);
			SetPlayer(player);
			return player;
		}

		/// <summary>
		/// Sets up a loaded player (migrated to the current version) or a new one (no town yet; it is
		/// built from the initial player data and gets the current version).
		/// </summary>
		public void SetPlayer(PlayerModel player)
		{
			bool isNew = player.Town == null;
			Player = player;
			player.SetManager(this);
			player.Initialize();
			if (isNew)
			{
				player.Version = CurrentVersion;
			}
			else
			{
				Migrate(player);
			}
			if (AttackingPlayer != null)
			{
				player.Attacker = AttackingPlayer;
			}
			player.Start();
		}

		/// <summary>
		/// Runs the migrations newer than the player's version: every Migrate, then every PostMigrate.
		/// </summary>
		public void Migrate(PlayerModel player)
		{
			List<DrillModelMigration> pending = GetPendingMigrations(player.Version, GetMigrations());
			for (int i = 0; i < pending.Count; i++)
			{
				Debug.Log("Migrating player to " + pending[i].Version);
				pending[i].Migrate(player, this);
			}
			for (int i = 0; i < pending.Count; i++)
			{
				pending[i].PostMigrate(player, this);
			}
			if (pending.Count > 0)
			{
				player.Version = pending[pending.Count - 1].Version;
			}
		}

		/// <summary>
		/// Every migration class in the model, oldest version first.
		/// </summary>
		public static List<DrillModelMigration> GetMigrations()
		{
			if (migrations == null)
			{
				List<DrillModelMigration> all = new List<DrillModelMigration>();
				Type[] types = typeof(DrillModelMigration).Assembly.GetTypes();
				for (int i = 0; i < types.Length; i++)
				{
					if (types[i].IsSubclassOf(typeof(DrillModelMigration)) && !types[i].IsAbstract && types[i].GetConstructor(Type.EmptyTypes) != null)
					{
						all.Add((DrillModelMigration)Activator.CreateInstance(types[i]));
					}
				}
				migrations = GetPendingMigrations(null, all);
			}
			return migrations;
		}

		/// <summary>
		/// The migrations whose Version is newer than version, in version order; equal versions keep
		/// their given order. A null version is older than all.
		/// </summary>
		public static List<DrillModelMigration> GetPendingMigrations(string version, IEnumerable<DrillModelMigration> all)
		{
			SemVer current = new SemVer(version);
			List<DrillModelMigration> pending = new List<DrillModelMigration>();
			foreach (DrillModelMigration migration in all)
			{
				if (version == null || new SemVer(migration.Version).CompareTo(current) > 0)
				{
					pending.Add(migration);
				}
			}
			pending.CoctailSort((a, b) => new SemVer(a.Version).CompareTo(new SemVer(b.Version)));
			return pending;
		}

		/// <summary>
		/// Advances the clock, then ticks the player, the visited town and the replay.
		/// </summary>
		public override void Tick(long deltaTime)
		{
			base.Tick(deltaTime);
			if (Player != null)
			{
				Player.Tick(deltaTime);
			}
			foreach (GroupModelBase group in new List<GroupModelBase>(GroupModels.Values))
			{
				group.Tick(deltaTime);
			}
			if (VisitManager != null)
			{
				VisitManager.Tick(deltaTime);
			}
			if (ReplayLogic != null)
			{
				ReplayLogic.Tick(deltaTime);
			}
		}

		/// <summary>
		/// Visits another town. visited is a player not yet set up (a save, or a town built from a
		/// mission); it is first run forward by deltaTime. PVE and PVP visits start a raid.
		/// </summary>
		public DrillModelManager StartVisit(VisitMode mode, PlayerModel visited, long deltaTime = 0)
		{
			string startState = messageSerializer.SerializeObject(visited);
			DrillModelManager visit = CreateVisitManager(mode, visited, deltaTime);
			VisitManager = visit;
			VisitMode = mode;
			if (mode == VisitMode.PVE || mode == VisitMode.PVP)
			{
				State = DrillModelManagerState.Attacking;
				RaidLogic = new RaidLogic(this);
				RaidLogic.StartRaid(startState, deltaTime);
			}
			return visit;
		}

		public DrillModelManager StartVisit(VisitMode mode, string visitedJson, long deltaTime = 0)
		{
			return StartVisit(mode, messageSerializer.DeserializeObject<PlayerModel>(visitedJson), deltaTime);
		}

		/// <summary>
		/// Plays a recorded raid back against the defender's town as it was when the raid started.
		/// </summary>
		public DrillModelManager StartReplay(ReplayData replayData)
		{
			PlayerModel defender = messageSerializer.DeserializeObject<PlayerModel>(replayData.AttackTargetStartStateJson);
			ReplayData = replayData;
			VisitManager = CreateVisitManager(VisitMode.Replay, defender, replayData.AttackTargetStartTickTime);
			VisitMode = VisitMode.Replay;
			State = DrillModelManagerState.Attacking;
			ReplayLogic = new ReplayLogic(this, replayData.AttackTargetStartStateJson, replayData.AttackTargetStartTickTime);
			ReplayLogic.Start();
			return VisitManager;
		}

		protected DrillModelManager CreateVisitManager(VisitMode mode, PlayerModel visited, long deltaTime)
		{
			DrillModelManager visit = new DrillModelManager(GameEconomyData);
			visit.Mode = Mode;
			visit.Debug = Debug;
			visit.gedHash = gedHash;
			visit.IsVisitManager = true;
			visit.VisitMode = mode;
			visit.AttackingPlayer = Player;
			visit.SetPlayer(visited);
			// The first tick also sets up the town's characters, which the raid start needs.
			visit.Tick(deltaTime);
			visit.Time = Time;
			if (mode == VisitMode.PVE || mode == VisitMode.PVP || mode == VisitMode.Replay)
			{
				visit.State = DrillModelManagerState.Defending;
			}
			return visit;
		}

		/// <summary>
		/// Ends the visit: a raid is scored (and saved), the troops used start healing, and the
		/// manager is back home. False when there is no visit.
		/// </summary>
		public bool EndVisit()
		{
			if (VisitManager == null)
			{
				return false;
			}
			bool raided = RaidLogic != null;
			SaveType saveType = raided ? RaidLogic.EndRaid() : SaveType.Player;
			if (ReplayLogic != null)
			{
				ReplayLogic.StopReplay();
			}
			VisitManager = null;
			RaidLogic = null;
			ReplayLogic = null;
			ReplayData = null;
			VisitMode = VisitMode.None;
			State = DrillModelManagerState.Normal;
			if (raided)
			{
				Player.Troops.StartHealing();
				Save(saveType);
			}
			return true;
		}

		/// <summary>
		/// Saving goes through the server service; without one nothing is saved.
		/// </summary>
		public void Save(SaveType saveType)
		{
			if (ServerService != null)
			{
				ServerService.Save(saveType, false);
			}
		}

		/// <summary>
		/// Ends the session at the given time: a running visit is ended and the player saved.
		/// False when the time is not the manager's.
		/// </summary>
		public bool Disconnect(long time)
		{
			if (time != Time)
			{
				return false;
			}
			if (VisitManager != null)
			{
				EndVisit();
			}
			Save(SaveType.Player);
			return true;
		}

		/// <summary>
		/// Null when the type is unknown or the text does not read as that command.
		/// </summary>
		public GroupCommandBase DeserializeGroupCommand(string type, string json)
		{
			Type commandType = type == null ? null : typeof(DrillModelManager).Assembly.GetType(type);
			if (commandType == null || !typeof(GroupCommandBase).IsAssignableFrom(commandType))
			{
				return null;
			}
			try
			{
				return messageSerializer.DeserializeObject(commandType, json) as GroupCommandBase;
			}
			catch (Newtonsoft.Json.JsonException)
			{
				return null;
			}
		}

		public void RemoveGroup(string groupId)
		{
			if (groupId != null)
			{
				GroupModels.Remove(groupId);
			}
		}

		/// <summary>
		/// Offline refresh of opponent levels from what the client already knows; scores stay.
		/// </summary>
		public void UpdateOpponentInfo(List<OpponentInfo> opponents)
		{
			List<PlayerInfo> infos = new List<PlayerInfo>();
			List<MapTile> tiles = Player.Map.MapTiles;
			for (int i = 0; i < opponents.Count; i++)
			{
				PlayerInfo info = new PlayerInfo { HashedId = opponents[i].HashedId };
				int level;
				int.TryParse(opponents[i].Level, out level);
				info.Level = level;
				for (int j = 0; tiles != null && j < tiles.Count; j++)
				{
					if (tiles[j].PlayerOpponent != null && tiles[j].PlayerOpponent.HashedId == info.HashedId)
					{
						info.Score = tiles[j].PlayerOpponent.Score;
					}
				}
				infos.Add(info);
			}
			UpdatePlayerInfo(infos, "PlayerOpponents");
		}

		/// <summary>
		/// Applies player info from the server; key names the list it belongs to ("PlayerOpponents").
		/// </summary>
		public void UpdatePlayerInfo(List<PlayerInfo> infos, string key)
		{
			if (key == "PlayerOpponents")
			{
				Player.Map.UpdateOpponentInfo(infos);
			}
			else
			{
				Debug.LogWarning("UpdatePlayerInfo: unknown key " + key);
			}
		}
	}
}
