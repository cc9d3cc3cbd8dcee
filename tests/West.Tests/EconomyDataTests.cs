/*
 * Loads the economy data and checks that it is complete and consistent with the enums and lookups
 * the model uses. It covers building and character rows, card ranks linked to character levels,
 * and decks, boosters, abilities and achievements. It also checks the starting town's layout in
 * its grid, map and raid site rows, mission and module layout files, diamond pricing of
 * shortfalls, and name-to-enum parsing. Each test calls Load for its own freshly deserialized
 * copy, so no test can alter another's data. Failure messages name the type or id that lacks its
 * row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WestModel;
using Xunit;

namespace West.Tests
{
	/// <summary>
	/// The shipped economy data (Resources/GameEconomyData.json, copied next to the test assembly) and its lookups.
	/// </summary>
	public class EconomyDataTests
	{
		/// <summary>
		/// Asserting the asset first makes a missing file fail as a clear assertion instead of a
		/// null dereference on asset.text.
		/// </summary>
		static GameEconomyData Load()
		{
			TextAsset asset = Resources.Load("GameEconomyData") as TextAsset;
			Assert.NotNull(asset);
			return new MessageSerializer().DeserializeObject<GameEconomyData>(asset.text);
		}

		[Fact]
		public void ShippedFileLoads()
		{
			GameEconomyData ged = Load();
			Assert.NotEmpty(ged.BuildingData);
			Assert.NotEmpty(ged.CharacterData);
			Assert.NotEmpty(ged.CardData);
			Assert.NotEmpty(ged.PlayerLevelData);
			Assert.NotEmpty(ged.MapData.MapLevelData);
			Assert.True(ged.CarpenterStartingCount > 0);
			Assert.True(ged.PVPBattleTime > 0);
		}

		[Fact]
		public void EveryBuildingAndCharacterHasData()
		{
			GameEconomyData ged = Load();
			foreach (BuildingType type in Enum.GetValues(typeof(BuildingType)))
			{
				// None names no building and has no row, so it is skipped.
				if (type == BuildingType.None) continue;
				BuildingData data = ged.GetBuildingData(type);
				Assert.True(data != null, "building " + type);
				Assert.True(data.GetLevelData(1) != null, "building level 1 " + type);
			}
			// Each of these six types needs a max level of at least 3, two upgrades past level 1;
			// RailStation is held to exactly 2 just below.
			foreach (BuildingType type in new[] { BuildingType.Courthouse, BuildingType.Saloon, BuildingType.Fort, BuildingType.Camp, BuildingType.PonyExpress, BuildingType.ProspectorsCabin })
			{
				Assert.True(ged.GetBuildingData(type).MaxLevel >= 3, "two upgrades of " + type);
			}
			Assert.Equal(2, ged.GetBuildingData(BuildingType.RailStation).MaxLevel);
			Assert.True(ged.MapData.GetMaxLevel() > ged.GetBuildingData(BuildingType.PonyExpress).MaxLevel);

			CharacterType[] named = { CharacterType.Sheriff, CharacterType.Girl, CharacterType.Prospector, CharacterType.Shaman, CharacterType.Jim,
				CharacterType.Gunslinger, CharacterType.TinMan, CharacterType.FortyNiner, CharacterType.Wrangler, CharacterType.Bigfoot,
				CharacterType.GatlingGun, CharacterType.Mercenary, CharacterType.Ranger, CharacterType.Outlaw, CharacterType.Deputy,
				CharacterType.OutlawGuard, CharacterType.DynamiteLady, CharacterType.PinkertonAgent, CharacterType.BarrelRoller,
				CharacterType.Barrel, CharacterType.Bandit };
			foreach (CharacterType type in named)
			{
				Assert.True(ged.GetCharacterData(type) != null, "character " + type);
			}
			foreach (CharacterData data in ged.CharacterData)
			{
				// Outlaw guards are left out; every other guard must map to a building, as Sheriff
				// maps to SheriffBuilding below.
				if (data.IsGuard() && !data.IsOutlawGuard())
				{
					Assert.True(ged.GetBuildingForGuard(data.Type) != BuildingType.None, "guard building " + data.Type);
				}
			}
			Assert.Equal(BuildingType.SheriffBuilding, ged.GetBuildingForGuard(CharacterType.Sheriff));
		}

		[Fact]
		public void EveryNamedCardDeckBoosterAndAbilityHasData()
		{
			GameEconomyData ged = Load();
			CardName[] troops = { CardName.Gunslinger, CardName.TinMan, CardName.FortyNiner, CardName.Wrangler, CardName.Shaman,
				CardName.Ranger, CardName.Mercenary, CardName.GatlingGun, CardName.Bigfoot };
			foreach (CardName name in troops)
			{
				// Troop cards run ranks 1 to 5, and each rank needs a character level of the same
				// number: rank 3 Gunslinger needs Gunslinger level 3.
				for (int rank = 1; rank <= 5; rank++)
				{
					CardData card = ged.GetCardData(CardData.GetId(name, rank));
					Assert.True(card != null, "card " + name + " " + rank);
					Assert.True(ged.GetCharacterData(card.CharacterType).GetLevelData(rank) != null, "character level for " + card.Id);
				}
			}
			foreach (CardName name in new[] { CardName.JakobAmmann, CardName.GangOfBuckaroos, CardName.MrGoodyGoods, CardName.WealthyWilliam,
				CardName.CattleRaidTimer, CardName.GoldRushRaidTimer })
			{
				Assert.True(ged.GetCardData(CardData.GetId(name, 1)) != null, "card " + name);
			}
			// Agrees with the five ranks checked above.
			Assert.Equal(5, ged.GetMaxRank(CardName.Gunslinger, 1));

			foreach (DeckName name in new[] { DeckName.Basic, DeckName.Silver, DeckName.TrainPack1, DeckName.TrainPack2, DeckName.TrainPack3,
				DeckName.TrainPackGR1, DeckName.TrainPackGR2, DeckName.TrainPackGR3 })
			{
				Assert.True(ged.GetDeckData(name, 1) != null, "deck " + name);
			}
			// The second argument decides the result: Premium1 gives null for 1 but a deck for 2.
			Assert.Null(ged.GetDeckData(DeckName.Premium1, 1));
			Assert.NotNull(ged.GetDeckData(DeckName.Premium1, 2));
			Assert.NotNull(ged.GetDeckData(DeckName.Premium2, 3));

			foreach (BoosterType type in new[] { BoosterType.SilverPack, BoosterType.ExtraDraw, BoosterType.ExtraCard, BoosterType.SilverPackBundle,
				BoosterType.StarterBundle, BoosterType.StarterBundle2, BoosterType.TrickOrTreatBundle, BoosterType.XmasBundle })
			{
				Assert.True(ged.GetBoosterData(type) != null, "booster " + type);
			}
			foreach (BattleAbilityType type in new[] { BattleAbilityType.Rally, BattleAbilityType.Deployment })
			{
				Assert.True(ged.GetBattleAbilityData(type).MaxLevel >= 3, "ability " + type);
			}
			foreach (VegetationType type in Enum.GetValues(typeof(VegetationType)))
			{
				if (type != VegetationType.None) Assert.True(ged.GetVegetationData(type) != null, "vegetation " + type);
			}
			foreach (AchievementDefinition definition in ged.AchievementDefinitions)
			{
				// Type must name a class in WestModel, Params must parse to a positive integer,
				// and the lookup must return this very instance, so two definitions sharing an Id
				// would fail.
				Assert.True(typeof(GameEconomyData).Assembly.GetType("WestModel." + definition.Type) != null, "achievement " + definition.Type);
				Assert.True(int.TryParse(definition.Params, out int target) && target > 0, definition.Id);
				Assert.Same(definition, ged.GetAchievementDefinition(definition.Id));
			}
			Assert.NotNull(ged.GetInviteReward());
			Assert.True(ged.GetLatestNewsIssue() > 0);
			foreach (string id in ged.GetInAppPurchaseProductIdList())
			{
				Assert.NotNull(ged.GetInAppPurchaseProduct(id));
			}
		}

		[Fact]
		public void InitialPlayerGivesTheTutorialTown()
		{
			GameEconomyData ged = Load();
			InitialPlayerData initial = ged.InitialPlayerData;
			Assert.True(initial.Coins > 0 && initial.Goods > 0 && initial.Diamonds > 0);
			// ConvertAll keeps only the types so Contains can check that each of the eight
			// starting buildings is placed.
			List<BuildingType> types = initial.TownData.BuildingData.ConvertAll(b => b.Type);
			foreach (BuildingType type in new[] { BuildingType.Courthouse, BuildingType.Saloon, BuildingType.Camp, BuildingType.Fort,
				BuildingType.PonyExpress, BuildingType.ProspectorsCabin, BuildingType.RailStation, BuildingType.MedicineWagon })
			{
				Assert.Contains(type, types);
			}
			foreach (InitialBuildingData building in initial.TownData.BuildingData)
			{
				GridSize size = ged.GetBuildingData(building.Type).GridSize;
				// A building must fit the grid: one at x = 10 that is 3 wide needs GridWidth of at
				// least 13.
				Assert.True(building.GridPositionX >= 0 && building.GridPositionX + size.x <= initial.TownData.GridWidth, building.Type.ToString());
				Assert.True(building.GridPositionY >= 0 && building.GridPositionY + size.y <= initial.TownData.GridHeight, building.Type.ToString());
			}
			Assert.NotEmpty(initial.TownData.VegetationData);
			Assert.NotEmpty(ged.TownAreaData);
			Assert.Contains(initial.BattleAbilityData, a => a.Type == BattleAbilityType.Rally);
			Assert.Contains(initial.BattleAbilityData, a => a.Type == BattleAbilityType.Deployment);
			// Player levels must be dense from 1: asking for level n returns the row whose Level
			// is n, for every n up to the count.
			for (int level = 1; level <= ged.PlayerLevelData.Count; level++)
			{
				Assert.Equal(level, ged.GetPLayerLevelData(level).Level);
			}
		}

		[Fact]
		public void MapRaidSitesAndMissionsHaveTheirRows()
		{
			GameEconomyData ged = Load();
			foreach (string tutorialMission in new[] { "2F_RT_Routines", "1F_RT_Abandoned", "1P_RT_Riverside" })
			{
				// Missions are matched by stored file name, which carries the .txt suffix.
				Assert.Contains(ged.PVEMissionData, m => m.FileName == tutorialMission + ".txt");
			}
			foreach (MapTileType type in new[] { MapTileType.Farm, MapTileType.Prospector })
			{
				Assert.NotNull(ged.MapData.GetMapMissionData(type, 1));
				Assert.Contains(ged.PVEMissionData, m => m.Type == type);
			}
			int maxLevel = ged.PlayerLevelData.Count;
			// HigherEnemy of the top player level is the highest opponent level the data can ask
			// for, so that mission row must exist.
			Assert.NotNull(ged.MapData.GetMapMissionData(MapTileType.PlayerOpponent, ged.GetPLayerLevelData(maxLevel).HigherEnemy));
			Assert.Contains(ged.MapData.RailroadNodes, n => n.RaidSite && n.RewardType == LivestockType.Cow);
			Assert.Contains(ged.MapData.RailroadNodes, n => n.RaidSite && n.RewardType == LivestockType.Horse);
			Assert.NotNull(ged.MapData.GetDiamondSpawn(0));
			Assert.NotNull(ged.RailroadCostData.GetCostData(1));

			foreach (RaidSiteType type in new[] { RaidSiteType.CattleBattle, RaidSiteType.GoldRush })
			{
				// Daily event rewards start at level 0, while raid site rewards must exist for
				// every player level from 1 to the count, for both cows and horses.
				Assert.NotNull(ged.GetDailyEventRewardData(type).GetLevelData(0));
				Assert.NotNull(ged.GetRaidSiteData(type).GetDifficultyData(1));
				Assert.NotNull(ged.GetModuleDifficulty(type));
				for (int level = 1; level <= maxLevel; level++)
				{
					Assert.NotNull(ged.GetRaidSiteRewardData(type).GetLevelData(level, LivestockType.Cow));
					Assert.NotNull(ged.GetRaidSiteRewardData(type).GetLevelData(level, LivestockType.Horse));
				}
				Assert.Contains(ged.PVEMissionData, m => m.Type == MapTileType.RaidSite && m.RaidSiteType == type);
				Assert.Contains(ged.RaidSiteModuleData, m => m.RaidSiteType == type && m.Level == 0);
			}

			// Uses the real clock, so these event lookups depend on when the test runs; the latest
			// event's objective must have reward objectives.
			long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			PosseEventInfo latest = ged.PosseEventData.GetLatestEvent(now);
			Assert.NotNull(ged.PosseEventData.GetNextEvent(now));
			Assert.NotEmpty(ged.PosseEventRewardData.GetObjectivesByName(latest.Objective));
		}

		[Fact]
		public void EveryMissionAndModuleHasALayoutFile()
		{
			GameEconomyData ged = Load();
			MessageSerializer serializer = new MessageSerializer();
			foreach (PVEMission mission in ged.PVEMissionData)
			{
				// FileName must be the Id plus .txt; the layout is loaded by Id without the suffix
				// from Missions, and its own Id must match.
				Assert.Equal(mission.Id + ".txt", mission.FileName);
				TextAsset asset = Resources.Load("Missions/" + mission.Id) as TextAsset;
				Assert.True(asset != null, "mission layout " + mission.Id);
				Assert.Equal(mission.Id, serializer.DeserializeObject<RaidSiteModule>(asset.text).Id);
			}
			foreach (RaidSiteModuleData module in ged.RaidSiteModuleData)
			{
				Assert.Equal(module.Id + ".txt", module.FileName);
				TextAsset asset = Resources.Load("Modules/" + module.Id) as TextAsset;
				Assert.True(asset != null, "module layout " + module.Id);
				RaidSiteModule layout = serializer.DeserializeObject<RaidSiteModule>(asset.text);
				Assert.Equal(module.Id, layout.Id);
				// Module layouts must also place at least one building.
				Assert.NotEmpty(layout.Buildings);
			}
		}

		[Fact]
		public void ShortfallIsPricedAsConsumeCurrencyCommandDoes()
		{
			GameEconomyData ged = Load();
			// 0 ms costs 0 diamonds and 1 ms costs 1, and an hour costs more than ten minutes.
			Assert.Equal(0, ged.TimeToDiamonds(0));
			Assert.Equal(1, ged.TimeToDiamonds(1));
			Assert.True(ged.TimeToDiamonds(3600000) > ged.TimeToDiamonds(600000));
			// With no type given the conversion prices coins; the same amount of steel costs more
			// diamonds.
			Assert.Equal(ged.CurrencyToDiamonds(150), ged.CurrencyToDiamonds(150, CurrencyType.Coins));
			Assert.True(ged.CurrencyToDiamonds(100, CurrencyType.Steel) > ged.CurrencyToDiamonds(100));

			CurrencyModel coins = new CurrencyModel(CurrencyType.Coins) { Value = 50 };
			CurrencyModel goods = new CurrencyModel(CurrencyType.Goods) { Value = 0 };
			CurrencyModel steel = new CurrencyModel(CurrencyType.Steel) { Value = 5 };
			CurrencyModel diamonds = new CurrencyModel(CurrencyType.Diamonds) { Value = 1000 };
			// Each shortfall is the target less the amount held, floored at 0: coins 200 - 50 =
			// 150, goods 100 - 0 = 100, steel 20 - 5 = 15.
			int coinCost = Math.Max(200 - coins.Value, 0), goodCost = Math.Max(100 - goods.Value, 0), steelCost = Math.Max(20 - steel.Value, 0);
			int price = ged.CurrencyToDiamonds(coinCost) + ged.CurrencyToDiamonds(goodCost) + ged.CurrencyToDiamonds(steelCost, CurrencyType.Steel);
			Assert.True(price > 0);

			// On success the diamonds pay the combined price and each currency is topped up to
			// exactly its target.
			Assert.Equal(DrillModelResult.OK, ged.GetCurrencyWithDiamonds(coinCost, goodCost, steelCost, coins, goods, steel, diamonds));
			Assert.Equal(1000 - price, diamonds.Value);
			Assert.Equal(200, coins.Value);
			Assert.Equal(100, goods.Value);
			Assert.Equal(20, steel.Value);

			// One diamond short must give NotEnoughCurrency and leave the balance at price - 1.
			diamonds.Value = price - 1;
			Assert.Equal(DrillModelResult.NotEnoughCurrency, ged.GetCurrencyWithDiamonds(coinCost, goodCost, steelCost, coins, goods, steel, diamonds));
			Assert.Equal(price - 1, diamonds.Value);
		}

		[Fact]
		public void GetTypeEnumReadsBuildingAndCharacterNamesFromOneList()
		{
			GameEconomyData ged = Load();
			ModuleDifficulty difficulty = ged.GetModuleDifficulty(RaidSiteType.GoldRush);
			List<string> units = new List<string>(difficulty.UnitTypes);
			Assert.Contains("OilDerrick", units);
			Assert.Contains("Outlaw", units);

			// GetTypeEnum parses into the requested enum and returns None for a name that enum
			// lacks. This lets one UnitTypes list hold both building and character names.
			Assert.Equal(BuildingType.OilDerrick, GameEconomyData.GetTypeEnum<BuildingType>("OilDerrick"));
			Assert.Equal(CharacterType.None, GameEconomyData.GetTypeEnum<CharacterType>("OilDerrick"));
			Assert.Equal(CharacterType.Outlaw, GameEconomyData.GetTypeEnum<CharacterType>("Outlaw"));
			Assert.Equal(BuildingType.None, GameEconomyData.GetTypeEnum<BuildingType>("Outlaw"));

			int playerLevel = 2;
			// DifficultyData is indexed from 0 while player levels start at 1, so level 2 reads
			// entry 1.
			string moduleId = difficulty.DifficultyData[playerLevel - 1].ModuleIds[0];
			int[] levels = difficulty.GetDifficultyData(playerLevel).Levels;
			// Levels lines up with UnitTypes by position: each unit's level is the entry at that
			// unit's index in the list.
			Assert.Equal(levels[units.IndexOf("OilDerrick")], difficulty.GetLevel(playerLevel, moduleId, BuildingType.OilDerrick));
			Assert.Equal(levels[units.IndexOf("Outlaw")], difficulty.GetLevel(playerLevel, moduleId, CharacterType.Outlaw));
			// The test expects 0 for a unit it treats as absent from the list, here Saloon.
			Assert.Equal(0, difficulty.GetLevel(playerLevel, moduleId, BuildingType.Saloon));
		}
	}
}
