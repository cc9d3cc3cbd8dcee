using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WestModel;

/// <summary>
/// Visits, raids and replays, and the requests that need the game server (other players' towns,
/// locks, posses, high scores). When a server is configured and ForceOffline is off, the model
/// runs on the online server service; a request that fails ends in the callers' own notice.
/// </summary>
public partial class GameManager
{
	private const int HighScoreCount = 100;

	private OnlineServerService onlineService;

	/// <summary>
	/// Whether the server's copy of the player has been looked at since the game started.
	/// </summary>
	private bool serverPlayerChecked;

	/// <summary>
	/// The map tile being scouted or attacked, null in the own town.
	/// </summary>
	public MapTile visitTile { get; protected set; }

	public MapTileType LastAttackTargetType { get; set; }
	public int LastAttackTargetX { get; protected set; }
	public int LastAttackTargetY { get; protected set; }

	/// <summary>
	/// True while a lock on another player is requested.
	/// </summary>
	public bool LockingPlayer { get; protected set; }

	/// <summary>
	/// The raid whose replay is shown.
	/// </summary>
	public RaidResultData CurrentRaidResultData { get; set; }

	public BaseModel.HighScores HighScores { get; set; }
	public BaseModel.HighScores HighScoresCountry { get; set; }
	public BaseModel.HighScores HighScoresFriends { get; set; }

	/// <summary>
	/// Raised with the tab index (global, country, friends) whose scores have arrived.
	/// </summary>
	public event Action<int> OnHighscoreChange;

	public List<PosseModel> PosseSearchResult { get; protected set; }
	public string PosseSearchKeyword { get; protected set; }

	/// <summary>
	/// Set when the player confirms the server's disconnect message: the model ends the session
	/// (saving the player on the server), the connection is left and the game goes on offline.
	/// </summary>
	public bool disconnectFromServer
	{
		set
		{
			if (!value)
				return;
			ForceOffline = true;
			if (onlineService != null)
			{
				Execute(new TickModelCommand(false, true));
				SignalRClient.instance.Disconnect();
				modelManager.ServerService = new DefaultServerService();
			}
		}
	}

	/// <summary>
	/// The online service when a server is configured and ForceOffline is off, else the offline one.
	/// </summary>
	private BaseModel.IServerServiceV1 CreateServerService()
	{
		if (ForceOffline || string.IsNullOrEmpty(ActiveBuildConfiguration.ServerHostPort))
			return new DefaultServerService();
		if (onlineService == null)
		{
			onlineService = new OnlineServerService(SignalRClient.instance);
			SignalRClient.instance.OnPlayerModel += HandleServerPlayer;
			SignalRClient.instance.OnQueueMessage += HandleQueueMessage;
			GroupManager.SetService(onlineService);
		}
		return onlineService;
	}

	/// <summary>
	/// Hands the model to the online service; the first time it connects, later (a reloaded model)
	/// it fetches the player's posse again.
	/// </summary>
	private void ConnectToServer()
	{
		if (onlineService == null)
			return;
		bool first = onlineService.Manager == null;
		onlineService.Manager = modelManager;
		if (first)
			SignalRClient.instance.Connect(ActiveBuildConfiguration.ServerHostPort, ActiveBuildConfiguration.ServerSecureConnection);
		else if (SignalRClient.instance.Connected)
			LoadPlayerPosse();
	}

