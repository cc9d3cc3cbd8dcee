using System;
using System.Collections.Generic;
using UnityEngine;
using WestModel;
using Xunit;
using static Scene;

/// <summary>
/// Map, raid and battle jobs from the game's start: exploring, loot, scouting, attacking,
/// fighting, the raid result, the battle log and visits.
/// </summary>
public class MapRaidJobsTests : GameTest
{
	/// <summary>
	/// Every HUD part the map toggle and the raid screens reach, with the battle log's day bar.
	/// </summary>
	private static void FillHUD(TownHUD hud)
	{
		Fill(hud);
		BattleLogSliderBar bar = Fill(hud.battleLogSlider.sliderBarPrefab.AddComponent<BattleLogSliderBar>());
		Fill(bar.SliderItemPrefab.AddComponent<BattleLogItem>()).enabled = false;
		hud.battleLogSlider.scrollView.gameObject.AddComponent<UIPanel>();
	}

	/// <summary>
	/// The town scene with the map scene's MapManager and its MapView built from the player's map
	/// the way MapManager.CreateMap does (Init), each tile view from a plain tile prefab.
	/// </summary>
	private MapView CreateMap(out TownHUD hud)
	{
		TownView townView;
		hud = CreateTown(out townView);
		SetProperty(null, typeof(TutorialLogic), "instance", AddDisabled<TutorialLogic>("TutorialLogic"));
		TownManager.instance.cameraController = Fill(AddDisabled<CameraController>("cameraController"), depth: 1);
		TownManager.instance.cameraController.gameObject.AddComponent<Camera>();
		// What TownHUD.Start keeps.
		SetField(hud, "playerModel", gm.playerModel);
		SetField(hud, "townModel", gm.townModel);
		MapManager mapManager = AddDisabled<MapManager>("MapManager");
		mapManager.hud = hud;
		mapManager.cameraController = AddDisabled<CameraController>("MapCamera");
		mapManager.cameraController.gameObject.AddComponent<Camera>();
		mapManager.mapBase = new GameObject("MapBase");
		mapManager.vignetting = AddDisabled<Vignetting>("Vignetting");
		SetProperty(null, typeof(MapManager), "instance", mapManager);
		MapView mapView = Fill(AddDisabled<MapView>("MapView"));
		MapTileView tilePrefab = Fill(mapView.mapTilePrefab.AddComponent<MapTileView>());
		tilePrefab.groundPrefab.AddComponent<tk2dSprite>();
		Fill(tilePrefab.diamondBagPrefab.AddComponent<MapBag>()).gameObject.AddComponent<Animation>();
		mapView.mapTilePrefab.GetComponent<MapTileView>().enabled = false;
		mapView.PonyPrefab.AddComponent<PonyView>();
		mapManager.mapView = mapView;
		mapView.SetModel(gm.playerModel.Map);
		mapView.Init();
		return mapView;
	}

	/// <summary>
	/// The town scene with the map scene's MapManager and a view of one map tile.
	/// </summary>
	private MapTileView CreateMapTile(int x, int y, out TownHUD hud)
	{
		MapView mapView = CreateMap(out hud);
		MapTileView tile = mapView.GetMapTileView(x, y);
		if (tile == null)
		{
			tile = AddDisabled<MapTileView>("MapTile");
			tile.SetModel(gm.playerModel.Map.GetTile(x, y), mapView);
		}
		return tile;
	}

	/// <summary>
	/// A player past the main tutorial and its first PVE win, as the map's jobs expect.
	/// </summary>
	private void FinishTutorial()
	{
		TutorialModel tutorial = gm.playerModel.Tutorial;
		tutorial.Step = -1;
		tutorial.PVECompleted = true;
		tutorial.PonyExpressCompleted = true;
		tutorial.PVPIntroduced = true;
	}

	[Fact]
	public void ExploreRevealsTilesWithPonyAndConnectsRailroad()
	{
		FinishTutorial();
		TownHUD hud;
		MapView mapView = CreateMap(out hud);
		FillHUD(hud);
		MapScoutMenu scoutMenu = Fill(hud.mapScoutMenu.AddComponent<MapScoutMenu>(), partsShared: true);
		hud.MapTileMenuRailroad.AddComponent<Clickable>();
		hud.MapTileMenuRailroad.AddComponent<MapTileMenuRailroad>();
		gm.ToggleMap();
		Assert.True(MapManager.instance.mapActive);
		Assert.True(mapView.gameObject.activeSelf);
		MapModel map = gm.playerModel.Map;
		PlayerModel player = gm.playerModel;
		int coins = player.Coins.Value;
		MapTile far = map.MapTiles.Find(t => t.TileType == MapTileType.Unrevealed && t.PonyExpressLevel > map.GetPonyExpressLevel());
		MapTile near = map.MapTiles.Find(t => t.TileType == MapTileType.Unrevealed && t.PonyExpressLevel <= map.GetPonyExpressLevel());

		mapView.GetMapTileView(far.GetX(), far.GetY()).ClickMenuHandler(null, "click");
		Assert.Equal(coins, player.Coins.Value);
		Assert.Equal(MapTileType.Unrevealed, far.TileType);

		int cost = gm.gameEconomyData.MapData.GetMapLevelData(near.PonyExpressLevel).RevealCostGold;
		mapView.GetMapTileView(near.GetX(), near.GetY()).ClickMenuHandler(null, "click");
		Assert.Equal(coins - cost, player.Coins.Value);
		Assert.NotEqual(MapTileType.Unrevealed, near.TileType);
		FrameLoop.Run(60);
		Assert.Null(GameObject.Find("PonyPrefab(Clone)"));

		// The rail station reaches level 2 with the map open and the map lays the railroad, as on
		// the town's change. The marker over its first node opens the connect menu (whose parts
		// lie outside the prefab here, so every menu shares them); its button pays the steel.
		gm.playerModel.Town.GetBuilding(BuildingType.RailStation).Level = 2;
		map.CreateRailroad();
		MapTile node = map.MapTiles.Find(t => t.RailroadType == MapRailroadType.Railroad && !t.Opened && map.Railroad.CanConnectRailroad(t.GetX(), t.GetY()));
		MapTileView nodeView = mapView.GetMapTileView(node.GetX(), node.GetY());
		Clickable marker = (GetField<MapTileMenuRailroad>(nodeView, "mapTileMenuRailroad")).GetComponent<Clickable>();
		int steel = gm.gameEconomyData.RailroadCostData.GetCostData(map.Railroad.GetDistanceFromRoot(node.GetX(), node.GetY())).CostSteel;
		Click(marker);
		Assert.Equal(LocalizationManager.GetText("LOC_MAP_RAILROAD_CONNECT"), scoutMenu.title.text);
		Click(scoutMenu.ClickMenu);
		Assert.False(node.Opened);
		Assert.Equal(0, player.Steel.Value);

		player.Steel.Value = steel;
		Click(marker);
		Click(scoutMenu.ClickMenu);
		FrameLoop.Run(5);
		Assert.True(node.Opened);
		Assert.Equal(0, player.Steel.Value);
	}

