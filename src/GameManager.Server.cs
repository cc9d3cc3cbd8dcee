using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WestModel;

/// <summary>
/// Visits, raids and replays, and the requests that need the game server (other players' towns,
/// locks, posses, high scores). Those report the server as unreachable until a connection exists:
/// the log says so, the player sees the callers' own offline notice, and no answer arrives.
/// </summary>
public partial class GameManager
{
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
	/// Set when the player confirms the server's disconnect message: the connection is left and
	/// the game goes on offline.
	/// </summary>
	public bool disconnectFromServer
	{
		set
		{
			if (value)
				ForceOffline = true;
		}
	}

	private void ReportServerUnreachable(string request)
	{
		DrillLog.Log(request + ": the game server is unreachable");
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
			ReportServerUnreachable("LoadVisitModel " + mode);
			TownHUD hud = GetHUD();
			if (hud != null)
				hud.SetNotification("LOC_UNABLE_UPDATE_PLAYER_INFO", 4f);
			return;
		}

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
		modelManager.StartVisit(mode, CreateMissionPlayer(mapTile));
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
		RaidSiteModule layout = LoadLayout("Missions/" + mission.Id);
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
		ReportServerUnreachable("LoadReplay " + replayGuid);
		CurrentRaidResultData = null;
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
	/// Asks the server to lock another player for an attack. Unreachable, the lock is answered as
	/// failed.
	/// </summary>
	public void LockPlayer(string hashedPlayerId, Action<BaseModel.LockRespond> onCompleted)
	{
		LockingPlayer = true;
		ReportServerUnreachable("LockPlayer " + hashedPlayerId);
		BaseModel.LockRespond respond = new BaseModel.LockRespond();
		respond.Status = BaseModel.LockRespond.LockStatus.Failed;
		if (onCompleted != null)
			onCompleted(respond);
	}

	public void ReleaseLock()
	{
		LockingPlayer = false;
	}

	/// <summary>
	/// Brings the opponents on the map up to date; offline their cached levels are used.
	/// </summary>
	public void CheckPlayerOpponents()
	{
		if (!ForceOffline)
		{
			ReportServerUnreachable("CheckPlayerOpponents");
			return;
		}
		if (MapManager.instance != null)
			MapManager.instance.mapView.RefreshPlayerOppopnentLevels();
	}

	/// <summary>
	/// The scores stay unset, which the list shows as empty.
	/// </summary>
	public void GetHighScoreList()
	{
		ReportServerUnreachable("GetHighScoreList");
	}

	public void GetHighScoreCountryList()
	{
		ReportServerUnreachable("GetHighScoreCountryList");
	}

	public void GetHighScoreFriendsList()
	{
		ReportServerUnreachable("GetHighScoreFriendsList");
	}

	/// <summary>
	/// Posse requests end in the posse window's offline notice.
	/// </summary>
	private void ReportPossesOffline(string request)
	{
		ReportServerUnreachable(request);
		TownHUD hud = GetHUD();
		if (hud == null)
			return;
		if (hud.posseManagement != null && hud.posseManagement.isOpen)
			hud.posseManagement.Refresh();
		else
			hud.SetNotification("LOC_POSSES_OFFLINE", 4f);
	}

	public void SearchPosses(string keyword)
	{
		PosseSearchKeyword = keyword;
		ReportPossesOffline("SearchPosses");
	}

	public void GetPosseInfo(string posseId)
	{
		ReportPossesOffline("GetPosseInfo " + posseId);
	}

	public void GetUserPosses(string playerId, SignalREventHandler onResult)
	{
		ReportPossesOffline("GetUserPosses " + playerId);
	}
}