	/// <summary>
	/// At the first login the server's copy of the player, when it has one, replaces the local
	/// one (attacks on the town are in it). Otherwise the player takes the server's user id and
	/// is saved there.
	/// </summary>
	private void HandleServerPlayer(string json)
	{
		if (!serverPlayerChecked && !string.IsNullOrEmpty(json) && modelManager.VisitMode == BaseModel.VisitMode.None)
		{
			serverPlayerChecked = true;
			modelManager = new DrillModelManager(gameEconomyData, onlineService);
			modelManager.GEDHash = gedHash;
			modelManager.Analytics = AnalyticsManager.instance;
			playerModel = modelManager.LoadPlayer(json);
			onlineService.Manager = modelManager;
			DrillLog.Log("Player loaded from the server");
			LoadPlayerPosse();
			LoadTownScene();
			return;
		}
		serverPlayerChecked = true;
		playerModel.HashedId = SignalRClient.instance.userId;
		modelManager.Save(BaseModel.SaveType.Player);
		LoadPlayerPosse();
	}

	private void LoadPlayerPosse()
	{
		string posseId = playerModel.GetPosseId();
		if (!string.IsNullOrEmpty(posseId) && modelManager.GetGroupModel(posseId) == null)
			onlineService.LoadGroup(posseId);
	}

	/// <summary>
	/// A command another player queued for this one (an invitee's reward claim), run on the own
	/// player at the current time.
	/// </summary>
	private void HandleQueueMessage(string json)
	{
		BaseModel.JsonCommand jsonCommand = MessageSerializer.DeserializeObject<BaseModel.JsonCommand>(json);
		BaseModel.ModelCommand command = MessageSerializer.DeserializeObject(typeof(DrillModelManager).Assembly.GetType(jsonCommand.Type), jsonCommand.Command) as BaseModel.ModelCommand;
		command.ModelId = playerModel.ModelId;
		command.Time = 0;
		command.SequenceId = 0;
		modelManager.ExecuteCommand(command);
	}

	/// <summary>
	/// Scouts or attacks a tile of the own map, or visits another player (playerId). The mission
	/// towns of the own map are built locally; other players' towns come from the server.
	/// </summary>
	public void LoadVisitModel(BaseModel.VisitMode mode, GridPosition tile, string playerId = null)
	{
		// (-1, -1) stands for the revenge tile, which GetTile returns while revenging.
		MapTile mapTile = null;
		if (tile != null && (playerModel.IsRevenging || (tile.x >= 0 && tile.y >= 0)))
			mapTile = playerModel.Map.GetTile((int)tile.x, (int)tile.y);
		if (playerId != null || mapTile == null || mapTile.TileType == MapTileType.PlayerOpponent)
		{
			if (playerId == null && mapTile != null && mapTile.PlayerOpponent != null)
				playerId = mapTile.PlayerOpponent.HashedId;
			SignalRClient.instance.RequestCommand("LoadPlayer", playerId, mode.ToString(), delegate(string json)
			{
				if (RequestFailed("LoadPlayer " + playerId, json))
				{
					TownHUD hud = GetHUD();
					if (hud != null)
						hud.SetNotification("LOC_UNABLE_UPDATE_PLAYER_INFO", 4f);
					return;
				}
				StartVisit(mode, mapTile, json);
			});
			return;
		}
		StartVisit(mode, mapTile, CreateMissionPlayer(mapTile));
	}

	/// <summary>
	/// Visits the player saved as visitedJson, from the map tile (null for a visit from a list).
	/// </summary>
	private void StartVisit(BaseModel.VisitMode mode, MapTile mapTile, string visitedJson)
	{
		visitTile = mapTile;
		if (mode == BaseModel.VisitMode.PVE || mode == BaseModel.VisitMode.PVP)
		{
			LastAttackTargetType = mapTile.TileType;
			LastAttackTargetX = mapTile.GetX();
			LastAttackTargetY = mapTile.GetY();
		}
		// From scouting straight into the attack: the scouting visit ends first.
		if (modelManager.VisitMode != BaseModel.VisitMode.None)
			modelManager.EndVisit();
		modelManager.StartVisit(mode, visitedJson);
		if (onlineService != null)
			onlineService.VisitedPlayer = modelManager.VisitManager.Player;
		LoadTownScene();
	}