	internal static void AddTroops(GameManager gm, CardName name, int count)
	{
		for (int i = 0; i < count; i++)
			Assert.Equal(DrillModelResult.OK, gm.playerModel.Troops.AddCard(CardData.GetId(name, CardRank.Rank1), CardSource.Start));
	}

	/// <summary>
	/// What MapTileView.StartAttack does once the attack is confirmed: pay, then load the target
	/// in the given mode.
	/// </summary>
	internal static void Attack(GameManager gm, int x, int y, BaseModel.VisitMode mode)
	{
		MapTile tile = gm.playerModel.Map.GetTile(x, y);
		AttackCommand attack = new AttackCommand(gm.playerModel.Map);
		attack.X = x;
		attack.Y = y;
		attack.CostCoins = tile.GetAttackCost();
		DrillModelResult result = DrillModelResult.Cancelled;
		gm.ExecuteConsumeCurrencyCommand(attack, r => result = r);
		Assert.Equal(DrillModelResult.OK, result);
		gm.LoadVisitModel(mode, new GridPosition(x, y));
	}

	/// <summary>
	/// What TownView.OnDeployAnimComplete sends when a troop lands.
	/// </summary>
	internal static DrillModelResult Deploy(GameManager gm, CardName name, GridPosition position)
	{
		DeployTroopsCommand command = new DeployTroopsCommand(gm.townModel);
		command.CardId = CardData.GetId(name, CardRank.Rank1);
		command.GridPosition = position;
		command.Attacker = true;
		return Execute(gm.modelManager, command);
	}

	/// <summary>
	/// Runs frames while the condition holds (a battle or its replay), for as long as one may last.
	/// </summary>
	internal static void RunWhile(Func<bool> condition)
	{
		for (int frames = 0; condition() && frames < 30 * 300; frames++)
			FrameLoop.Step();
		Assert.False(condition());
	}

	/// <summary>
	/// The battle runs frame by frame until the town reports the raid complete.
	/// </summary>
	private void RunBattle()
	{
		TownModel town = gm.townModel;
		RunWhile(() => town.InRaid);
	}

	/// <summary>
	/// Six gunslingers take the level 1 farm next to home; the raid is ended as the HUD does.
	/// </summary>
	private RaidResultData WinFarm()
	{
		AddTroops(gm, CardName.Gunslinger, 6);
		Attack(gm, 16, 16, BaseModel.VisitMode.PVE);
		for (int i = 0; i < 6; i++)
			Assert.Equal(DrillModelResult.OK, Deploy(gm, CardName.Gunslinger, new GridPosition(1, 1 + i)));
		RunBattle();
		gm.ReturnFromVisit();
		return gm.playerModel.RaidResultData;
	}

	[Fact]
	public void AttackOnFarmLoadsMissionTownInAttackMode()
	{
		TownHUD hud;
		MapTileView farm = CreateMapTile(16, 16, out hud);
		int coins = gm.playerModel.Coins.Value;

		farm.ClickMenuHandler(null, "click");
		Assert.Equal(LocalizationManager.GetText("LOC_NO_TROOPS"), hud.labelNotification.text);
		Assert.Equal(coins, gm.playerModel.Coins.Value);
		Assert.Equal(BaseModel.VisitMode.None, gm.modelManager.VisitMode);

		AddTroops(gm, CardName.Gunslinger, 1);
		farm.ClickMenuHandler(null, "click");

		Assert.Equal(BaseModel.VisitMode.PVE, gm.modelManager.VisitMode);
		Assert.Equal(DrillModelManagerState.Attacking, gm.modelManager.State);
		Assert.Equal(coins - farm.tileModel.GetAttackCost(), gm.playerModel.Coins.Value);
		TownModel target = gm.townModel;
		Assert.NotSame(gm.playerModel.Town, target);
		Assert.True(target.InRaid);
		Assert.Equal(DrillModelManagerState.Defending, target.Manager.State);
		Assert.Contains(target.Buildings.Models, b => b.Type == BuildingType.Farm);
		Assert.NotEmpty(target.Characters.Models);
		Assert.Equal(MapTileType.Farm, gm.LastAttackTargetType);
		Assert.Same(farm.tileModel, gm.visitTile);
	}

