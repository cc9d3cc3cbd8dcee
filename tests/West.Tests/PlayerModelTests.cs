/*
 * Tests for the player model against the shipped economy data, with no scene: creation, buying
 * buildings, XP, achievements and a save round trip. NewPlayer sets up a DrillModelManager and a
 * fresh player, and each command runs through Scene's Execute, which returns the DrillModelResult.
 * GiveCurrencies and FindBuyableBuilding prepare a purchase that the courthouse allows and that
 * has a coin cost and a build time, so the tests can check the amounts deducted and the building
 * state. Failure tests check both the result code and that nothing changed.
 */
using System;
using System.IO;
using BaseModel;
using WestModel;
using Xunit;
using static Scene;

public class PlayerModelTests
{
	static GameEconomyData LoadEconomyData()
	{
		string path = Path.Combine(AppContext.BaseDirectory, "Resources", "GameEconomyData.json");
		return new MessageSerializer().DeserializeObject<GameEconomyData>(File.ReadAllText(path));
	}

	/// <summary>
	/// The id is set before SetPlayer. After SetPlayer, the player holds the values from
	/// InitialPlayerData that the first test checks.
	/// </summary>
	static DrillModelManager NewPlayer(out PlayerModel player)
	{
		DrillModelManager dmm = new DrillModelManager(LoadEconomyData());
		player = new PlayerModel();
		player.HashedId = "player-1";
		dmm.SetPlayer(player);
		return dmm;
	}

	// A building the courthouse allows one more of, that costs something and takes time to build.
	static BuildingType FindBuyableBuilding(DrillModelManager dmm, PlayerModel player)
	{
		GameEconomyData ged = dmm.GameEconomyData;
		// The allowed building amounts come from the level data for the town's current building
		// dependency level.
		BuildingDependencyLevelData allowed = ged.BuildingDependencyData.GetLevelData(player.Town.GetBuildingDependencyLevel());
		foreach (BuildingAmountData amount in allowed.BuildingAmountData)
		{
			BuildingData data = ged.GetBuildingData(amount.Type);
			// Skipped here: types with no data, guarded buildings, roads, and types the town
			// already has as many of as allowed.
			if (data == null || data.Guard != CharacterType.None || amount.Type == BuildingType.Road || amount.Amount <= player.Town.GetBuildingAmount(amount.Type))
			{
				continue;
			}
			BuildingLevelData level = data.GetLevelData(1);
			// A coin cost and a build time above zero let callers check the deduction and
			// IsBuilding. The level requirements must already be met by a new player.
			if (level.CostCoins > 0 && level.BuildTime > 0 && level.CourthouseLevelRequired <= 1 && level.PlayerLevelRequired <= player.Level)
			{
				return amount.Type;
			}
		}
		// Thrown only when the economy data offers no building that passes every check above.
		throw new InvalidOperationException("no buyable building in the economy data");
	}

	static void GiveCurrencies(PlayerModel player)
	{
		// A million of each covers any level 1 cost, and the tests compute expected balances as
		// 1000000 minus the cost.
		player.Coins.SetValue(1000000);
		player.Goods.SetValue(1000000);
		player.Steel.SetValue(1000000);
	}

	[Fact]
	public void NewPlayerComesFromInitialPlayerData()
	{
		PlayerModel player;
		DrillModelManager dmm = NewPlayer(out player);
		InitialPlayerData initial = dmm.GameEconomyData.InitialPlayerData;

		Assert.Equal(initial.Name, player.Name);
		Assert.Equal(1, player.Level);
		Assert.Equal(initial.TownData.BuildingData.Count, player.Town.Buildings.Count);
		Assert.Equal(initial.Diamonds, player.Diamonds.Value);
		Assert.Equal(initial.BattleAbilityData.Count, player.BattleAbilities.Count);
		Assert.True(player.IsValid());
	}