	/// <summary>
	/// The defender of a mission tile: a new player whose town is the mission's layout
	/// (Resources/Missions) plus, on a raid site, its modules (Resources/Modules) at the mission's
	/// module places. It is handed over as a save, to be set up by the visit manager.
	/// </summary>
	private string CreateMissionPlayer(MapTile tile)
	{
		PVEMission mission = gameEconomyData.GetPVEMission(tile.MissionId);
		string missionText = Resources.Load<TextAsset>("Missions/" + mission.Id).text;
		RaidSiteModule layout = MessageSerializer.DeserializeObject<RaidSiteModule>(missionText);
		List<RaidSiteModule> parts = new List<RaidSiteModule>();
		parts.Add(layout);
		for (int i = 0; tile.RaidSiteInfo != null && tile.RaidSiteInfo.ModuleIds != null && i < tile.RaidSiteInfo.ModuleIds.Count; i++)
		{
			RaidSiteModule module = LoadLayout("Modules/" + tile.RaidSiteInfo.ModuleIds[i]);
			module.Offset(mission.RaidSiteModuleObjects[i].Position, layout.Width, layout.Height);
			parts.Add(module);
		}

		PlayerModel defender = new PlayerModel();
		new DrillModelManager(gameEconomyData).SetPlayer(defender);
		TownModel town = defender.Town;
		town.Buildings.Clear();
		town.Vegetations.Clear();
		town.SetGridSize(layout.Width, layout.Height);
		town.RaidSiteModuleObjects = mission.RaidSiteModuleObjects;
		// The mission's deployment areas; modules have none.
		town.DeploymentAreas = JObject.Parse(missionText)["DeploymentAreas"].ToObject<List<DeploymentArea>>();
		town.SpawnPoints = new List<SpawnPoint>();
		town.BlockerObjects = new List<BlockerObject>();
		town.CustomObjects = new List<CustomObject>();
		for (int p = 0; p < parts.Count; p++)
		{
			RaidSiteModule part = parts[p];
			string moduleId = p > 0 ? part.Id : null;
			for (int i = 0; part.Buildings != null && i < part.Buildings.Count; i++)
			{
				BuildingModel building = town.SpawnBuilding(part.Buildings[i].Type, part.Buildings[i].Level, part.Buildings[i].GridPosition);
				building.ModuleId = moduleId;
			}
			for (int i = 0; part.Vegetations != null && i < part.Vegetations.Count; i++)
			{
				VegetationModel vegetation = part.Vegetations[i];
				InitialVegetationData data = new InitialVegetationData();
				data.Type = vegetation.Type;
				data.CostType = vegetation.CostType;
				data.Cost = vegetation.Cost;
				data.BonusType = vegetation.BonusType;
				data.Bonus = vegetation.Bonus;
				town.SpawnVegetation(data, vegetation.GridPosition);
			}
			for (int i = 0; part.SpawnPoints != null && i < part.SpawnPoints.Count; i++)
			{
				part.SpawnPoints[i].ModuleId = moduleId;
				town.SpawnPoints.Add(part.SpawnPoints[i]);
			}
			if (part.BlockerObjects != null)
				town.BlockerObjects.AddRange(part.BlockerObjects);
			if (part.CustomObjects != null)
				town.CustomObjects.AddRange(part.CustomObjects);
		}

		// Not in a tutorial, so the town spawns its mission characters once it runs, not while laid out.
		defender.Tutorial.Step = -1;
		JObject player = JObject.Parse(MessageSerializer.SerializeObject(defender));
		player["Name"] = mission.Name;
		player["Level"] = mission.Level;
		return player.ToString();
	}

	private RaidSiteModule LoadLayout(string path)
	{
		return MessageSerializer.DeserializeObject<RaidSiteModule>(Resources.Load<TextAsset>(path).text);
	}