	[Fact]
	public void AttackOnProspectorLoadsItsMissionTown()
	{
		MapModel map = gm.playerModel.Map;
		MapTile hidden = map.AvailableTiles.Find(t => t != null && t.TileType == MapTileType.Prospector);
		List<MapTile> revealed;
		Assert.Equal(DrillModelResult.OK, map.Reveal(hidden.GetX(), hidden.GetY(), out revealed));
		MapTile prospector = map.GetTile(hidden.GetX(), hidden.GetY());
		TownHUD hud;
		MapTileView view = CreateMapTile(prospector.GetX(), prospector.GetY(), out hud);
		AddTroops(gm, CardName.Gunslinger, 1);
		view.ClickMenuHandler(null, "click");

		Assert.Equal(BaseModel.VisitMode.PVE, gm.modelManager.VisitMode);
		Assert.Equal("1P_RT_Riverside", prospector.MissionId);
		Assert.Contains(gm.townModel.Buildings.Models, b => b.Type == BuildingType.ProspectorsCabin);
		Assert.True(gm.townModel.InRaid);
		Assert.Equal(MapTileType.Prospector, gm.LastAttackTargetType);
	}

	[Fact]
	public void FightDeploysRalliesAndEndsInVictory()
	{
		TownHUD hud;
		CreateMap(out hud);
		FillHUD(hud);
		RaidUnitButtons buttons = hud.raidUnitButtonsInstance;
		Fill(buttons.raidUnitButtonPrefab.AddComponent<RaidUnitButton>());
		buttons.raidUnitButtonPrefab.AddComponent<Clickable>();
		Fill(buttons.raidActionButtonPrefab.AddComponent<RaidActionButton>());
		buttons.raidActionButtonPrefab.AddComponent<Clickable>();
		buttons.ClickSafeZones = new List<UIWidget> { new GameObject("Row1").AddComponent<UIWidget>(), new GameObject("Row2").AddComponent<UIWidget>() };
		buttons.buttonSpacingV = 100;
		buttons.pointsCircle = new TutorialCircle[0];
		buttons.buttonAmountH = buttons.buttonAmountV = 4;
		// The troop row's Start makes its ability buttons.
		buttons.enabled = true;
		FrameLoop.Step();
		hud.deployTroopsAnim.AddComponent<DeployAnim>();
		hud.clickIndicator.AddComponent<ClickIndicator>().lifeTime = 1f;
		TownView townView = TownManager.instance.townView;
		townView.cameraController = Fill(AddDisabled<CameraController>("cameraController"), depth: 1);
		townView.cameraController.gameObject.AddComponent<Camera>();
		AddTroops(gm, CardName.Gunslinger, 6);
		Attack(gm, 16, 16, BaseModel.VisitMode.PVE);
		TownModel town = gm.townModel;
		TroopsModel troops = gm.playerModel.Troops;
		RaidLogic raid = gm.modelManager.RaidLogic;
		// What TownManager and TownHUD.Start do for the raid: the view shows the mission town,
		// and the troop row picks the gunslingers.
		townView.SetModel(town);
		SetProperty(hud, typeof(TownHUD), "attacking", true);
		buttons.SetActive(true);
		Assert.Equal(CharacterType.Gunslinger, buttons.GetSelected());

		// A tap outside the mission's deployment strip is refused.
		townView.PlayerBattleAction(new GridPosition(20, 20), Vector2.zero);
		Assert.Equal(LocalizationManager.GetText("LOC_NOT_ENOUGH_SPACE_TO_DEPLOY"), hud.labelNotification.text);
		Assert.Equal(6, troops.GetAvailableTroopAmount(CardData.GetId(CardName.Gunslinger, CardRank.Rank1)));
		Assert.Empty(town.Characters.Models.FindAll(c => c.Attacker));

		// Taps inside it send the cards flying, five a tap; the last card empties the row. Each
		// card lands as a troop. The HUD's deploy countdown runs, as in the scene.
		hud.deployCountdownTimer.enabled = true;
		townView.PlayerBattleAction(new GridPosition(2, 10), Vector2.zero);
		townView.PlayerBattleAction(new GridPosition(2, 14), Vector2.zero);
		Assert.Equal(CharacterType.None, buttons.GetSelected());
		// Laid out again as the row empties, the second row's tap guard stays on its row.
		Assert.Equal(100f, buttons.ClickSafeZones[1].transform.localPosition.y);
		FrameLoop.Run(60);
		// The first deploy started the countdown, whose seconds fade as they pass.
		Assert.Equal("2", hud.deployCountdownTimer.Seconds.text);
		Assert.InRange(hud.deployCountdownTimer.Seconds.alpha, 0f, 0.9f);
		Assert.Equal(6, town.Characters.Models.FindAll(c => c.Attacker).Count);
		Assert.Equal(0, troops.GetAvailableTroopAmount(CardData.GetId(CardName.Gunslinger, CardRank.Rank1)));

		UseBattleActionCommand rally = new UseBattleActionCommand();
		rally.GridPosition = new GridPosition(10, 10);
		rally.AbilityType = BattleAbilityType.Rally;
		rally.AbilityLevel = gm.playerModel.GetBattleAbility(BattleAbilityType.Rally).LevelData.Level;
		Assert.Equal(DrillModelResult.OK, Execute(gm.modelManager, rally));
		Assert.NotNull(town.GetActiveBattleAbility(BattleAbilityType.Rally));
		Assert.Equal(0, raid.GetBattleAbilityAmountLeft(BattleAbilityType.Rally));
		// No rally left: the second is refused (the HUD says LOC_NO_MOVE_COMMANDS).
		Assert.Equal(DrillModelResult.NotEnoughPoints, Execute(gm.modelManager, rally));

		FrameLoop.Run(30 * 5);
		VerifyRaidCommand verify = new VerifyRaidCommand(town);
		Assert.Equal(DrillModelResult.OK, Execute(gm.modelManager, verify));
		Assert.Equal(6, verify.NumAttackers);
		Assert.NotEqual(0, verify.HpSum);

		RunBattle();
		Assert.True(town.IsTargetDestroyed());
		// The fallen cow paddock became another deployment area.
		BuildingModel paddock = town.Buildings.Models.Find(b => b.Type == BuildingType.CowPaddock);
		Assert.Equal(0, paddock.HitPoints);
		Assert.Contains(town.DeploymentAreas, a => !a.FirstDeploymentArea && a.Position.x == paddock.GridPosition.x && a.Position.y == paddock.GridPosition.y);
		gm.ReturnFromVisit();

		RaidResultData result = gm.playerModel.RaidResultData;
		Assert.True(result.AttackerWon);
		Assert.Contains(BuildingType.Farm, result.DestroyedBuildings);
		Assert.Equal(BaseModel.VisitMode.None, gm.modelManager.VisitMode);
		Assert.Same(gm.playerModel.Town, gm.townModel);
		Assert.Equal(MapTileType.OwnFarm, gm.playerModel.Map.GetTile(16, 16).TileType);
	}

