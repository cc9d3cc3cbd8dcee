using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BaseModel;
using WestModel;

public class MapView : MonoBehaviour 
{
	private const string RailroadNodeName = "railroad_";
	
	public GameObject mapTilePrefab;
	public GameObject oilDerrickPrefab;
	public Vector3 oilDerrickLocalPosition;
	public float tileSpacing;
	public GameObject PonyPrefab;
	public MapModel model;
	public float offSetX;
	public float offSetY;
	public Color CurrencyAlertColor;
	public Color CurrencyColor;
	public Color HighlightColor;
	public MapShadowGridVisualization shadowGrid;
	public MapShadowHighlightVisualization shadowHighlight;
	public GameObject RailroadPrefab;
	public MapTileView RewardFXTile;

	public int PlayerInfoRefreshInHours = 48;
	public int RailroadNodesTeasedDistance = 3;

	private int poniesOnTheRoad;
	private MapTileView[,] map;
	private MapScoutMenu mapScoutMenu;
	private MapFriendlyProductionPopup friendlyProductionPopup;
	private List<MapTile> revealedTiles;
	private MapTile HighlightedTile;
	
	public bool PonyOnTheRoad
	{
		get
		{
			return poniesOnTheRoad > 0;
		}
	}
	
	protected bool Clicked
	{
		get;
		set;
	}
	
	protected void LateUpdate()
	{
		if (MapManager.instance != null && MapManager.instance.mapActive)
		{
			Clicked = GameManager.instance.CheckWorldClick();
			
			// Tutorial logic cancel click on tiles
			if (TutorialLogic.instance.Running && !TutorialLogic.instance.Allow("map-tile") && Clicked)
				return;
			
			// Close scout menu when player clicks anywhere in the world 
			if (mapScoutMenu != null || friendlyProductionPopup != null)
			{
				if (Clicked)
				{
					if (mapScoutMenu != null)
					{
						SetScoutMenu(null);
						RemHighlight();
						ResetHighlight();
					}
					
					if (friendlyProductionPopup != null)
					{
						SetFriendlyProductionPopup(null);
					}
				}
			}
			
			// Close scout menu when player clicks on a gui element
			if ((!TutorialLogic.instance.Running && GameManager.instance.guiAction) ||
					(TutorialLogic.instance.Running && TutorialLogic.instance.Allow("map-tile") && GameManager.instance.guiAction))
			{
				// A GUI click closes the popup unless it lands inside the popup or on the element
				// that opened it.
				if (mapScoutMenu != null && !GameManager.instance.GetGUITarget().transform.IsChildOf(mapScoutMenu.transform) && GameManager.instance.GetGUITarget() != mapScoutMenu.originatingTarget)
				{
					Destroy(mapScoutMenu.gameObject);
				}
				
				if (friendlyProductionPopup != null && !GameManager.instance.GetGUITarget().transform.IsChildOf(friendlyProductionPopup.transform) && GameManager.instance.GetGUITarget() != friendlyProductionPopup.originatingTarget)
				{
					Destroy(friendlyProductionPopup.gameObject);
				}
			}
			
			// Derricks are spawned before the server is told to clear the respawn list, so the
			// list is read while still filled.
			if (model.RespawnedTiles.Count > 0) 
			{
				List<int> TilesToSpawn = model.RespawnedTiles;
				
				for (int i = 0, maxTiles = TilesToSpawn.Count; i < maxTiles; i++)
				{
					MapTile tileToSpawn = model.GetTileForIndex(TilesToSpawn[i]);
					// Opponent tiles are skipped; only other respawned tiles get a rising derrick.
					if (tileToSpawn.TileType != MapTileType.PlayerOpponent)
					{
						SpawnOilDerrick(TilesToSpawn[i]);
					}
				}
				
				// NOTE (2012-08-18): Server-side clearing of spawned tiles. 1. Send command, 2. Check for errors, 3. If there is an error show a message, 4. If no error continue
				ClearSpawnedTilesCommand cmd = new ClearSpawnedTilesCommand(GameManager.instance.playerModel);
				DrillModelCommandRespond result = GameManager.instance.modelManager.ExecuteCommand(cmd) as DrillModelCommandRespond;
				DrillModelResult res = result.GetModelResult();
				
				// A failed clear only shows a notification; the refresh steps below still run.
				if (res != DrillModelResult.OK)
				{
					TownManager.instance.townView.hud.SetNotification("Unable to set spawned enemies as viewed", 4f);
				}
				
				GameManager.instance.CheckPlayerOpponents();
				TownManager.instance.townView.hud.battleLogSlider.RefreshLog();
			}
			
			// AlreadyRewarding keeps the reward from being granted again on following frames while
			// RaidResultData is still set.
			if (GameManager.instance.playerModel.RaidResultData != null && !GameManager.instance.AlreadyRewarding)
			{
				GameManager.instance.AlreadyRewarding = true;
				GameManager.instance.PlayerRewarded = false;
				GameManager.instance.RewardPlayer(true);

				if (enabled && CanStartCooldownAndEventsTutorial()) 
				{
					TutorialLogic.instance.Run("IntroduceRaidSiteCooldowndAndEvents");
				}
			}
			
			for (int i = 0; i < model.SizeX; ++i)
			{
				for (int j = 0; j < model.SizeY; ++j)
				{
					if (map[i, j] != null)
					{
						map[i, j].DoLateUpdate();
					}
				}
			}
			
			// NOTE (2012-09-01): tutorial pony express introduction
			if (enabled && model.Player.Tutorial.CanStartPonyExpress())
			{
				TutorialLogic.instance.Run("IntroducePonyExpress");
			}
		}
	}
	