	/// <summary>
	/// Ends the raid or visit; the visited town stays on screen for the raid result.
	/// </summary>
	public void ReturnFromVisit()
	{
		if (modelManager.VisitMode == BaseModel.VisitMode.None)
			return;
		EndVisitCommand command = new EndVisitCommand();
		command.MessageTranslations = LocalizationManager.GetTextForNotification("LOC_NEW_CARDS_AVAILABLE");
		command.HealingMessageTranslations = LocalizationManager.GetTextForNotification("LOC_NOTIFICATION_TROOPS_HEALED");
		Execute(command);
		playerModel.ForceUpdate();
	}

	/// <summary>
	/// Back to the own town, ending a visit still running.
	/// </summary>
	public void ReturnToTown()
	{
		ReturnFromVisit();
		visitTile = null;
		LoadTownScene();
	}

	public void ReturnFromReplay()
	{
		if (modelManager.VisitMode == BaseModel.VisitMode.Replay)
			modelManager.EndVisit();
		CurrentRaidResultData = null;
		LoadTownScene();
	}

	/// <summary>
	/// Replays are kept on the server.
	/// </summary>
	public void LoadReplay(string replayGuid)
	{
		SignalRClient.instance.RequestCommand("LoadReplay", replayGuid, null, delegate(string json)
		{
			if (RequestFailed("LoadReplay " + replayGuid, json))
			{
				CurrentRaidResultData = null;
				return;
			}
			modelManager.StartReplay(MessageSerializer.DeserializeObject<ReplayData>(json));
			LoadTownScene();
		});
	}

	/// <summary>
	/// Plays the loaded replay again from its start.
	/// </summary>
	public void RestartReplay()
	{
		modelManager.StartReplay(modelManager.ReplayData);
		LoadTownScene();
	}

	/// <summary>
	/// Asks the server to lock another player for an attack; a failed request is answered as
	/// Failed.
	/// </summary>
	public void LockPlayer(string hashedPlayerId, Action<BaseModel.LockRespond> onCompleted)
	{
		LockingPlayer = true;
		SignalRClient.instance.RequestCommand("LockPlayer", hashedPlayerId, null, delegate(string json)
		{
			BaseModel.LockRespond respond;
			if (RequestFailed("LockPlayer " + hashedPlayerId, json))
			{
				respond = new BaseModel.LockRespond();
				respond.Status = BaseModel.LockRespond.LockStatus.Failed;
			}
			else
			{
				respond = MessageSerializer.DeserializeObject<BaseModel.LockRespond>(json);
			}
			if (onCompleted != null)
				onCompleted(respond);
		});
	}

	public void ReleaseLock()
	{
		LockingPlayer = false;
	}

	/// <summary>
	/// A player opponent as the server describes it.
	/// </summary>
	private class Opponent : BaseModel.IPlayerModel
	{
		public string HashedId { get; set; }

		public string Name { get; set; }

		public int Level { get; set; }

		public int Score { get; set; }
	}

	/// <summary>
	/// Online, the server gives players for the opponent tiles left empty. Then the opponents'
	/// levels are brought up to date (offline from their cached levels).
	/// </summary>
	public void CheckPlayerOpponents()
	{
		List<GridPosition> positions = new List<GridPosition>();
		for (int i = 0; !ForceOffline && i < playerModel.Map.MapTiles.Count; i++)
		{
			MapTile tile = playerModel.Map.MapTiles[i];
			if (tile.TileType == MapTileType.PlayerOpponent && tile.PlayerOpponent == null)
				positions.Add(new GridPosition(tile.GetX(), tile.GetY()));
		}
		if (positions.Count > 0)
		{
			SignalRClient.instance.RequestCommand("GetPlayerOpponents", playerModel.Level.ToString(), positions.Count.ToString(), delegate(string json)
			{
				if (RequestFailed("GetPlayerOpponents", json))
					return;
				List<BaseModel.IPlayerModel> players = new List<BaseModel.IPlayerModel>(MessageSerializer.DeserializeObject<List<Opponent>>(json));
				playerModel.Map.SetPlayerOpponents(positions.GetRange(0, players.Count), players);
			});
		}
		if (MapManager.instance != null)
			MapManager.instance.mapView.RefreshPlayerOppopnentLevels();
	}