	[Fact]
	public void ABanditTakesTheBuildingHoldingItsCurrencyBeforeAnotherStorage()
	{
		TownModel town = gm.playerModel.Town;
		foreach (BuildingModel building in town.Buildings.Models)
			building.HitPoints = 0;
		// A bank for coins near the bandit, a farm of goods farther off.
		town.SpawnBuilding(BuildingType.Bank, 1, new GridPosition(6, 6));
		BuildingModel farm = town.SpawnBuilding(BuildingType.Farm, 1, new GridPosition(20, 20));
		CharacterModel bandit = town.SpawnCharacter(CharacterType.Bandit, 1, new GridPosition(2, 2), true);
		bandit.CharacterController.SetPreferredCurrency(CurrencyType.Goods);
		Assert.Same(farm, Call(bandit.CharacterController.Logic, "FindNearestTarget", bandit.GridPosition, 100f, 0f));
	}

	[Fact]
	public void LootTownWagonUpToStorageAndMapDiamondBag()
	{
		FinishTutorial();
		WinFarm();
		gm.ReturnToTown();
		TownHUD hud;
		MapView mapView = CreateMap(out hud);
		FillHUD(hud);
		PlayerModel player = gm.playerModel;
		MapModel map = player.Map;
		// The own farm produces for an hour.
		FrameLoop.Step(3600f);
		CurrencyType type = map.RewardModels[0].Currency;
		CurrencyModel currency = player.GetCurrency(type);
		int reward = map.GetRewardAmount(type);
		Assert.True(reward > 0);

		CurrencyWagonView wagon = Fill(AddDisabled<CurrencyWagonView>("CurrencyWagon"));
		wagon.SetType(type);
		SetField(wagon, "indicator", AddDisabled<WagonIndicator>("WagonIndicator"));
		int full = currency.Max;
		currency.Value = full;
		wagon.Collect();
		Assert.True(hud.labelNotification.gameObject.activeSelf);
		Assert.Equal(full, currency.Value);
		Assert.Equal(reward, map.GetRewardAmount(type));

		int room = reward / 2;
		currency.Value = full - room;
		wagon.Collect();
		Assert.Equal(full, currency.Value);
		Assert.Equal(reward - room, map.GetRewardAmount(type));

		// A diamond bag drops on the map; tapping it opens the bag, which collects the diamonds.
		map.CreateDiamondBag();
		MapTile bagTile = map.MapTiles.Find(t => t.TileType == MapTileType.Diamond);
		int diamonds = player.Diamonds.Value;
		int amount = bagTile.DiamondAmount;
		Assert.True(amount > 0);
		mapView.GetMapTileView(bagTile.GetX(), bagTile.GetY()).ClickHandler(null, "click");
		FrameLoop.Run(60);
		Assert.Equal(diamonds + amount, player.Diamonds.Value);
		Assert.Equal(MapTileType.Empty, bagTile.TileType);
	}

	[Fact]
	public void ScoutFarmShowsItWithoutRaidAndReturns()
	{
		TownHUD hud;
		MapTileView farm = CreateMapTile(16, 16, out hud);
		int coins = gm.playerModel.Coins.Value;
		SetProperty(gm, typeof(GameManager), "LockingPlayer", true);
		farm.ClickScoutHandler(null, "click");
		Assert.Equal(LocalizationManager.GetText("LOC_ALREADY_LOADING"), hud.labelNotification.text);
		Assert.Equal(BaseModel.VisitMode.None, gm.modelManager.VisitMode);

		gm.ReleaseLock();
		farm.ClickScoutHandler(null, "click");
		Assert.Equal(BaseModel.VisitMode.ScoutPVE, gm.modelManager.VisitMode);
		Assert.Null(gm.modelManager.RaidLogic);
		Assert.NotSame(gm.playerModel.Town, gm.townModel);
		Assert.False(gm.townModel.InRaid);
		Assert.Contains(gm.townModel.Buildings.Models, b => b.Type == BuildingType.Farm);
		Assert.Equal(coins, gm.playerModel.Coins.Value);

		gm.ReturnToTown();
		Assert.Equal(BaseModel.VisitMode.None, gm.modelManager.VisitMode);
		Assert.Same(gm.playerModel.Town, gm.townModel);
		Assert.Null(gm.playerModel.RaidResultData);
	}