	/// <summary>
    /// True if events were not introduced yet, a raid site is on cooldown, an event is running and there are event points to collect
    /// </summary>
    public bool CanStartCooldownAndEventsTutorial()
    {
        GameManager gameManager = GameManager.instance;
        PlayerModel player = gameManager.playerModel;

        // Each check returns early; all four conditions must hold: events not introduced, no
        // tutorial running, some raid site cooling down, and a running event with points above
        // zero.
        if (player.Tutorial.EventsIntroduced || TutorialLogic.instance.Running)
        {
        	return false;
        }

        bool hasCooldown = false;
        List<MapTile> mapTiles = player.Map.MapTiles;
        for (int i = 0; i < mapTiles.Count; i++)
        {
        	if (mapTiles[i].GetRaidSiteCoolDownLeft() > 0L)
        	{
        		hasCooldown = true;
        		break;
        	}
        }

        if (!hasCooldown)
        {
        	return false;
        }

        DailyEventModel dailyEvent = player.DailyEventModel;

        // don't run tutorial if event is not running;
        if (!dailyEvent.Running || dailyEvent.CalculateDailyEventRewardPoints() == 0)
        {
        	return false;
        }

        return true;
    }

	/// <summary>
    /// Increment the pony count on the map.
    /// </summary>
	public void IncrementPonyCount()
	{
		++poniesOnTheRoad;
	}
	
	/// <summary>
    /// Decrements the pony count on the map, and refreshes tiles if the count is 0 afterward.
    /// </summary>
	public void DecrementPonyCount()
	{
		// Can go below zero if decremented more often than incremented; tiles only refresh when it
		// lands exactly on zero.
		--poniesOnTheRoad;

		if (poniesOnTheRoad == 0)
		{
			RefreshTiles();
		}
	}

	/// <summary>
    /// Set the scout menu on the map, replacing any active one.
    /// </summary>
	public void SetScoutMenu(MapScoutMenu menu)
	{
		// Opening either popup always closes the other, so at most one is open at a time.
		if (mapScoutMenu != null)
		{
			Destroy(mapScoutMenu.gameObject);
		}
		
		mapScoutMenu = menu;

		if (friendlyProductionPopup != null)
		{ 
			Destroy(friendlyProductionPopup.gameObject);
		}
	}
	
	/// <summary>
    /// Set the friendly production popup onto the map, replacing any active one.
    /// </summary>
	public void SetFriendlyProductionPopup(MapFriendlyProductionPopup popup)
	{
		if (friendlyProductionPopup != null)
		{
			Destroy(friendlyProductionPopup.gameObject);
		}
		
		friendlyProductionPopup = popup;
		
		if (mapScoutMenu != null)
		{
			Destroy(mapScoutMenu.gameObject);
		}
	}

	/// <summary>
    /// Initialize the map.
    /// </summary>
	public void Init() 
	{
		DrillLog.Log("MapView.Init()");
		this.map = new MapTileView[model.SizeX, model.SizeY];
		// Integer division centres the grid; for SizeX 9 and spacing 10 the offset is 4 * 10 = 40.
		this.offSetX = model.SizeX / 2 * tileSpacing;
		this.offSetY = model.SizeY / 2 * tileSpacing;
		this.InitMap();
		this.shadowGrid.Initialize(this.model);
		this.shadowHighlight.Initialize(this.model);
		
		revealedTiles = new List<MapTile>();
		
		if (GameManager.IsHighEndDevice() == true)
		{
			MapManager.instance.vignetting.enabled = true;
		}
		else
		{
			MapManager.instance.vignetting.enabled = false;
		}
	}
	
	public void SetModel(MapModel model)
	{
		this.model = model;
	}

	/// <summary>
    /// Initialize this map view.
    /// </summary>
	public void InitMap()
	{	
		List<int> respawnedTiles = model.RespawnedTiles;
		
		for (int i = 0; i < model.SizeX; ++i)
		{
			for (int j = 0; j < model.SizeY; ++j)
			{
				map[i,j] = CreateTile(i, j);

				// Tiles just respawned skip the derrick here; LateUpdate spawns them with the rise
				// animation instead.
				if (map[i,j] != null && map[i,j].IsOilDerrickType())
				{
					int tileIndex = model.GetIndexForTile(map[i,j].tileModel);
					if (!respawnedTiles.Contains(tileIndex))
					{
						map[i, j].InstantiateOilDerrick();
					}
				}
				else if (map[i, j] == null)
				{
					MapTile mapTile = model.GetMapTile(i, j);
					mapTile.SetTileTypeChangeHandler(HandleChange);
				}
			}
		}
		// The railroad is drawn after all tile views exist, and events are subscribed last so
		// handlers never see a partly built map.
		DrawRailroad();
		model.Changed += HandleMapChange;
		GameManager.instance.playerModel.Changed += HandlePlayerChange;
	}
	