	[Fact]
	public void BuyBuildingCommandPlacesBuildingAndTakesItsCost()
	{
		PlayerModel player;
		DrillModelManager dmm = NewPlayer(out player);
		GiveCurrencies(player);
		BuildingType type = FindBuyableBuilding(dmm, player);
		BuildingLevelData cost = dmm.GameEconomyData.GetBuildingData(type).GetLevelData(1);
		int before = player.Town.GetBuildingAmount(type);

		BuyBuildingCommand command = new BuyBuildingCommand(player);
		command.BuildingType = type;
		command.GridPosition = new GridPosition(2, 2);

		// A successful purchase adds one building of the type at the end of the list. It takes
		// coins, goods and steel as given in the level 1 data and leaves the building under
		// construction.
		Assert.Equal(DrillModelResult.OK, Execute(dmm, command));
		Assert.Equal(before + 1, player.Town.GetBuildingAmount(type));
		Assert.Equal(1000000 - cost.CostCoins, player.Coins.Value);
		Assert.Equal(1000000 - cost.CostGoods, player.Goods.Value);
		Assert.Equal(1000000 - cost.CostSteel, player.Steel.Value);
		BuildingModel built = player.Town.Buildings[player.Town.Buildings.Count - 1];
		Assert.Equal(type, built.Type);
		Assert.True(built.IsBuilding());
	}

	[Fact]
	public void BuyBuildingFailsWithoutCurrency()
	{
		PlayerModel player;
		DrillModelManager dmm = NewPlayer(out player);
		BuildingType type = FindBuyableBuilding(dmm, player);
		// Only coins are zeroed; goods and steel keep their starting values. The check must still
		// fail and leave both the building list and the coins unchanged.
		player.Coins.SetValue(0);
		int buildings = player.Town.Buildings.Count;

		BuyBuildingCommand command = new BuyBuildingCommand(player);
		command.BuildingType = type;
		command.GridPosition = new GridPosition(2, 2);

		Assert.Equal(DrillModelResult.NotEnoughCurrency, Execute(dmm, command));
		Assert.Equal(buildings, player.Town.Buildings.Count);
		Assert.Equal(0, player.Coins.Value);
	}

	[Fact]
	public void BuyBuildingFailsWhileEveryCarpenterIsBuilding()
	{
		PlayerModel player;
		DrillModelManager dmm = NewPlayer(out player);
		GiveCurrencies(player);
		// With one carpenter, the first purchase occupies it, so the second one finds none free.
		player.Town.NumCarpenters = 1;
		player.Town.NumFreeCarpenters = -1;

		BuyBuildingCommand first = new BuyBuildingCommand(player);
		first.BuildingType = FindBuyableBuilding(dmm, player);
		first.GridPosition = new GridPosition(2, 2);
		Assert.Equal(DrillModelResult.OK, Execute(dmm, first));

		BuyBuildingCommand second = new BuyBuildingCommand(player);
		second.BuildingType = FindBuyableBuilding(dmm, player);
		// The second building goes to another cell, so its failure comes from the carpenters and
		// not from the position.
		second.GridPosition = new GridPosition(6, 2);
		int buildings = player.Town.Buildings.Count;
		int coins = player.Coins.Value;

		Assert.Equal(DrillModelResult.NoFreeCarpenters, Execute(dmm, second));
		Assert.Equal(buildings, player.Town.Buildings.Count);
		Assert.Equal(coins, player.Coins.Value);
	}

	[Fact]
	public void AddXPCrossesALevel()
	{
		PlayerModel player;
		DrillModelManager dmm = NewPlayer(out player);
		// NextLevelXP for level 1 is the XP needed for level 2. One short of it keeps the level at
		// 1.
		int needed = dmm.GameEconomyData.GetPLayerLevelData(1).NextLevelXP;
		string levelChange = null;
		player.Changed += (m, changed, args) => { if (changed == "level") levelChange = changed; };

		player.AddXP(needed - 1);
		Assert.Equal(1, player.Level);

		// The total is now needed + 5, so the player reaches level 2 with the 5 surplus points
		// kept as Xp, and the Changed event reports "level".
		player.AddXP(6);
		Assert.Equal(2, player.Level);
		Assert.Equal(5, player.Xp);
		Assert.Equal("level", levelChange);
	}