	[Fact]
	public void RaidResultScreenThenCardRewardPaysLoot()
	{
		FinishTutorial();
		TownHUD hud;
		CreateMap(out hud);
		hud.raidResult = Fill(new GameObject("RaidResult").AddComponent<RaidResultUI>());
		hud.CardReward = Fill(new GameObject("CardReward").AddComponent<CardReward>());
		FillHUD(hud);
		Fill(hud.CardReward.RecruitCardPrefab.AddComponent<RecruitCard>());
		hud.CardReward.RecruitCardPrefab.AddComponent<Clickable>();
		FrameLoop.Run(15);
		AddTroops(gm, CardName.Gunslinger, 6);
		Attack(gm, 16, 16, BaseModel.VisitMode.PVE);
		int coins = gm.playerModel.Coins.Value;
		// What TownHUD.Start keeps for the raid.
		SetField(hud, "townModel", gm.townModel);
		SetProperty(hud, typeof(TownHUD), "attacking", true);
		for (int i = 0; i < 6; i++)
			Deploy(gm, CardName.Gunslinger, new GridPosition(1, 1 + i));
		RunBattle();

		// The raid's end: the result screen over the raided town.
		hud.ReturnFromVisit();
		RaidResultData result = gm.playerModel.RaidResultData;
		Assert.True(result.AttackerWon);
		Assert.True(hud.raidResult.isOpen);
		Assert.Equal(LocalizationManager.GetText("LOC_RAIDRESULT_YOUWON"), hud.raidResult.VictoryPanel.topic.text);
		FrameLoop.Run(15);
		Click(hud.raidResult.VictoryPanel.OkButton);
		Assert.False(hud.raidResult.isOpen);
		Assert.Equal(BaseModel.VisitMode.None, gm.modelManager.VisitMode);
		Assert.Equal(coins, gm.playerModel.Coins.Value);

		// Back in town the pending victory is shown; its OK offers the card reward, and the card
		// picked pays out the raid's loot.
		FrameLoop.Run(15);
		TownManager.instance.townView.ShowPendingVictoryScreen();
		FrameLoop.Run(15);
		int cards = gm.playerModel.Troops.Cards.Count;
		Click(hud.raidResult.VictoryPanel.OkButton);
		Assert.True(hud.CardReward.isOpen);
		List<RecruitCard> offered = new List<RecruitCard>(GetField<List<RecruitCard>>(hud.CardReward, "cards"));
		Assert.Equal(hud.CardReward.DrawCount, offered.Count);
		FrameLoop.Run(15);
		Click(offered[0].GetComponent<Clickable>());
		Assert.Equal(offered[0].CardId, gm.PendingCard);
		Assert.Equal(cards + 1, gm.playerModel.Troops.Cards.Count);
		Assert.Equal(coins + result.AttackerBonusCoins, gm.playerModel.Coins.Value);
		Assert.Equal(result.BonusScore, gm.playerModel.Score);
		// A second pick is ignored.
		Click(offered[1].GetComponent<Clickable>());
		Assert.Equal(offered[0].CardId, gm.PendingCard);
		Assert.Equal(cards + 1, gm.playerModel.Troops.Cards.Count);
	}

	/// <summary>
	/// The offline service that also keeps the replays RaidLogic saves, as the server does.
	/// </summary>
	private class ReplayKeeper : DefaultServerService, BaseModel.IServerServiceV1
	{
		public string ReplayJson;

		public new void SaveReplay(string guid, string replayData)
		{
			ReplayJson = replayData;
		}
	}

	/// <summary>
	/// Another player as the server hands it out: a day old, past the tutorial, shown on
	/// the map tile next to home the way CheckPlayerOpponents places the server's opponents.
	/// </summary>
	private PlayerModel PlaceOpponent(string hashedId)
	{
		PlayerModel opponent = new PlayerModel();
		new DrillModelManager(gm.gameEconomyData).SetPlayer(opponent);
		opponent.Tutorial.Step = -1;
		opponent.HashedId = hashedId;
		opponent.LifeTime = 24 * 3600 * 1000L;
		MapTile tile = gm.playerModel.Map.GetTile(16, 16);
		tile.SetTileType(MapTileType.PlayerOpponent);
		Assert.True(gm.playerModel.Map.SetPlayerOpponents(new List<GridPosition> { new GridPosition(16, 16) }, new List<BaseModel.IPlayerModel> { opponent }));
		return opponent;
	}