	/// <summary>
    /// Unsubscribe from model events and destroy the tile views.
    /// </summary>
	public void OnDestroy()
	{
		if(model != null)
		{
			model.Changed -= HandleMapChange;
		}
		if( (GameManager.instance != null) && (GameManager.instance.playerModel!= null) )
		{
			GameManager.instance.playerModel.Changed -= HandlePlayerChange;
		}
		// The pending reward collections are cleared whenever the map view is destroyed.
		GameManager.instance.PendingCoins.Clear();
		GameManager.instance.PendingGoods.Clear();
		GameManager.instance.PendingSteel.Clear();
		GameManager.instance.PendingDiamonds.Clear();
		GameManager.instance.PendingRecruitTime.Clear();
		GameManager.instance.PendingStars.Clear();
		GameManager.instance.PendingCows.Clear();
		GameManager.instance.PendingHorses.Clear();
		
		if(model != null)
		{
			for (int i = 0; i < model.SizeX; ++i)
			{
				for (int j = 0; j < model.SizeY; ++j)
				{
					if(map[i,j] != null)
					{
						Destroy(map[i,j].gameObject);
					}
					else
					{
						// Tiles without a view had a change handler registered in InitMap; it is
						// removed so the model no longer calls back into this view.
						MapTile mapTile = model.GetTile(i, j);
						if(mapTile != null)
						{
							mapTile.SetTileTypeChangeHandler(null);
						}
					}
					// Clearing the entry keeps later loops from touching a destroyed view.
					map[i,j] = null;
				}
			}
		}
	}
	
	/// <summary>
    /// Remove a map highlight group.
    /// </summary>
	public void RemHighlight()
	{
		shadowHighlight.UpdateVisuals(-1);
	}
	
	/// <summary>
    /// Add a map highlight group.
    /// </summary>
	public void SetHighlight(int revealGroupId)
	{
		shadowHighlight.UpdateVisuals(revealGroupId);
	}
	