	public void GetHighScoreList()
	{
		RequestHighScores("global", 0);
	}

	public void GetHighScoreCountryList()
	{
		RequestHighScores("country", 1);
	}

	public void GetHighScoreFriendsList()
	{
		RequestHighScores("friends", 2);
	}

	/// <summary>
	/// Fetches a score list (global, country or friends, tab index 0 to 2); on failure the scores
	/// stay as they are.
	/// </summary>
	private void RequestHighScores(string list, int index)
	{
		SignalRClient.instance.RequestCommand("GetHighScores", list, HighScoreCount.ToString(), delegate(string json)
		{
			if (RequestFailed("GetHighScores " + list, json))
			{
				return;
			}
			BaseModel.HighScores scores = MessageSerializer.DeserializeObject<BaseModel.HighScores>(json);
			if (index == 0)
				HighScores = scores;
			else if (index == 1)
				HighScoresCountry = scores;
			else
				HighScoresFriends = scores;
			if (OnHighscoreChange != null)
				OnHighscoreChange(index);
		});
	}

	/// <summary>
	/// True when a request failed or was answered with nothing; the failure is logged and the
	/// client's error cleared.
	/// </summary>
	private static bool RequestFailed(string request, string json)
	{
		if (SignalRClient.instance.lastError == null && !string.IsNullOrEmpty(json))
			return false;
		DrillLog.Log(request + " failed: " + SignalRClient.instance.lastError);
		SignalRClient.instance.ClearError();
		return true;
	}

	/// <summary>
	/// A failed posse request ends in the posse window's offline notice.
	/// </summary>
	private void ReportPossesOffline()
	{
		TownHUD hud = GetHUD();
		if (hud == null)
			return;
		if (hud.posseManagement != null && hud.posseManagement.isOpen)
			hud.posseManagement.Refresh();
		else
			hud.SetNotification("LOC_POSSES_OFFLINE", 4f);
	}

	/// <summary>
	/// The posses whose name holds the keyword; they are kept in PosseSearchResult and shown in
	/// the search window if posse management is open on its search tab.
	/// </summary>
	public void SearchPosses(string keyword)
	{
		PosseSearchKeyword = keyword;
		SignalRClient.instance.RequestCommand("SearchPosses", keyword, null, delegate(string json)
		{
			if (RequestFailed("SearchPosses", json))
			{
				ReportPossesOffline();
				return;
			}
			PosseSearchResult = MessageSerializer.DeserializeObject<List<PosseModel>>(json);
			TownHUD hud = GetHUD();
			if (hud != null && hud.posseManagement != null && hud.posseManagement.isOpen && hud.posseManagement.CurrentTab == 1)
				hud.posseManagement.OpenPosseSearch();
		});
	}

	/// <summary>
	/// Shows a posse as the server has it in posse management.
	/// </summary>
	public void GetPosseInfo(string posseId)
	{
		SignalRClient.instance.RequestCommand("GetGroupModel", posseId, null, delegate(string json)
		{
			if (RequestFailed("GetPosseInfo " + posseId, json))
			{
				ReportPossesOffline();
				return;
			}
			TownHUD hud = GetHUD();
			if (hud != null && hud.posseManagement != null)
				hud.posseManagement.OpenPosseInfo(MessageSerializer.DeserializeObject<PosseModel>(json));
		});
	}

	/// <summary>
	/// onResult gets the ids of the posses the player is a member of, as a JSON array.
	/// </summary>
	public void GetUserPosses(string playerId, SignalREventHandler onResult)
	{
		SignalRClient.instance.RequestCommand("GetUserPosses", playerId, null, onResult);
	}
}