	/// <summary>
	/// StartAttack after the lock: the attack is paid and the opponent's saved town is visited in
	/// attack mode, where gunslingers land in the deployment strip; six fight the battle out, fewer
	/// leave at once.
	/// </summary>
	private TownModel RaidOpponent(PlayerModel opponent, int troops = 6)
	{
		AddTroops(gm, CardName.Gunslinger, troops);
		MapTile tile = gm.playerModel.Map.GetTile(16, 16);
		AttackCommand attack = new AttackCommand(gm.playerModel.Map);
		attack.X = 16;
		attack.Y = 16;
		attack.CostCoins = tile.GetAttackCost();
		Assert.Equal(DrillModelResult.OK, Execute(gm.modelManager, attack));
		gm.modelManager.StartVisit(BaseModel.VisitMode.PVP, GameManager.MessageSerializer.SerializeObject(opponent));
		TownModel town = gm.townModel;
		FrameLoop.Run(10, 0.1f);
		DeploymentArea area = town.DeploymentAreas[0];
		for (int i = 0; i < troops; i++)
			Assert.Equal(DrillModelResult.OK, Deploy(gm, CardName.Gunslinger, new GridPosition(area.Position.x, area.Position.y + area.Size.y / 2 + i)));
		if (troops == 6)
			RunBattle();
		return town;
	}

	private static long[] Sums(VerifyRaidCommand verify)
	{
		return new long[] { verify.NumAttackers, verify.NumDefenders, verify.NumBuildings, verify.TypeSum, verify.HpSum, verify.PositionSum };
	}

	private long[] VerifySums(TownModel town)
	{
		VerifyRaidCommand verify = new VerifyRaidCommand(town);
		Assert.Equal(DrillModelResult.OK, Execute(gm.modelManager, verify));
		return Sums(verify);
	}

	[Fact]
	public void PlayerRaidReplaysToTheSameEnd()
	{
		ReplayKeeper server = new ReplayKeeper();
		gm.modelManager.ServerService = server;
		TownHUD hud;
		CreateMap(out hud);
		FillHUD(hud);
		PlayerModel opponent = PlaceOpponent("opponent");
		TownModel town = RaidOpponent(opponent);
		long[] sums = VerifySums(town);
		List<BuildingType> destroyed = town.Buildings.Models.FindAll(b => b.HitPoints <= 0).ConvertAll(b => b.Type);
		gm.ReturnFromVisit();
		RaidResultData result = gm.playerModel.RaidResultData;
		Assert.True(result.AttackerWon);
		Assert.NotNull(result.ReplayGuid);
		Assert.NotNull(server.ReplayJson);

		// What LoadReplay does with the server's copy: the raid plays again from the defender's
		// start state.
		ReplayData replay = GameManager.MessageSerializer.DeserializeObject<ReplayData>(server.ReplayJson);
		gm.modelManager.StartReplay(replay);
		TownModel replayed = gm.townModel;
		Assert.NotSame(town, replayed);
		// As TownView.Create and TownHUD.Start do for a replay.
		replayed.SetDeploymentArea();
		SetField(hud, "townModel", replayed);
		Handle(hud, "OnClickReplayFF");
		Assert.Equal(2f, Time.timeScale);
		Handle(hud, "OnClickReplayFF");
		Assert.Equal(1f, Time.timeScale);
		int frames = 0;
		while (!gm.modelManager.ReplayLogic.EndStarted && frames++ < 30 * 300)
			FrameLoop.Step();
		Assert.True(replayed.IsTargetDestroyed());
		Assert.Equal(destroyed, replayed.Buildings.Models.FindAll(b => b.HitPoints <= 0).ConvertAll(b => b.Type));
		Assert.Equal(sums, VerifySums(replayed));

		// The HUD's end of a replay offers to leave it; leaving goes back home.
		hud.ReturnFromVisit();
		Assert.True(hud.replayComplete.isOpen);
		hud.replayComplete.OnCloseClick(null, "click");
		Assert.Equal(BaseModel.VisitMode.None, gm.modelManager.VisitMode);
		Assert.Same(gm.playerModel.Town, gm.townModel);
	}