	[Fact]
	public void ClaimAchievementCommandPaysCompletedAchievementOnce()
	{
		PlayerModel player;
		DrillModelManager dmm = NewPlayer(out player);
		Achievement achievement = player.AchievementManager.Achievements.Find(a => a is GetLevelAchievement && a.Valid);
		Assert.NotNull(achievement);
		// The reward string has the form currency name, '=', amount; the name is parsed as a
		// CurrencyType to find the balance that should grow.
		string[] reward = achievement.GetRewards().Split('=');
		CurrencyModel currency = player.GetCurrency((CurrencyType)Enum.Parse(typeof(CurrencyType), reward[0]));
		int before = currency.Value;

		ClaimAchievementCommand notYet = new ClaimAchievementCommand(player);
		notYet.AchievementDefinitionID = achievement.AchievementDefinitionID;
		// A claim before completion returns Error. Setting the level to the progress target then
		// completes the achievement.
		if (!achievement.IsCompleted)
		{
			Assert.Equal(DrillModelResult.Error, Execute(dmm, notYet));
			player.SetLevel(achievement.GetProgressTarget());
		}
		Assert.True(achievement.IsCompleted);

		ClaimAchievementCommand claim = new ClaimAchievementCommand(player);
		claim.AchievementDefinitionID = achievement.AchievementDefinitionID;
		Assert.Equal(DrillModelResult.OK, Execute(dmm, claim));
		Assert.Equal(before + int.Parse(reward[1]), currency.Value);

		ClaimAchievementCommand again = new ClaimAchievementCommand(player);
		again.AchievementDefinitionID = achievement.AchievementDefinitionID;
		// A second claim returns Error and pays nothing more.
		Assert.Equal(DrillModelResult.Error, Execute(dmm, again));
		Assert.Equal(before + int.Parse(reward[1]), currency.Value);
	}

	[Fact]
	public void SavedPlayerLoadsBackWithTownAndCurrencies()
	{
		PlayerModel player;
		DrillModelManager dmm = NewPlayer(out player);
		GiveCurrencies(player);
		BuyBuildingCommand command = new BuyBuildingCommand(player);
		command.BuildingType = FindBuyableBuilding(dmm, player);
		command.GridPosition = new GridPosition(2, 2);
		Assert.Equal(DrillModelResult.OK, Execute(dmm, command));
		// Ticking 1000 moves the model clock before saving, so LifeTime and BuildTime are compared
		// after time has passed.
		dmm.Tick(1000);
		// A Pony Express at its top level opens the rest of the map as the player loads.
		BuildingModel ponyExpress = player.Town.GetBuilding(BuildingType.PonyExpress);
		ponyExpress.Level = ponyExpress.Data.MaxLevel;

		string json = dmm.GetMessageSerializer().SerializeObject(player);
		DrillModelManager loadedManager = new DrillModelManager(dmm.GameEconomyData);
		// A new manager built on the same economy data loads the JSON, so nothing is shared with
		// the first manager except the data.
		PlayerModel loaded = loadedManager.LoadPlayer(json);

		Assert.Equal(player.Town.Buildings.Count, loaded.Town.Buildings.Count);
		for (int i = 0; i < player.Town.Buildings.Count; i++)
		{
			Assert.Equal(player.Town.Buildings[i].Type, loaded.Town.Buildings[i].Type);
			Assert.Equal(player.Town.Buildings[i].Level, loaded.Town.Buildings[i].Level);
			Assert.Equal(player.Town.Buildings[i].BuildTime, loaded.Town.Buildings[i].BuildTime);
			Assert.Equal(player.Town.Buildings[i].GridPosition.x, loaded.Town.Buildings[i].GridPosition.x);
			Assert.Equal(player.Town.Buildings[i].GridPosition.y, loaded.Town.Buildings[i].GridPosition.y);
		}
		Assert.Equal(player.Coins.Value, loaded.Coins.Value);
		Assert.Equal(player.Goods.Value, loaded.Goods.Value);
		Assert.Equal(player.Steel.Value, loaded.Steel.Value);
		Assert.Equal(player.Diamonds.Value, loaded.Diamonds.Value);
		Assert.Equal(player.Name, loaded.Name);
		Assert.Equal(player.LifeTime, loaded.LifeTime);
		// Loading links the town back to the loaded player object itself.
		Assert.Same(loaded, loaded.Town.Player);
		// The map's available tiles are rebuilt on load, with no null entries.
		Assert.NotEmpty(loaded.Map.AvailableTiles);
		Assert.DoesNotContain(null, loaded.Map.AvailableTiles);
	}
}
