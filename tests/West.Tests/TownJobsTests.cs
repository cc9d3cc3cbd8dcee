/*
 * Drives the town's jobs from view handlers or command calls down to the player's model, then
 * checks coins, goods, diamonds, levels and notifications. Most tests call StartTown first, which
 * fills the shared hud and player fields that the helpers below read. Private handlers and fields
 * are reached by name through the GameTest base. Game time moves only through FrameLoop frames or
 * a direct model Tick, so each timed assertion depends on how many seconds the test ran before it.
 * The saloon-girl test skips StartTown and works on gm's player model directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WestModel;
using Xunit;
using static Scene;

/// <summary>
/// The town jobs (build, upgrade, collect, speed up, rearrange, vegetation, guards, Fort abilities)
/// from the game's start through the views' handlers, or the command calls they make, to the model.
/// </summary>
public class TownJobsTests : GameTest
{
	/// <summary>
	/// Null until StartTown runs; AssertNotified reads its notification label.
	/// </summary>
	private TownHUD hud;
	/// <summary>
	/// Set by StartTown from gm; Building, RaiseCourthouse and every currency check go through it.
	/// </summary>
	private PlayerModel player;

	/// <summary>
	/// The town scene's roots with the player's town, and a tutorial that is not running.
	/// </summary>
	private void StartTown()
	{
		TownView townView;
		hud = CreateTown(out townView);
		// The target is null because "instance" is a static property of TutorialLogic, so the
		// singleton is replaced for the whole run.
		SetProperty(null, typeof(TutorialLogic), "instance", AddDisabled<TutorialLogic>("TutorialLogic"));
		player = gm.playerModel;
	}

	/// <summary>
	/// Returns a disabled BuildingView named after the building type and bound to the model. Its
	/// town points at the current TownManager view, so handlers called on it act on the same
	/// TownView the tests inspect.
	/// </summary>
	private BuildingView View(BuildingModel model)
	{
		BuildingView view = AddDisabled<BuildingView>(model.Type.ToString());
		view.SetModel(model);
		view.town = TownManager.instance.townView;
		return view;
	}

	private void AssertNotified(string key)
	{
		// The label must be active and must hold the localized text, not the key, so the check
		// holds whatever language LocalizationManager serves.
		Assert.True(hud.labelNotification.gameObject.activeSelf);
		Assert.Equal(LocalizationManager.GetText(key), hud.labelNotification.text);
	}

	/// <summary>
	/// The free ground nearest the town's corner, found as TownView finds a spot for a new building.
	/// </summary>
	private GridPosition FreeSpot(BuildingModel building)
	{
		// Searches outward from town cell (4,4) for room of the building's grid size, and the
		// result is cast back from the object that Call returns.
		return (GridPosition)Call(TownManager.instance.townView, "FindFreePosition", new GridPosition(4, 4), building.Data.GridSize);
	}

	private BuildingModel Building(BuildingType type)
	{
		return player.Town.GetBuilding(type);
	}

	/// <summary>
	/// The Courthouse raised at once with diamonds, which unlocks the next levels of the rest.
	/// </summary>
	private void RaiseCourthouse(int level)
	{
		// Diamonds are set first so InstantBuild can always pay; any result other than OK fails
		// the test here.
		player.Diamonds.Value = 1000;
		Assert.Equal(DrillModelResult.OK, Building(BuildingType.Courthouse).InstantBuild(level));
	}

	[Fact]
	public void ShopCardBuildsFarmWhichGivesXpWhenDone()
	{
		StartTown();
		Shop shop = AddDisabled<Shop>("Shop");
		ShopCard card = AddDisabled<ShopCard>("Card");
		SetField(card, "buildingType", BuildingType.Farm);
		Clickable cardButton = card.gameObject.AddComponent<Clickable>();
		// The count and the 50 coins taken here show that a refused purchase adds no building and
		// charges nothing.
		int buildings = player.Town.Buildings.Count;
		player.Coins.Value = 50;

		// With 50 coins the card's click only raises the not-enough-currency notice.
		Handle(shop, "OnClickBuildingCard", cardButton);
		AssertNotified("LOC_NOT_ENOUGH_CURRENCY_TO_BUY");
		Assert.Equal(buildings, player.Town.Buildings.Count);
		Assert.Equal(50, player.Coins.Value);

		// The preview TownView.StartPlaceBuilding makes, first dropped on the Courthouse, then on free ground.
		player.Coins.Value = 500;
		TownView townView = TownManager.instance.townView;
		BuildingModel preview = new BuildingModel(BuildingType.Farm, 1);
		preview.SetManager(gm.townModel.Manager);
		preview.Initialize();
		BuildingView previewView = View(preview);
		// A new GridPosition made from the Courthouse's cell puts the preview on an occupied spot,
		// so placing it must fail.
		previewView.gridPosition = new GridPosition(Building(BuildingType.Courthouse).GridPosition);
		// OnPlaceBuilding works on TownView's selectedBuilding, so the preview view is put there
		// by name.
		SetProperty(townView, typeof(TownView), "selectedBuilding", previewView);
		Handle(townView, "OnPlaceBuilding");
		AssertNotified("LOC_UNABLE_TO_PLACE_BUILDING");
		Assert.Equal(buildings, player.Town.Buildings.Count);

		previewView.gridPosition = FreeSpot(preview);
		// Goods and xp are read just before the placement that succeeds, so the deltas below
		// belong to this farm alone.
		int goods = player.Goods.Value, xp = player.Xp;
		Handle(townView, "OnPlaceBuilding");
		BuildingModel farm = Building(BuildingType.Farm);
		Assert.True(farm.IsBuilding());
		Assert.Equal(previewView.gridPosition.x, farm.GridPosition.x);
		Assert.Equal(500 - player.GetBuildCostCoins(BuildingType.Farm), player.Coins.Value);
		Assert.Equal(goods - player.GetBuildCostGoods(BuildingType.Farm), player.Goods.Value);
		// A started build holds one carpenter until it completes.
		Assert.Equal(player.Town.NumCarpenters - 1, player.Town.NumFreeCarpenters);
		// Eleven one-second frames, after which the farm's build must have ended for the next
		// assertion to hold.
		FrameLoop.Run(11, 1f);
		Assert.True(farm.Completed);
		Assert.Equal(player.Town.NumCarpenters, player.Town.NumFreeCarpenters);
		// The xp is granted on completion and equals the finished level's Xp.
		Assert.Equal(xp + farm.LevelData.Xp, player.Xp);
	}

	[Fact]
	public void BuildingInfoUpgradesWithDiamondsThenResources()
	{
		StartTown();
		hud.recruitChoose = AddDisabled<RecruitChoose>("RecruitChoose");
		BuildingInfo info = AddDisabled<BuildingInfo>("BuildingInfo");
		BuildingModel saloon = Building(BuildingType.Saloon), courthouse = Building(BuildingType.Courthouse);
		SetField(info, "buildingView", View(saloon));
		int coins = player.Coins.Value, diamonds = player.Diamonds.Value;

		// The Saloon cannot pass the Courthouse's level 1, so paying with time is refused and
		// nothing is charged.
		Handle(info, "OnPayTime");
		AssertNotified("LOC_ALREADY_MAX_AMOUNT_BUILDING_UPGRADE");
		Assert.Equal(1, saloon.Level);
		Assert.False(saloon.IsBuilding());
		Assert.Equal(coins, player.Coins.Value);

		SetField(info, "buildingView", View(courthouse));
		// Paying diamonds raises the Courthouse to level 2 at once and costs no coins.
		Handle(info, "OnPayDiamonds");
		Assert.Equal(2, courthouse.Level);
		Assert.Equal(coins, player.Coins.Value);
		GameEconomyData data = gm.gameEconomyData;
		// The diamond price adds the diamond value of the coins, the goods and the build time; the
		// level data's seconds are multiplied by 1000 before TimeToDiamonds converts them.
		int price = data.CurrencyToDiamonds(courthouse.GetBuildCostCoins(2)) + data.CurrencyToDiamonds(courthouse.GetBuildCostGoods(2)) + data.TimeToDiamonds(courthouse.Data.GetLevelData(2).BuildTime * 1000L);
		Assert.Equal(diamonds - price, player.Diamonds.Value);

		SetField(info, "buildingView", View(saloon));
		// With the Courthouse now at level 2, the Saloon's time upgrade starts: BuildLevel shows 2
		// while Level stays 1 until the build ends.
		Handle(info, "OnPayTime");
		Assert.True(saloon.IsBuilding());
		Assert.Equal(2, saloon.BuildLevel);
		Assert.Equal(coins - saloon.GetBuildCostCoins(2), player.Coins.Value);
	}

	[Fact]
	public void PonyExpressUpgradeShowsTheMapAreasItOpensNowAndTheNextLevelsGain()
	{
		StartTown();
		// The rows the upgrade popup lists for the level 1 Pony Express.
		List<Statistic> rows = AddDisabled<BuildingInfo>("BuildingInfo").GetBuildingStatistics(BuildingType.PonyExpress, Building(BuildingType.PonyExpress).Level, true);
		// The row is matched by its localized title, the same text the popup shows.
		Statistic areas = rows.Find(s => s.title == LocalizationManager.GetText("LOC_STATS_MAP_AREAS"));
		// Map level 1 opens 2 farms, a prospector and an opponent; level 2 adds 6 more.
		Assert.Equal("4", areas.value);
		Assert.Equal("+6", areas.gainValue);
	}

	[Fact]
	public void SaloonGirlsAlsoWanderToTheTownsLastObject()
	{
		// Past the tutorial, the town's characters (set up as its first tick does) bring the
		// saloon girls.
		gm.playerModel.Tutorial.Step = -1;
		TownModel town = gm.playerModel.Town;
		// Spawns the characters, the saloon girls among them, since Tutorial.Step -1 marks the
		// tutorial as past.
		town.SetupCharacters();
		// Attackable buildings go first and vegetations after, so the list's last entry is the
		// last vegetation if the town has any.
		List<TownObjectModel> objects = new List<TownObjectModel>(town.Buildings.Models.FindAll(b => b.CanBeAttacked));
		objects.AddRange(town.Vegetations.Models);
		List<GridPosition> targets = new List<GridPosition>();
		// Each of 300 one-second steps records every girl's current wander target, read from its
		// logic's private lastRandomPosition.
		for (int i = 0; i < 300; i++)
		{
			FrameLoop.Step(1f);
			foreach (CharacterModel girl in town.Characters.Models.FindAll(c => c.Type == CharacterType.Girl))
				targets.Add(GetField<GridPosition>(girl.CharacterController.Logic, "lastRandomPosition"));
		}
		// A wander spot is a move cell (2x2 town cells) at or around its object's; some spots
		// are next to the last object alone.
		Func<GridPosition, TownObjectModel, bool> near = (p, o) => Math.Abs((int)p.x / 2 - (int)o.GridPosition.x / 2) <= 1 && Math.Abs((int)p.y / 2 - (int)o.GridPosition.y / 2) <= 1;
		// At least one recorded target must be near exactly one object, and that object must be
		// the last one.
		Assert.Contains(targets, p => p != null && objects.FindAll(o => near(p, o)).Count == 1 && near(p, objects[objects.Count - 1]));
	}

	[Fact]
	public void BuildingCollectsWhatItProduced()
	{
		StartTown();
		BuildingModel cabin = Building(BuildingType.ProspectorsCabin);
		BuildingView view = View(cabin);
		CurrencyModel currency = player.GetCurrency(cabin.Producer.Type);
		int before = currency.Value;

		// A fresh cabin holds nothing, so Collect returns false, raises the empty-producer notice
		// and leaves the currency unchanged.
		Assert.False(view.Collect());
		AssertNotified("LOC_PRODUCER_EMPTY");
		Assert.Equal(before, currency.Value);

		// Six frames of 600 seconds make one hour, and the produced amount equals ProductionRate,
		// so the rate is per hour.
		FrameLoop.Run(6, 600f);
		int produced = cabin.Producer.Amount;
		Assert.Equal(cabin.LevelData.ProductionRate, produced);
		Assert.True(view.Collect());
		Assert.Equal(before + produced, currency.Value);
		// Collecting moves the whole amount into the currency and empties the producer.
		Assert.Equal(0, cabin.Producer.Amount);

		// One tick past an upgrade's end, as a town is run forward when it is visited, counts the
		// rest once: the build's time without production, then half an hour at level 2's rate.
		RaiseCourthouse(2);
		Assert.Equal(DrillModelResult.OK, cabin.StartBuild(2));
		// Tick takes milliseconds: the remaining build time plus 1800 × 1000 ms, or half an hour,
		// so level 2 produces ProductionRate / 2.
		gm.modelManager.Tick(cabin.BuildTime + 1800 * 1000);
		Assert.Equal(2, cabin.Level);
		Assert.Equal(cabin.LevelData.ProductionRate / 2, cabin.Producer.Amount);
	}

	[Fact]
	public void DiamondsFinishBuildCooldownAndHealing()
	{
		StartTown();
		AddConfirmation(hud);
		BuildingModel farm = player.Town.SpawnBuilding(BuildingType.Farm, 1, new GridPosition(2, 2));
		Assert.Equal(DrillModelResult.OK, farm.StartBuild(1));
		BuildingMenu menu = AddDisabled<BuildingMenu>("BuildingMenu");
		menu.building = View(farm);
		int cost = farm.GetFinishCost();
		// One diamond short of the finish cost.
		player.Diamonds.Value = cost - 1;

		// Without enough diamonds the click opens the confirmation and the farm keeps building
		// with its diamonds untouched.
		Handle(menu, "OnClickFinishBuilding");
		Assert.True(hud.confirmation.isOpen);
		Assert.True(farm.IsBuilding());
		Assert.Equal(cost - 1, player.Diamonds.Value);

		player.Diamonds.Value = 100;
		Handle(menu, "OnClickFinishBuilding");
		Assert.True(farm.Completed);
		Assert.Equal(100 - cost, player.Diamonds.Value);

		// The saloon cooling down after a draw: a tap on the standard deck pays to end it.
		RecruitModel recruit = player.Recruit;
		// Ending a draw starts the recruit cooldown, which must have a positive finish cost.
		recruit.EndDraw();
		int cooldownCost = recruit.GetFinishCost();
		Assert.True(cooldownCost > 0);
		// During the cooldown a tap on the standard deck pays that cost and clears CooldownTime to
		// zero.
		Handle(AddDisabled<RecruitChoose>("RecruitChoose"), "OnClickStandard");
		Assert.Equal(0L, recruit.CooldownTime);
		Assert.Equal(100 - cost - cooldownCost, player.Diamonds.Value);

		// An injured troop back from a raid queues at the medicine wagon; the recovery card's popup heals it.
		player.Town.SpawnBuilding(BuildingType.MedicineWagon, 1, new GridPosition(30, 2));
		TroopsModel troops = player.Troops;
		string cardId = CardData.GetId(CardName.Gunslinger, CardRank.Rank1);
		Assert.Equal(DrillModelResult.OK, troops.AddCard(cardId, CardSource.Start));
		TroopCard card = troops.Cards.Find(c => c.CardId == cardId);
		// Used and Injured mark the card as back from a raid, and StartHealing queues it at the
		// medicine wagon spawned just above.
		card.Used = true;
		card.Injured = true;
		troops.StartHealing();
		int healCost = troops.GetPartyFinishCost(CharacterType.Gunslinger);
		Assert.True(healCost > 1);
		// A minimal popup holding the labels, sprite and OK and Cancel buttons that
		// TroopRecoverySingle uses.
		GameObject popup = new GameObject("TroopRecoverySingle");
		hud.troopRecoverySingle = popup.AddComponent<TroopRecoverySingle>();
		hud.troopRecoverySingle.troopAmount = popup.AddComponent<UILabel>();
		hud.troopRecoverySingle.troopCost = new GameObject("Cost").AddComponent<UILabel>();
		hud.troopRecoverySingle.troopSprite = popup.AddComponent<UISprite>();
		Clickable heal = AddButton("OK", popup);
		hud.troopRecoverySingle.clickableOK = heal;
		hud.troopRecoverySingle.clickableCancel = AddButton("Cancel", popup);
		FrameLoop.Run(15);
		hud.troopRecoverySingle.Open(CharacterType.Gunslinger, null);
		FrameLoop.Run(15);
		// OK pays the party's finish cost, which empties the healing queue and clears the card's
		// injury.
		Click(heal);
		Assert.Equal(0, troops.GetTroopsHealingAmount());
		Assert.False(card.Injured);
		// The balance drops by all three payments in turn: the build, the cooldown and the
		// healing.
		Assert.Equal(100 - cost - cooldownCost - healCost, player.Diamonds.Value);
	}

	[Fact]
	public void BuildingMovesFlipsAndTownRepositions()
	{
		StartTown();
		TownView townView = TownManager.instance.townView;
		BuildingModel fort = Building(BuildingType.Fort), courthouse = Building(BuildingType.Courthouse);
		GridPosition home = new GridPosition(fort.GridPosition);
		BuildingView view = View(fort);

		view.gridPosition = new GridPosition(courthouse.GridPosition);
		// A move onto the Courthouse fails with a notice and the model keeps its home position.
		Assert.False(townView.MoveBuilding(view));
		AssertNotified("LOC_UNABLE_TO_PLACE_BUILDING");
		Assert.Equal(home.x, fort.GridPosition.x);

		view.gridPosition = FreeSpot(fort);
		Assert.True(townView.MoveBuilding(view));
		Assert.Equal(view.gridPosition.x, fort.GridPosition.x);
		BuildingOrientation orientation = fort.Orientation;
		BuildingMenu menu = AddDisabled<BuildingMenu>("BuildingMenu");
		menu.building = view;
		// Flip changes the model's orientation to a different value.
		Handle(menu, "OnClickFlipBuilding");
		Assert.NotEqual(orientation, fort.Orientation);

		// A layout that no longer fits: the town load takes the misplaced building, and only it, off the grid.
		GameObject menuObject = new GameObject("RepositionMenu");
		hud.RepositionMenu = menuObject.AddComponent<RepositionMenu>();
		hud.RepositionMenu.itemContainer = new GameObject("Items").AddComponent<UIScrollView>();
		RepositionItem item = new GameObject("Item").AddComponent<RepositionItem>();
		item.Level = item.gameObject.AddComponent<UILabel>();
		item.Amount = new GameObject("Amount").AddComponent<UILabel>();
		item.Amount.transform.parent = item.transform;
		item.BuildingSprite = item.gameObject.AddComponent<UISprite>();
		item.ClickablePlace = item.gameObject.AddComponent<Clickable>();
		hud.RepositionMenu.prefab = item.gameObject;
		FrameLoop.Run(15);
		BuildingModel parked = Building(BuildingType.Saloon);
		Assert.True(player.Town.Buildings.Models.IndexOf(parked) > 0);
		// The Saloon is put on the Camp's cell so the next town load finds the two overlapping.
		parked.GridPosition = new GridPosition(Building(BuildingType.Camp).GridPosition);
		// Loading the town scene and one frame start the reposition, flagging only the Saloon and
		// opening the menu.
		Call(gm, "LoadTownScene");
		FrameLoop.Step();
		Assert.True(gm.RepositionInProgress);
		Assert.Equal(new List<BuildingModel> { parked }, player.Town.Buildings.Models.FindAll(b => b.RepositionInProgress));
		Assert.True(hud.RepositionMenu.isOpen);

		// OldPosition keeps the spot the Saloon held when it was taken off the grid; Cancel
		// restores it below.
		GridPosition misplaced = new GridPosition(parked.OldPosition);
		// Save is refused while any building is still off the grid, and the flag stays set.
		hud.RepositionMenu.OnSaveClick(null, "click");
		AssertNotified("LOC_REPOSITION_PLACE_ALL");
		Assert.True(parked.RepositionInProgress);

		// Cancel puts the building back; the next town load asks again.
		hud.RepositionMenu.OnCloseClick(null, "click");
		Assert.False(gm.RepositionInProgress);
		Assert.False(parked.RepositionInProgress);
		// After Cancel the building is back on its overlapping spot with no reposition running.
		Assert.Equal(misplaced.x, parked.GridPosition.x);
		// Starting the reposition again flags the same building, as the next town load would.
		Call(gm, "StartRepositionTown");
		Assert.True(parked.RepositionInProgress);

		// The item's tap shows the building on free ground; the player drags it on and drops it.
		townView = TownManager.instance.townView;
		// The view the reloaded TownView holds for the parked model; the tap must select exactly
		// this one.
		BuildingView parkedView = townView.buildings.Find(b => b.model == parked);
		Click(hud.RepositionMenu.itemContainer.GetComponentInChildren<RepositionItem>().ClickablePlace);
		Assert.Same(parkedView, townView.selectedBuilding);
		Assert.True(parkedView.visualObject.activeSelf);
		parkedView.gridPosition = FreeSpot(parked);
		Assert.True(townView.MoveBuilding(parkedView));
		hud.RepositionMenu.OnSaveClick(null, "click");
		Assert.False(gm.RepositionInProgress);
		Assert.False(parked.RepositionInProgress);
		// After Save the model takes the view's dropped position and the layout counts as valid.
		Assert.Equal(parkedView.gridPosition.y, parked.GridPosition.y);
		Assert.True(player.Town.HasBuildingsPlacedCorrectly());
		Assert.True(parkedView.visualObject.activeSelf);
	}

	[Fact]
	public void VegetationRemovalPaysItsBonus()
	{
		StartTown();
		TownView townView = TownManager.instance.townView;
		VegetationModel tree = player.Town.Vegetations[0];
		VegetationView view = AddDisabled<VegetationView>("Tree");
		view.SetModel(tree);
		CurrencyModel cost = player.GetCurrency(tree.CostType), bonus = player.GetCurrency(tree.BonusType);
		// Raises the cost currency to at least the tree's cost so the removal can be paid.
		cost.Value = Math.Max(cost.Value, tree.Cost);
		int costBefore = cost.Value;

		// ConvertResources' OK on the selected vegetation.
		SetProperty(townView, typeof(TownView), "selectedVegetation", view);
		Handle(townView, "OnRemoveVegetation");
		Assert.True(tree.Removing);
		// A paid removal clears the selection and charges the tree's Cost once.
		Assert.Null(townView.selectedVegetation);
		Assert.Equal(costBefore - tree.Cost, cost.Value);

		// A second removal of the same tree is refused with a notice and charges nothing more.
		SetProperty(townView, typeof(TownView), "selectedVegetation", view);
		Handle(townView, "OnRemoveVegetation");
		AssertNotified("LOC_ALREADY_REMOVING");
		Assert.Equal(costBefore - tree.Cost, cost.Value);

		int bonusBefore = bonus.Value;
		// RemoveTime + 2 one-second frames, after which the removal must be complete.
		FrameLoop.Run(tree.Data.RemoveTime + 2, 1f);
		Assert.True(tree.Removed);
		// The bonus is capped at the currency's Max.
		Assert.Equal(Math.Min(bonusBefore + tree.Bonus, bonus.Max), bonus.Value);
	}

	[Fact]
	public void GuardIsPlacedMovedAndUpgraded()
	{
		StartTown();
		TownView townView = TownManager.instance.townView;
		SetProperty(townView, typeof(TownView), "buildings", new System.Collections.Generic.List<BuildingView>());
		// A sheriff post bought and built trains its sheriff; an older post stands empty, as a migrated town leaves it.
		BuildingModel trained = player.Town.SpawnBuilding(BuildingType.SheriffBuilding, 1, new GridPosition(2, 2));
		Assert.Equal(DrillModelResult.OK, trained.StartBuild(1));
		// Eleven one-second frames, after which the post's build must be complete and its sheriff
		// trained.
		FrameLoop.Run(11, 1f);
		CharacterModel sheriff = trained.Guard;
		Assert.NotNull(sheriff);
		BuildingModel empty = player.Town.SpawnBuilding(BuildingType.SheriffBuilding, 1, new GridPosition(2, 6));
		Assert.Null(empty.Guard);
		BuildingView trainedView = View(trained), emptyView = View(empty);
		GuardTrainedIndicator indicator = AddDisabled<GuardTrainedIndicator>("GuardTrained");
		indicator.Building = trainedView;

		// The first click starts moving this post's guard; a second click while moving only raises
		// the place-first notice and keeps the source.
		Handle(indicator, "OnClick");
		Assert.True(townView.IsMovingGuard());
		Handle(indicator, "OnClick");
		AssertNotified("LOC_PLACE_GUARD_FIRST");
		Assert.Same(trained, townView.guardMoveSource);

		// Setting the guard on the empty post moves the same sheriff object there and empties the
		// source post.
		Handle(emptyView, "OnClickSetGuard");
		Assert.Same(sheriff, empty.Guard);
		Assert.Null(trained.Guard);
		Assert.False(townView.IsMovingGuard());

		// A new guard for the emptied post, from its guard placement.
		townView.isPlacingGuard = true;
		// The guard type to create is set by name, as the guard placement would set it, before the
		// emptied post's handler runs.
		SetProperty(townView, typeof(TownView), "guardNewType", CharacterType.Sheriff);
		Handle(trainedView, "OnClickPlaceGuard");
		Assert.Equal(CharacterType.Sheriff, trained.Guard.Type);
		Assert.NotSame(sheriff, trained.Guard);

		// The post holding the moved sheriff is upgraded from GuardInfo, and the sheriff with it.
		GuardInfo info = AddDisabled<GuardInfo>("GuardInfo");
		SetField(info, "buildingView", emptyView);
		RaiseCourthouse(2);
		// Chained assignment gives both coins and goods 1000.
		player.Coins.Value = player.Goods.Value = 1000;
		Handle(info, "OnPayTime");
		Assert.True(empty.IsBuilding());
		Assert.Equal(1000 - empty.GetBuildCostCoins(2), player.Coins.Value);
		// The level 2 build time plus one second, in one-second frames.
		FrameLoop.Run(empty.Data.GetLevelData(2).BuildTime + 1, 1f);
		Assert.Equal(2, empty.Level);
		// The guard's level follows its post's upgrade.
		Assert.Equal(2, sheriff.Level);
	}

	[Fact]
	public void FortAbilityUpgradesAndIsHurried()
	{
		StartTown();
		FortAbilityInfo info = AddDisabled<FortAbilityInfo>("FortAbilityInfo");
		SetField(info, "abilityType", BattleAbilityType.Deployment);
		BattleAbilityModel deployment = player.GetBattleAbility(BattleAbilityType.Deployment);
		int coins = player.Coins.Value;

		// At Fort level 1 the Deployment upgrade is refused: the level, upgrade state and coins
		// stay unchanged.
		Handle(info, "OnUpgrade");
		Assert.Equal(1, deployment.Level);
		Assert.False(deployment.IsUpgrading);
		Assert.Equal(coins, player.Coins.Value);

		// The Courthouse goes to level 2 first, as it unlocks level 2 of the others, and then the
		// Fort.
		RaiseCourthouse(2);
		Assert.Equal(DrillModelResult.OK, Building(BuildingType.Fort).InstantBuild(2));
		player.Coins.Value = player.Goods.Value = 1000;
		Handle(info, "OnUpgrade");
		Assert.True(deployment.IsUpgrading);
		Assert.Equal(1000 - deployment.UpgradeCostCoins, player.Coins.Value);

		FortAbilityCard card = AddDisabled<FortAbilityCard>("FortAbilityCard");
		SetField(card, "abilityModel", deployment);
		int diamonds = player.Diamonds.Value, hurry = deployment.GetFinishCost();
		// Hurrying finishes the running upgrade at once for its finish cost in diamonds.
		Handle(card, "OnClickHurry");
		Assert.Equal(2, deployment.Level);
		Assert.Equal(diamonds - hurry, player.Diamonds.Value);

		BattleAbilityModel rally = player.GetBattleAbility(BattleAbilityType.Rally);
		SetField(info, "abilityType", BattleAbilityType.Rally);
		// An instant upgrade needs no running upgrade: Rally goes straight to level 2 for its
		// diamond price.
		int instant = rally.InstantUpgradeCostInDiamonds();
		Handle(info, "OnInstantUpgrade");
		Assert.Equal(2, rally.Level);
		Assert.Equal(diamonds - hurry - instant, player.Diamonds.Value);
	}

	[Fact]
	public void BusyCarpentersBlockBuildingUntilDiamondsFinishTheSoonest()
	{
		StartTown();
		TownModel town = player.Town;
		player.Coins.Value = player.Goods.Value = 2000;
		BuildingModel farm = town.SpawnBuilding(BuildingType.Farm, 1, new GridPosition(2, 2));
		Assert.Equal(DrillModelResult.OK, farm.StartBuild(1));
		// Five seconds of progress leave the farm with less time to go than the Courthouse build
		// started next.
		FrameLoop.Run(5, 1f);
		Assert.Equal(DrillModelResult.OK, Building(BuildingType.Courthouse).StartBuild(2));
		Assert.Equal(0, town.NumFreeCarpenters);
		// With every carpenter busy, placing a Mine is refused with NoFreeCarpenters.
		Assert.Equal(DrillModelResult.NoFreeCarpenters, TownManager.instance.PlaceBuilding(BuildingType.Mine));

		// The command is built by hand with the fields that ExecuteConsumeCurrencyCommand reads,
		// and the result comes back through the callback.
		BuyBuildingCommand command = new BuyBuildingCommand(player);
		command.BuildingType = BuildingType.Mine;
		command.GridPosition = new GridPosition(2, 8);
		command.CostCoins = player.GetBuildCostCoins(BuildingType.Mine);
		command.NeedCarpenter = true;
		// Nullable, so an answer is seen only if the callback ran.
		DrillModelResult? answer = null;
		gm.ExecuteConsumeCurrencyCommand(command, delegate(DrillModelResult result) { answer = result; });
		Assert.Equal(DrillModelResult.NoFreeCarpenters, answer);

		// Paying with diamonds finishes the build nearest its end, at its remaining time's price.
		int diamonds = player.Diamonds.Value, finish = farm.GetFinishCost();
		// farm.BuildTime is the time still left, and its diamond price is the finish cost.
		Assert.Equal(gm.gameEconomyData.TimeToDiamonds(farm.BuildTime), finish);
		command.UseDiamonds = true;
		gm.ExecuteConsumeCurrencyCommand(command, delegate(DrillModelResult result) { answer = result; });
		Assert.Equal(DrillModelResult.OK, answer);
		Assert.True(farm.Completed);
		Assert.True(Building(BuildingType.Courthouse).IsBuilding());
		Assert.True(Building(BuildingType.Mine).IsBuilding());
		Assert.Equal(diamonds - finish, player.Diamonds.Value);
		// The Mine takes the carpenter the finished farm freed, so none are free again.
		Assert.Equal(0, town.NumFreeCarpenters);
	}

	[Fact]
	public void FinishPriceFallsAsTheBuildProgresses()
	{
		StartTown();
		RaiseCourthouse(2);
		BuildingModel saloon = Building(BuildingType.Saloon);
		Assert.Equal(DrillModelResult.OK, saloon.StartBuild(2));
		int seconds = saloon.Data.GetLevelData(2).BuildTime, perDiamond = gm.gameEconomyData.SecondsPerDiamond;
		// The full level 2 build costs 2 diamonds to finish.
		Assert.Equal(2, saloon.GetFinishCost());
		// The cost rounds seconds up to whole diamonds. For example, 90 s at 60 s per diamond
		// gives (90 + 59) / 60 = 2.
		Assert.Equal((seconds + perDiamond - 1) / perDiamond, saloon.GetFinishCost());
		// Running seconds − perDiamond + 1 frames leaves perDiamond − 1 seconds; with the numbers
		// above, 31 s run leaves 59 s, and (59 + 59) / 60 = 1.
		FrameLoop.Run(seconds - perDiamond + 1, 1f);
		Assert.Equal(1, saloon.GetFinishCost());
		// Another perDiamond seconds ends the build, and the finish cost drops to zero.
		FrameLoop.Run(perDiamond, 1f);
		Assert.False(saloon.IsBuilding());
		Assert.Equal(0, saloon.GetFinishCost());
	}

	[Fact]
	public void CollectStopsAtTheStorageCap()
	{
		StartTown();
		BuildingModel cabin = Building(BuildingType.ProspectorsCabin);
		BuildingView view = View(cabin);
		CurrencyModel currency = player.GetCurrency(cabin.Producer.Type);
		FrameLoop.Run(6, 600f);
		int produced = cabin.Producer.Amount;
		// The hour's production exceeds the 50 units of room left, so only part of it is
		// collected.
		currency.Value = currency.Max - 50;

		// Collecting stops at Max, and the 50 taken leave the rest in the producer.
		Assert.True(view.Collect());
		Assert.Equal(currency.Max, currency.Value);
		Assert.Equal(produced - 50, cabin.Producer.Amount);
		// A full currency refuses the collect. The notice names the storage to build: the bank for
		// coins, the barn for goods and the steel storage otherwise.
		Assert.False(view.Collect());
		AssertNotified(currency.Type == CurrencyType.Coins ? "LOC_BUILD_BANK" : currency.Type == CurrencyType.Goods ? "LOC_BUILD_BARN" : "LOC_BUILD_STEEL_STORAGE");
		Assert.Equal(produced - 50, cabin.Producer.Amount);

		// A storage adds its room only once built.
		int max = currency.Max;
		// A Bank for coins and a Barn for any other currency.
		BuildingType storageType = currency.Type == CurrencyType.Coins ? BuildingType.Bank : BuildingType.Barn;
		BuildingModel storage = player.Town.SpawnBuilding(storageType, 1, FreeSpot(cabin));
		Assert.Equal(DrillModelResult.OK, storage.StartBuild(1));
		// A storage still under construction adds no room.
		Assert.Equal(max, currency.Max);
		FrameLoop.Run(storage.LevelData.BuildTime + 1, 1f);
		int room = storage.GetStorage(currency.Type).Capacity;
		Assert.True(room > 0);
		Assert.Equal(max + room, currency.Max);
		// The added room takes the rest of the production, and the producer ends empty.
		Assert.True(view.Collect());
		Assert.Equal(0, cabin.Producer.Amount);
	}
}