	[Fact]
	public void BattleLogMarksViewedRefusesRewardAfterNoInjuriesAndOffersRevenge()
	{
		FinishTutorial();
		PlayerModel player = gm.playerModel;
		// The own farm is taken back by its outlaws while the player is away: a PVE entry.
		WinFarm();
		gm.ReturnToTown();
		for (int i = 0; i < 48 && player.RaidResults.Count == 0; i++)
			FrameLoop.Step(3600f);
		RaidResultData retaken = player.RaidResults[0];
		Assert.True(retaken.IsPVE);
		Assert.True(player.HasNewRaidResults);

		// Two players' raids on this town, a failed and a won one, as the server hands the
		// defender the results.
		PlayerModel opponent = PlaceOpponent("opponent");
		player.Troops.Cards.Clear();
		RaidOpponent(opponent, 1);
		PlayerModel defender = gm.modelManager.VisitManager.Player;
		gm.ReturnFromVisit();
		RaidResultData held = defender.RaidResults[0];
		Assert.False(held.AttackerWon);
		RaidOpponent(opponent);
		defender = gm.modelManager.VisitManager.Player;
		gm.ReturnFromVisit();
		RaidResultData defence = defender.RaidResults[0];
		Assert.True(defence.CanRevenge);
		player.RaidResults.Add(held);
		player.RaidResults.Add(defence);

		TownHUD hud;
		CreateMap(out hud);
		FillHUD(hud);
		// On the map the battle log opens by itself for the new results and marks them seen.
		gm.ToggleMap();
		Assert.False(player.HasNewRaidResults);
		BattleLogPopupPVE pve = Fill(new GameObject("BattleLogPopupPVE").AddComponent<BattleLogPopupPVE>());
		FrameLoop.Run(15);
		GameObject icon = new GameObject("LogIcon");
		Fill(icon.AddComponent<BattleLogItem>()).enabled = false;
		pve.Open(retaken, Vector3.zero, icon, Vector3.one);
		Assert.True(retaken.IsNew);
		FrameLoop.Run(15);
		pve.Close();
		Assert.False(retaken.IsNew);

		BattleLogPopup popup = Fill(new GameObject("BattleLogPopup").AddComponent<BattleLogPopup>());
		popup.BattleLogCamera.gameObject.AddComponent<Camera>();
		Fill(popup.battleLogCardPrefab.AddComponent<BattleLogCard>());
		FrameLoop.Run(15);
		// The defence held but injured no troop: no diamonds to claim.
		popup.Open(held, Vector3.zero, icon, Vector3.one);
		Assert.True(popup.ClickableNoReward.gameObject.activeSelf);
		int diamonds = player.Diamonds.Value;
		Handle(popup, "OnClickNoReward");
		Assert.Equal(LocalizationManager.GetText("LOC_DEFENCE_REWARD_CAUSE_INJURIES"), hud.labelNotification.text);
		Assert.Equal(diamonds, player.Diamonds.Value);
		FrameLoop.Run(15);
		popup.Close();
		Assert.False(held.IsNew);

		FrameLoop.Run(15);
		popup.Open(defence, Vector3.zero, icon, Vector3.one);
		Assert.True(popup.clickableRevenge.gameObject.activeSelf);
		// A lost defence without steel lost hides the steel; one that lost steel shows it again.
		Assert.False(popup.SteelSprite.gameObject.activeSelf);
		FrameLoop.Run(15);
		popup.Close();
		defence.DefenderLostSteel = 40;
		FrameLoop.Run(15);
		popup.Open(defence, Vector3.zero, icon, Vector3.one);
		Assert.True(popup.SteelSprite.gameObject.activeSelf);

		// The farm's outlaws can't be revenged.
		RevengeCommand wrong = new RevengeCommand();
		wrong.RevengeIndex = player.RaidResults.IndexOf(retaken);
		Assert.Equal(DrillModelResult.Error, Execute(gm.modelManager, wrong));
		Assert.False(player.IsRevenging);

		// Revenge targets the attacker; its town comes from the server, unreachable offline.
		Handle(popup, "OnClickRevenge");
		Assert.True(player.IsRevenging);
		Assert.Equal(defence.AttackerHashedId, player.Map.RevengeTile.PlayerOpponent.HashedId);
		Assert.Equal(LocalizationManager.GetText("LOC_UNABLE_UPDATE_PLAYER_INFO"), hud.labelNotification.text);
		Assert.Equal(BaseModel.VisitMode.None, gm.modelManager.VisitMode);
	}

	[Fact]
	public void PlayerRaidLootFollowsMultipliersAndShieldProtectsRecentlyRaided()
	{
		GameEconomyData data = gm.gameEconomyData;
		PlayerModel opponent = PlaceOpponent("opponent");
		int coins = opponent.Coins.Value;
		int goods = opponent.Goods.Value;
		int score = opponent.Score;
		RaidOpponent(opponent);
		PlayerModel defender = gm.modelManager.VisitManager.Player;
		gm.ReturnFromVisit();
		RaidResultData result = gm.playerModel.RaidResultData;
		Assert.True(result.AttackerWon);
		Assert.False(result.ShieldActive);
		Assert.True(result.AttackerBonusCoins > 0);
		Assert.InRange(result.DefenderLostCoins, Math.Min((int)(result.AttackerBonusCoins * data.LootMultiplierMin), (int)(coins * RaidLogic.MaxLootAmount)), (int)(result.AttackerBonusCoins * data.LootMultiplierMax));
		Assert.True(result.DefenderLostCoins <= (int)(coins * RaidLogic.MaxLootAmount));
		Assert.True(result.DefenderLostGoods <= (int)(result.AttackerBonusGoods * data.LootMultiplierMax) && result.DefenderLostGoods <= (int)(goods * RaidLogic.MaxLootAmount));
		Assert.Equal(coins - result.DefenderLostCoins, defender.Coins.Value);
		Assert.Equal(goods - result.DefenderLostGoods, defender.Goods.Value);
		Assert.Equal(Math.Max(score - result.BonusScoreLost, 0), defender.Score);
		Assert.Same(result, defender.RaidResults[0]);

		// Raided and beaten a minute ago: the shield keeps the town's currency and score and no
		// replay is kept.
		int shield = data.GetRaidShieldTime(true, opponent.Town.GetBuilding(BuildingType.Courthouse).Level);
		Assert.True(shield > 60 * 1000);
		result.RaidTargetEndTime = opponent.LifeTime - 60 * 1000L;
		opponent.RaidResults.Add(result);
		gm.playerModel.Map.GetTile(16, 16).SetTileType(MapTileType.PlayerOpponent);
		Assert.True(gm.playerModel.Map.SetPlayerOpponents(new List<GridPosition> { new GridPosition(16, 16) }, new List<BaseModel.IPlayerModel> { opponent }));
		RaidOpponent(opponent);
		defender = gm.modelManager.VisitManager.Player;
		gm.ReturnFromVisit();
		RaidResultData shielded = gm.playerModel.RaidResultData;
		Assert.True(shielded.AttackerWon);
		Assert.True(shielded.ShieldActive);
		Assert.Equal(coins, defender.Coins.Value);
		Assert.Equal(goods, defender.Goods.Value);
		Assert.Equal(score, defender.Score);
		Assert.Null(shielded.ReplayGuid);
		Assert.Single(defender.RaidResults);
	}
}