	/// <summary>
    /// Query whether there are opponents on the map.
    /// </summary>
    /// <returns>
    /// True if there are opponents on the map.
    /// </returns>
	public bool HasOpponentOnMap()
	{
		for (int i = 0; i < model.SizeX; ++i)
		{
			for (int j = 0; j < model.SizeY; ++j)
			{
				if (map[i, j] != null && map[i, j].tileModel != null && 
					map[i, j].tileModel.PlayerOpponent != null &&
					map[i, j].tileModel.TileType == MapTileType.PlayerOpponent)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Toggles the map tile's menu.
	/// </summary>
	/// <param name="enabled">Enabled.</param>
	public void ToggleMapTileMenu(bool enabled)
	{
		for (int i = 0; i < model.SizeX; ++i)
		{
			for (int j = 0; j < model.SizeY; ++j)
			{
				if (map[i, j] != null)
				{
					map[i, j].ToggleMapTileMenu(enabled);
				}
			}
		}
		
		revealedTiles.Clear();
	}
	
	/// <summary>
	/// Send a pony to a map tile.
	/// </summary>
	/// <returns>
	/// The pony.
	/// </returns>
	/// <param name='mapTile'>
	/// Map tile.
	/// </param>
	/// <param name='revealedTiles'>
	/// Revealed tiles.
	/// </param>
	public IEnumerator SendPony(MapTileView mapTile, List<MapTile> revealedTiles)
	{
		GameObject ponyO = Helpers.InstantiateToParent(PonyPrefab, gameObject);
		PonyView pony = ponyO.GetComponent<PonyView>();
		pony.SetTarget(Vector3.zero, mapTile.transform.localPosition, mapTile.transform.position);
		pony.Go();
		
		// Play explore sound
		AudioManager.PlayEffect(AudioManager.instance.MapExplore, false, false);
		
		while (!pony.HasArrived())
		{
			yield return null;
		}
		
		// Assumes every revealed tile has a view; a null entry in the map would throw.
		for (int i = 0, maxTiles = revealedTiles.Count; i < maxTiles; ++i)
		{
			int x = revealedTiles[i].GetX();
			int y = revealedTiles[i].GetY();
			map[x, y].RevealTile();
		}
		
		RefreshTiles(revealedTiles);
		
		// Drops these tiles from the pending list by coordinates, so RemoveCurrentPonies does not
		// reveal them again.
		this.revealedTiles.RemoveAll(item => revealedTiles.Exists(a => a.GetX() == item.GetX() && a.GetY() == item.GetY()));

		// The pony is removed only after its return trip, while the reveal happens on arrival.
		while (!pony.IsDone())
		{
			yield return null;
		}
	
		Destroy(ponyO);
		DecrementPonyCount();
	}
	
	/// <summary>
    /// Refresh the tiles on the map.
    /// </summary>
	public void RefreshTiles() 
	{
		for (int i = 0, maxTiles = model.MapTiles.Count; i < maxTiles; i++)
		{
			if (model.MapTiles[i].TileType == MapTileType.Unrevealed)
			{
				// Setting the same Unrevealed type again makes the tile re-raise its change,
				// refreshing its view.
				model.MapTiles[i].SetTileType(MapTileType.Unrevealed);
			}
		}
		
		DrawRailroad();
	}
	
	/// <summary>
    /// Refresh tiles on the map based off of a server update.
    /// </summary>
    ///	<param name="revealedTiles">
	/// Tiles revealed by this update.
	/// </param>
	public void RefreshTiles(List<MapTile> revealedTiles) 
	{
		RefreshTiles();
		shadowGrid.UpdateVisuals(revealedTiles);
	}
	
	/// <summary>
    /// Determine if there are any active pop ups on the map.
    /// </summary>
    /// <returns>
    /// True if there are active pop ups on the map.
    /// </returns>
	public bool HasOpenPopups()
	{
		return mapScoutMenu != null || friendlyProductionPopup != null;	
	}
	
	/// <summary>
    /// Close any outstanding popups on the map.
    /// </summary>
	public void ClosePopups()
	{
		SetScoutMenu(null);
		SetFriendlyProductionPopup(null);
	}
	
	/// <summary>
    /// Create tile view from the model tile at the given coords.
    /// </summary>
	public MapTileView CreateTile(int x, int y)
	{
		if (model == null || 
			GameManager.instance == null || 
			GameManager.instance.playerModel == null)
		{
			return null;
		}
		
		MapTile tileModel = model.GetTile(x, y);
		
		// check for tutorial mode
		if (GameManager.instance.playerModel.GetTutorialStep() >= 0)
		{
			// in tutorial mode show only the tiles that are necessary initially
            if (x == (model.CenterX - 2) && y == model.CenterY)
			{
				// this is the green buy pony tile
			}
			else if (x == model.CenterX && y == model.CenterY)
			{
				// this is the blue town tile
			}
			else
			{
				return null;
			}
		}
		
		// A tile with no type or Empty still gets a view when a railroad passes through it, so the
		// track can be drawn.
		if (tileModel.TileType == MapTileType.Empty || tileModel.TileType == 0) // Dont render if it's a blank tile
		{
			if (tileModel.RailroadType == MapRailroadType.None)
			{
				return null;
			}
		}
		
		GameObject obj = Helpers.InstantiateToParent(mapTilePrefab, gameObject);
		obj.name = x + "," + y + ":" + tileModel.LocX + "," + tileModel.LocY
			+ " g:" + tileModel.RevealGroupId + " p:" + tileModel.PonyExpressLevel;
		
		MapTileView tileView = obj.GetComponent<MapTileView>();
		tileView.SetModel(tileModel, this);
		
		return tileView;
	}
	
	/// <summary>
    /// Handle a map tile change.
    /// </summary>
    /// <param name="type">
    /// What the tile type should be.
    /// </param>
    /// <param name="oldType">
    /// What the tile type was.
    /// </param>
    /// <param name="x">
    /// The x coordinate of the tile that changed.
    /// </param>
    /// <param name="y">
    /// The y coordinate of the tile that changed.
    /// </param>
	private void HandleChange(MapTileType type, MapTileType oldType, int x, int y)
	{ 
        // (-1, -1) marks a change with no tile position; empty-to-empty changes need no view.
        if ((x == -1 && y == -1) || (type == MapTileType.Empty && oldType == MapTileType.Empty))
		{
			return;
		}
		
		// Views are only created lazily here; existing views handle type changes themselves.
		if (map[x, y] == null)
		{
			map[x, y] = CreateTile(x, y);
		}
	}
	
	/// <summary>
    /// Find the map tile view for a given map tile.
    /// </summary>
	protected MapTileView FindMapTileView(MapTile tile)
	{
		for (int i = 0; i < model.SizeX; ++i)
		{
			for (int j = 0; j < model.SizeY; ++j)
			{
				if (map[i, j] != null && map[i, j].tileModel == tile)
				{
					return map[i, j];
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
    /// Get the map tile view for a given x and y.
    /// </summary>
	public MapTileView GetMapTileView(int x, int y)
	{
		if (map[x, y] == null)
		{
			map[x, y] = CreateTile(x, y);
		}

		return map[x, y];
	}
	
	/// <summary>
    /// Pan to the given tile.
    /// </summary>
	public void PanToTile(MapTile tile)
	{
		MapTileView view = FindMapTileView(tile);
		float minDistance = MapManager.instance.cameraController.minDistance;
		MapManager.instance.cameraController.StartPan(view.transform.position, minDistance, 1);
	}
	
	/// <summary>
    /// Spawn an oil derrick at a given index in the map's list of tiles.
    /// </summary>
	protected void SpawnOilDerrick(int tileIndex)
	{
		MapTile tile = model.GetTileForIndex(tileIndex);
		MapTileView view = FindMapTileView(tile);
		
		if (view != null)
		{
			if (view.IsOilDerrickType() && view.oilDerrick == null)
			{
				float minDistance = MapManager.instance.cameraController.minDistance;
				MapManager.instance.cameraController.StartPan(view.transform.position, minDistance, 1);
				
				GameObject newDerrick = Helpers.InstantiateToParent(oilDerrickPrefab, view.gameObject);
				// Only the first InstantiateOnEnable child, inactive ones included, is switched
				// on.
				newDerrick.transform.localPosition = oilDerrickLocalPosition;
				view.oilDerrick = newDerrick;
				
				Component[] c = newDerrick.GetComponentsInChildren(typeof(InstantiateOnEnable), true);
		
				if (c != null && c.Length > 0)
				{
					c[0].gameObject.SetActive(true);
				}
				
				StartCoroutine(PlayDerrickRiseAnimation(newDerrick));
			}
		}
		else
		{
			Debug.LogError("No MapTileView found for MapTile");
		}
	}
	
	/// <summary>
    /// Play the animation associated with an oil derrick rising from the ground.
    /// </summary>
	protected IEnumerator PlayDerrickRiseAnimation(GameObject derrick)
	{
		tk2dSpriteAnimator animator = derrick.GetComponentInChildren<tk2dSpriteAnimator>();
		animator.Play();
		
		// Particle emission stops four seconds after the rise animation starts.
		yield return new WaitForSeconds(4);
		
		ParticleSystem[] particleSystems = derrick.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particleSystems.Length; ++i)
		{
			particleSystems[i].enableEmission = false;
		}
	}
	
	/// <summary>
    /// Get the hourly return of a given currency.
    /// </summary>
	public int GetRewardPerHour(CurrencyType cType)
	{	
		int rewardReturn = 0;
		
		for (int i = 0; i < model.RewardModels.Count; i++)
		{
			if (model.RewardModels[i].Currency == cType)
			{
				rewardReturn += model.RewardModels[i].RewardAmount;
			}
		}
		
		return rewardReturn;
	}
	
	/// <summary>
    /// Update opponent information if the local cache is out of date.
    /// </summary>
	public void RefreshPlayerOppopnentLevels()
	{
		List<MapTile> mapTiles = model.MapTiles;
		List<string> idsToRefresh = new List<string>();
		
		for (int i = 0; i < (mapTiles == null ? 0 : mapTiles.Count); ++i) 
		{
			PlayerInfo opponent = mapTiles[i].PlayerOpponent;
			
			if (opponent != null && !string.IsNullOrEmpty(opponent.HashedId) && mapTiles[i].TileType == MapTileType.PlayerOpponent)
			{
				// LifeTime minus the tile's stamp is treated as milliseconds; with the default 48
				// hours, opponents are refreshed after more than 172,800,000 ms.
				long lifeTimeDelta = GameManager.instance.playerModel.LifeTime - mapTiles[i].RefreshTimeStamp;
				TimeSpan span = TimeSpan.FromMilliseconds(lifeTimeDelta);
				
				// Each hashed id is requested once even if several tiles show the same opponent.
				if (span.TotalHours > PlayerInfoRefreshInHours && !idsToRefresh.Contains(opponent.HashedId))
				{
					idsToRefresh.Add(opponent.HashedId);
				}
			}
		}
		
		if (idsToRefresh.Count > 0)
		{
			// Offline, each stale opponent is refreshed from the level of the first matching tile
			// instead of asking the server.
			if (GameManager.instance.ForceOffline)
			{
				List<OpponentInfo> infosToRefresh = new List<OpponentInfo>();
				
				for (int i = 0, maxIds = idsToRefresh.Count; i < maxIds; ++i)
				{
					for (int j = 0; j < mapTiles.Count; ++j)
					{
						if (mapTiles[j].TileType == MapTileType.PlayerOpponent &&
							mapTiles[j].PlayerOpponent != null && 
							mapTiles[j].PlayerOpponent.HashedId == idsToRefresh[i])
						{
							infosToRefresh.Add(new OpponentInfo { HashedId = idsToRefresh[i], Level = mapTiles[j].Level.ToString() });
							break;
						}
					}
				}
								
				model.Manager.UpdateOpponentInfo(new List<OpponentInfo>(infosToRefresh));
			}
			else
			{
				// Online, the model is ticked before the request is sent.
				TickModelCommand cmd = new TickModelCommand(false, false);
				model.Manager.ExecuteCommand(cmd);
				UpdateOpponentInfo(idsToRefresh, OnReturnRefreshPlayerOpponentLevels);
			}
		}
	}
	
	/// <summary>
    /// Show or hide the menus of the unrevealed tiles.
    /// </summary>
	public void SetUnrevealedTilesVisible(bool visible)
	{
		List<MapTile> mapTiles = model.MapTiles;
		
		for (int i = 0; i < (mapTiles == null ? 0 : mapTiles.Count);++i)
		{
			if(mapTiles[i].TileType == MapTileType.Unrevealed)
			{
				MapTileView view = FindMapTileView(mapTiles[i]);
				
				if (view != null)
				{
					view.ToggleMapTileMenu(visible);
				}
			}
		}
	}
	
	/// <summary>
    /// Add tiles waiting to be revealed.
    /// </summary>
	public void AddRevealedTiles(List<MapTile> revealedTiles)
	{
		this.revealedTiles.AddRange(revealedTiles);
	}
	
	/// <summary>
	/// Remove the ponies on the map and reveal the tiles they were heading for.
	/// </summary>
	public void RemoveCurrentPonies()
	{
		// Find any current ponies and remove them
		PonyView[] currentPonies = GetComponentsInChildren<PonyView>();
		// Each cancelled pony is counted down, so the last one triggers a tile refresh.
		for (int i = 0; i < (currentPonies == null ? 0 : currentPonies.Length);i++)
		{
			currentPonies[i].Cancel();
			Destroy(currentPonies[i].gameObject);
			DecrementPonyCount();
		}
		
		// Reveals every tile the cancelled ponies were heading for, then empties the pending list.
		for (int i = 0; i < (revealedTiles == null ? 0 : revealedTiles.Count); ++i)
		{
			int x = revealedTiles[i].GetX();
			int y = revealedTiles[i].GetY();
			map[x, y].RevealTile();
		}

		RefreshTiles(revealedTiles);
		revealedTiles.Clear();
	}
	
	/// <summary>
	/// Create a comma delimited string for all the opponents that we need to get info on
	/// </summary>
	private string CreateOpponentsToRefresh(List<string> hashedIds)
	{
		return string.Join(",", hashedIds.ToArray());
	}
	
	/// <summary>
    /// Refresh opponent levels with data returned from the server.
    /// </summary>
	private void OnReturnRefreshPlayerOpponentLevels(string result)
	{
		// On a server error or empty reply the error is cleared and the cached opponent data stays
		// as is.
		if (SignalRClient.instance.lastError != null || string.IsNullOrEmpty(result))
		{
			SignalRClient.instance.ClearError();
			return;
		}
		
		// Parse and update
		List<PlayerInfo> infos = GameManager.MessageSerializer.DeserializeObject<List<PlayerInfo>>(result);
		if (infos != null)
			model.Manager.UpdatePlayerInfo(infos, "PlayerOpponents");
	}
	
	/// <summary>
    /// Handle player changed event.
    /// </summary>
	private void HandlePlayerChange(ModelObject playerModel, string changed, object args)
	{
		for (int a = 0; a < model.SizeX; ++a)
		{
			for (int b = 0; b < model.SizeY; ++b)
			{
				if (map[a, b] != null)
				{
					map[a, b].HandlePlayerChange(playerModel, changed, args);
				}
			}
		}
	}
	
	/// <summary>
    /// Handle map changed event.
    /// </summary>
	private void HandleMapChange(ModelObject mapModel, string changed, object args)
	{
		for (int a = 0; a < model.SizeX; ++a)
		{
			for (int b = 0; b < model.SizeY; ++b)
			{
				if (map[a, b] != null)
				{
					map[a, b].HandleMapChange(mapModel, changed, args);
				}
			}
		}
		
		// This can be very expensive. 
		// We'll need to review the performance,
		// and improve it if it is not playable.
		if (changed == "railroad")
		{
			DrawRailroad();
		}
	}
	
	public IEnumerator DrawConnection(MapTile tileModel)
	{
		RailroadTreeNode node = model.Railroad.FindByCoordinates(tileModel.GetX(), tileModel.GetY());
		
		// Assumes the node was found and has a parent; the root or an unknown tile would throw
		// here.
		MapTileView parentTile = GetMapTileView((int)node.Parent.Value.X, (int)node.Parent.Value.Y);
		MapTileView targetTile = GetMapTileView(tileModel.GetX(), tileModel.GetY());
		
		DrawConnectionBetweenTiles(parentTile, targetTile, node.Value.Id, RailroadConnectionType.Connected);
		DrawRailroadNode(node);
		
		yield return null;
	}
	
	public void HighlightConnection(MapTile tileModel, bool highlight)
	{
		RailroadTreeNode node = model.Railroad.FindByCoordinates(tileModel.GetX(), tileModel.GetY());
		MapTileView parentTile = GetMapTileView((int)node.Parent.Value.X, (int)node.Parent.Value.Y);
		MapTileView targetTile = GetMapTileView(tileModel.GetX(), tileModel.GetY());
        
		if(highlight)
		{
			HighlightedTile = tileModel;
		}
		
		// When un-highlighting, restores Connected only if both ends are opened, otherwise
		// Unrevealed; CanConnect is not restored here.
		DrawConnectionBetweenTiles(parentTile, targetTile, node.Value.Id, 
           	highlight ? RailroadConnectionType.Highlighted : 
			(node.Value.Opened && node.Parent.Value.Opened ? RailroadConnectionType.Connected : RailroadConnectionType.Unrevealed));
   	}

	public void ResetHighlight()
	{
		if(HighlightedTile != null)
		{
			MapTileView targetTile = GetMapTileView(HighlightedTile.GetX(), HighlightedTile.GetY());
			targetTile.ResetHighlight();
			HighlightConnection(HighlightedTile, false);
		}
		HighlightedTile = null;
	}

	private void DrawConnectionBetweenTiles(MapTileView parentTile, MapTileView targetTile, int childId, RailroadConnectionType type)
	{
		float distance = Vector3.Distance(parentTile.transform.localPosition, targetTile.transform.localPosition);
		
		tk2dTiledSprite sprite = null;
		GameObject go = null;
		// Reuses an existing sprite named "railroad_" plus the child id under the parent tile, so
		// redrawing a link updates it instead of stacking duplicates.
		GetRailroadSprite(parentTile, childId, ref sprite, ref go);
		
		if (sprite == null)
		{
			go = Helpers.InstantiateToParent(RailroadPrefab, parentTile.gameObject);
			go.name = RailroadNodeName + childId;
			sprite = go.GetComponent<tk2dTiledSprite>();
		}
			
		SetRailroadSpriteByType(sprite, type, distance);
			
		if (type == RailroadConnectionType.Highlighted)
		{
			// Scale up ground if we're highlighting the connection
			TweenScale tweener = TweenScale.Begin(targetTile.ground, 0.1f, new Vector3(1.05f, 1.05f, 1.05f));
			// The ground is scaled to 1.05 and ScaleGroundFinished tweens it back to 1, giving a
			// short pulse.
			EventDelegate.Add(tweener.onFinished, ScaleGroundFinished);
		}
			
		// Places the track at the midpoint of the two tiles, faces it at the target, lifts it one
		// unit and tips it flat onto the map.
		go.transform.position = Vector3.Lerp(parentTile.transform.position, targetTile.transform.position, .5f);
		go.transform.LookAt(targetTile.transform.position);
		go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y + 1f, go.transform.localPosition.z);
		go.transform.Rotate(90f, 0f, 0f);
	}
	
	private void GetRailroadSprite(MapTileView tile, int childId, ref tk2dTiledSprite sp, ref GameObject go)
	{			
		if (tile != null && tile.gameObject != null)
		{
			tk2dTiledSprite[] allSprites = tile.gameObject.GetComponentsInChildren<tk2dTiledSprite>();
			
			for (int i = 0; i < (allSprites == null ? 0 : allSprites.Length); ++i)
			{
				if (allSprites[i].gameObject.name == (RailroadNodeName + childId))
				{
					sp = allSprites[i];
					go = sp.gameObject;
				}
			}
		}
	}
	
	private void SetRailroadSpriteByType(tk2dTiledSprite sprite, RailroadConnectionType type, float distance)
	{
		if (sprite != null)
		{
			if (type == RailroadConnectionType.CanConnect)
			{
				sprite.SetSprite("map_traintrack_available");
				// Track length is 49 sprite units per world unit of tile distance, for example a
				// distance of 2 gives a length of 98; only the width differs by state.
				sprite.dimensions = new Vector2(128f, distance * 49f);	
			}
			else if (type == RailroadConnectionType.Connected)
			{
				sprite.SetSprite("map_traintrack_opened");
				sprite.dimensions = new Vector2(256f, distance * 49f);
			}
			else if (type == RailroadConnectionType.Unrevealed)
			{
				sprite.SetSprite("map_traintrack_unavailable");
				sprite.dimensions = new Vector2(64f, distance * 49f);
			}
			else if (type == RailroadConnectionType.Highlighted)
			{
				sprite.SetSprite("map_traintrack_selected");
				sprite.dimensions = new Vector2(128f, distance * 49f);
			}
		}
	}
	
	private void ScaleGroundFinished()
	{
		// Scale ground back to default
		TweenScale.Begin(UITweener.current.gameObject, 0.1f, Vector3.one);
	}
	
	/// <summary>
    /// Draw the whole railroad, starting at its root.
    /// </summary>
	public void DrawRailroad()
	{
		Railroad roadTree = model.Railroad;

		if (roadTree == null)
		{
			return;
		}
		
		RailroadTreeNode root = roadTree.Root;
		DrawRailroadNode(root);
	}
	
	/// <summary>
    /// Draw a railroad node and its connection to its parent, then its children.
    /// </summary>
	private void DrawRailroadNode(RailroadTreeNode node)
	{
		// Returning here also skips all children, so a hidden node hides everything below it.
		if (!ShouldTeaseRailroadNode(node))
		{
			return;
		}
		
		// Parent opened: the link is Connected when this node is opened too, CanConnect when the
		// target tile is revealed and non-empty, otherwise Unrevealed.
		if (node.Parent != null && node.Parent.Value.Opened)
		{
			MapTileView parentTile = GetMapTileView((int)Math.Floor(node.Parent.Value.X), (int)Math.Floor(node.Parent.Value.Y));
			MapTileView targetTile = GetMapTileView((int)Math.Floor(node.Value.X), (int)Math.Floor(node.Value.Y));
			
			targetTile.DrawRailroadNode();
			
			if (node.Value.Opened)
			{
				DrawConnectionBetweenTiles(parentTile, targetTile, node.Value.Id, RailroadConnectionType.Connected);
			}
			else if (!node.Value.Opened && targetTile.tileModel.TileType != 0 && targetTile.tileModel.TileType != MapTileType.Unrevealed)
			{
				DrawConnectionBetweenTiles(parentTile, targetTile, node.Value.Id, RailroadConnectionType.CanConnect);
			}
			else
			{
				DrawConnectionBetweenTiles(parentTile, targetTile, node.Value.Id, RailroadConnectionType.Unrevealed);
			}
		}
		else if (node.Parent != null && !node.Parent.Value.Opened)
		{
			// Draw unrevealed path from locked node to another locked node
			MapTileView parentTile = GetMapTileView((int)Math.Floor(node.Parent.Value.X), (int)Math.Floor(node.Parent.Value.Y));
			MapTileView targetTile = GetMapTileView((int)Math.Floor(node.Value.X), (int)Math.Floor(node.Value.Y));
			
			targetTile.DrawRailroadNode();
			DrawConnectionBetweenTiles(parentTile, targetTile, node.Value.Id, RailroadConnectionType.Unrevealed);
		}
		
		// Recursion depth follows the railroad tree depth; children are drawn after their own
		// connection so parent tile views already exist.
		for (int i = 0; i < node.Children.Count; i++)
		{
			DrawRailroadNode(node.Children[i]);
		}
	}
	
	/// <summary>
    /// Refresh tiles on the map based off of server updates.
    /// </summary>
	public void RefreshRailroadTiles(MapTile tileModel)
	{
		RailroadTreeNode currentNode = model.Railroad.FindByCoordinates(tileModel.GetX(), tileModel.GetY());
		
		if (currentNode != null && currentNode.Children.Count > 0)
		{
			for (int i = 0; i < currentNode.Children.Count; i++)
			{
				RailroadTreeNode childNode = currentNode.Children[i];
				MapTile mapTile = model.GetTile((int)Math.Floor(childNode.Value.X), (int)Math.Floor(childNode.Value.Y));
				// Setting the same type again re-raises the change so child tiles refresh their
				// views.
				mapTile.SetTileType(mapTile.TileType);
			}
		}
	}
	
	/// <summary>
    /// Test to see if further removed from the railroad than we wish to tease it.
    /// </summary>
    /// <param name="node">
    /// The node we're checking for.
    /// </param>
	public bool ShouldTeaseRailroadNode(RailroadTreeNode node)
	{
		// With the default RailroadNodesTeasedDistance of 3, nodes with up to two locked ancestors
		// in a row are drawn; deeper ones, and their whole subtree, are skipped because
		// DrawRailroadNode returns before recursing.
		return DistanceFromOpenedTile(node) < RailroadNodesTeasedDistance;
	}
	
	/// <summary>
    /// Calculate how many nodes deep away from open tiles a node is.
    /// </summary>
    /// <param name="node">
    /// The node we're checking for.
    /// </param>
	private int DistanceFromOpenedTile(RailroadTreeNode node)
	{
		int distance = 0;
		// Counts consecutive locked ancestors walking up from the node; stops at the first opened
		// parent or at the root. A node whose parent is opened has distance 0; a node two locked
		// ancestors deep below an opened one has distance 2.
		for (; node != null; node = node.Parent)
		{
			if (node.Parent != null)
			{
				if (node.Parent.Value != null && !node.Parent.Value.Opened)
				{
					distance++;
				}
				else
				{
					break;
				}
			}
		}
		return distance;
	}
	
	/// <summary>
	/// UpdateOpponentInfo
	/// </summary>
	public void UpdateOpponentInfo(List<string> hashedIds, SignalREventHandler handler)
	{
		List<PlayerInfoId> idList = new List<PlayerInfoId>();
		for (int idIndex = 0; idIndex < hashedIds.Count; idIndex++)
		{
			PlayerInfoId infoId = new PlayerInfoId();
			infoId.Type = PlayerInfoIdType.HashedId;
			infoId.Id = hashedIds[idIndex];
			idList.Add(infoId);
		}
		string ids = GameManager.MessageSerializer.SerializeObject(idList);
		
		// Errors are cleared here before the handler runs, so the handler only sees a non-empty
		// result.
		SignalRClient.instance.RequestCommand("GetPlayerInfo", ids, "PlayerOpponents", delegate(string result) 
		{
			if (SignalRClient.instance.lastError != null || string.IsNullOrEmpty(result))
			{
				SignalRClient.instance.ClearError();
				return;
			}

			if (handler != null)
			{
				handler.Invoke(result);
			}
		});
	}
}