/// <summary>
/// The map and raid jobs that need the game server: opponents and their info, locking and
/// attacking another player, the raid's replay, and visits.
/// </summary>
public class MapRaidOnlineJobsTests : OnlineGameTest
{
	[Fact]
	public void AttackOpponentFromServerAfterLockAndWatchTheReplay()
	{
		// Wyatt has played for a day, long enough to lose a new player's raid shield.
		GameManager defender = StartGame("Wyatt");
		string wyatt = defender.playerModel.HashedId;
		defender.playerModel.LifeTime = 24 * 3600 * 1000L;
		SaveGame(defender);
		Assert.Contains("\"LifeTime\":86400000", Request(SignalRClient.instance, "LoadPlayer", wyatt, null));
		GameManager gm = StartGame("Doc");
		MapModel map = gm.playerModel.Map;
		MapTile tile = map.GetTile(16, 16);
		// An opponent tile of the map waits for a player from the server.
		tile.SetTileType(MapTileType.PlayerOpponent);
		gm.CheckPlayerOpponents();
		Assert.True(RunUntil(() => tile.PlayerOpponent != null));
		Assert.Equal(wyatt, tile.PlayerOpponent.HashedId);

		// Two days on, the map asks the server for the opponent's info again.
		gm.playerModel.LifeTime += 49 * 3600 * 1000L;
		MapView mapView = new GameObject("MapView").AddComponent<MapView>();
		mapView.enabled = false;
		mapView.SetModel(map);
		mapView.RefreshPlayerOppopnentLevels();
		Assert.True(RunUntil(() => tile.RefreshTimeStamp >= gm.playerModel.LifeTime - 1000));

		// A new opponent is asked for; the server has only the one.
		ResetOpponentCommand reset = new ResetOpponentCommand(map);
		reset.X = 16;
		reset.Y = 16;
		Assert.Equal(DrillModelResult.OK, Execute(gm.modelManager, reset));
		Assert.Null(tile.PlayerOpponent);
		gm.CheckPlayerOpponents();
		Assert.True(RunUntil(() => tile.PlayerOpponent != null));

		BaseModel.LockRespond respond = null;
		gm.LockPlayer("nobody", r => respond = r);
		Assert.True(RunUntil(() => respond != null));
		gm.ReleaseLock();
		Assert.Equal(BaseModel.LockRespond.LockStatus.UnkonwnPlayer, respond.Status);

		respond = null;
		gm.LockPlayer(wyatt, r => respond = r);
		Assert.True(RunUntil(() => respond != null));
		gm.ReleaseLock();
		Assert.Equal(BaseModel.LockRespond.LockStatus.Locked, respond.Status);
		MapRaidJobsTests.AddTroops(gm, CardName.Gunslinger, 6);
		MapRaidJobsTests.Attack(gm, 16, 16, BaseModel.VisitMode.PVP);
		Assert.True(RunUntil(() => gm.modelManager.VisitMode == BaseModel.VisitMode.PVP));
		TownModel town = gm.townModel;
		Assert.Equal(wyatt, town.Player.HashedId);
		DeploymentArea area = town.DeploymentAreas[0];
		for (int i = 0; i < 6; i++)
			Assert.Equal(DrillModelResult.OK, MapRaidJobsTests.Deploy(gm, CardName.Gunslinger, new GridPosition(area.Position.x, area.Position.y + area.Size.y / 2 + i)));
		MapRaidJobsTests.RunWhile(() => town.InRaid);
		gm.ReturnFromVisit();
		RaidResultData raid = gm.playerModel.RaidResultData;
		Assert.True(raid.AttackerWon);
		Assert.NotNull(raid.ReplayGuid);

		// The replay comes back from the server and plays to its end.
		gm.LoadReplay(raid.ReplayGuid);
		Assert.True(RunUntil(() => gm.modelManager.VisitMode == BaseModel.VisitMode.Replay));
		TownModel replayed = gm.townModel;
		replayed.SetDeploymentArea();
		MapRaidJobsTests.RunWhile(() => !gm.modelManager.ReplayLogic.EndStarted);
		Assert.True(replayed.IsTargetDestroyed());
		gm.ReturnFromReplay();
		Assert.Equal(BaseModel.VisitMode.None, gm.modelManager.VisitMode);
	}

	[Fact]
	public void VisitAnotherPlayersTownAndReturn()
	{
		GameManager wyatt = StartGame("Wyatt");
		string wyattId = wyatt.playerModel.HashedId;
		int buildings = wyatt.playerModel.Town.Buildings.Count;
		GameManager gm = StartGame("Doc");

		gm.LoadVisitModel(BaseModel.VisitMode.Visit, null, "nobody");
		FrameLoop.Run(30);
		Assert.Equal(BaseModel.VisitMode.None, gm.modelManager.VisitMode);

		gm.LoadVisitModel(BaseModel.VisitMode.Visit, null, wyattId);
		Assert.True(RunUntil(() => gm.modelManager.VisitMode == BaseModel.VisitMode.Visit));
		TownModel town = gm.townModel;
		Assert.Equal(wyattId, town.Player.HashedId);
		Assert.Equal(buildings, town.Buildings.Count);
		Assert.False(town.InRaid);
		Assert.Null(gm.modelManager.RaidLogic);

		gm.ReturnToTown();
		Assert.Equal(BaseModel.VisitMode.None, gm.modelManager.VisitMode);
		Assert.Same(gm.playerModel.Town, gm.townModel);
	}
}
