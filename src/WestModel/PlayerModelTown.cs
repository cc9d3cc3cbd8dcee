namespace WestModel
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json;

	/// <summary>
	/// The player's town rules: buying buildings, housing and deployment, battle abilities,
	/// boosters and purchases.
	/// </summary>
	public partial class PlayerModel
	{
		[JsonProperty]
		public Dictionary<int, int> BoughtIAPs { get; protected set; }

		public int GetBuildCostCoins(BuildingType type)
		{
			return GameEconomyData.GetBuildingData(type).GetLevelData(1).CostCoins;
		}

		public int GetBuildCostGoods(BuildingType type)
		{
			return GameEconomyData.GetBuildingData(type).GetLevelData(1).CostGoods;
		}

		public int GetBuildCostSteel(BuildingType type)
		{
			return GameEconomyData.GetBuildingData(type).GetLevelData(1).CostSteel;
		}

		/// <summary>
		/// The courthouse level allows a number of each building, plus those added by combine
		/// cards. A new building needs a free carpenter and its level 1 cost.
		/// </summary>
		public DrillModelResult CanBuyBuilding(BuildingType type)
		{
			BuildingData data = GameEconomyData.GetBuildingData(type);
			if (data == null)
			{
				return DrillModelResult.InvalidType;
			}

			int allowed = GameEconomyData.BuildingDependencyData.GetLevelData(Town.GetBuildingDependencyLevel()).GetBuildingAmount(type);
			for (int i = 0; ExtraBuildings != null && i < ExtraBuildings.Count; i++)
			{
				if (ExtraBuildings[i] == type)
				{
					allowed++;
				}
			}
			if (Town.GetBuildingAmount(type) >= allowed)
			{
				return DrillModelResult.AlreadyMaxAmount;
			}

			if (Town.NumFreeCarpenters == 0)
			{
				return DrillModelResult.NoFreeCarpenters;
			}

			BuildingLevelData levelData = data.GetLevelData(1);
			if (Coins.Value < levelData.CostCoins || Goods.Value < levelData.CostGoods || Steel.Value < levelData.CostSteel)
			{
				return DrillModelResult.NotEnoughCurrency;
			}
			return DrillModelResult.OK;
		}

		/// <summary>
		/// Places a level 1 building and starts its build, which takes the cost. A building whose
		/// guard was migrated comes back at the guard's level, free and at once.
		/// </summary>
		public DrillModelResult BuyBuilding(BuildingType type, GridPosition position)
		{
			BuildingData data = GameEconomyData.GetBuildingData(type);
			if (data == null)
			{
				return DrillModelResult.InvalidType;
			}

			bool migrated = data.Guard != CharacterType.None && GetMigratedGuardAmount(data.Guard) > 0;
			int level = migrated ? GetMigratedGuardLevel(data.Guard) : 1;
			if (!migrated)
			{
				DrillModelResult canBuy = CanBuyBuilding(type);
				if (canBuy != DrillModelResult.OK)
				{
					return canBuy;
				}
			}

			BuildingModel building = Town.SpawnBuilding(type, level, position);
			DrillModelResult result = building.StartBuild(level, migrated);
			if (result != DrillModelResult.OK)
			{
				Town.Buildings.Remove(building);
				return result;
			}

			if (migrated)
			{
				for (int i = 0; i < MigratedGuards.Count; i++)
				{
					if (MigratedGuards[i].Guard == data.Guard)
					{
						MigratedGuards.RemoveAt(i);
						break;
					}
				}
			}
			return DrillModelResult.OK;
		}

		/// <summary>
		/// Lets one more building of this type be bought (combine cards).
		/// </summary>
		public void AddExtraBuilding(BuildingType type)
		{
			if (ExtraBuildings == null)
			{
				ExtraBuildings = new List<BuildingType>();
			}
			ExtraBuildings.Add(type);
			NotifyChange("extrabuilding", type);
		}

		/// <summary>
		/// The highest level among the town's buildings of this type, 0 without one.
		/// </summary>
		public int GetBuildingLevel(BuildingType type)
		{
			int level = 0;
			for (int i = 0; i < Town.Buildings.Count; i++)
			{
				if (Town.Buildings[i].Type == type)
				{
					level = Math.Max(level, Town.Buildings[i].Level);
				}
			}
			return level;
		}

		/// <summary>
		/// Room for troops: the HousingSpace of every finished building.
		/// </summary>
		public int GetHousingSpace()
		{
			int space = 0;
			for (int i = 0; i < Town.Buildings.Count; i++)
			{
				BuildingModel building = Town.Buildings[i];
				if (building.Completed)
				{
					space += building.LevelData.HousingSpace;
				}
			}
			return space;
		}

		/// <summary>
		/// The Deployment battle ability's amount.
		/// </summary>
		public int GetMaxDeploymentPoints()
		{
			BattleAbilityModel deployment = GetBattleAbility(BattleAbilityType.Deployment);
			return deployment != null ? deployment.Amount : 0;
		}

		public int GetMigratedGuardAmount(CharacterType guard)
		{
			int amount = 0;
			for (int i = 0; MigratedGuards != null && i < MigratedGuards.Count; i++)
			{
				if (MigratedGuards[i].Guard == guard)
				{
					amount++;
				}
			}
			return amount;
		}

		public int GetMigratedGuardLevel(CharacterType guard)
		{
			for (int i = 0; MigratedGuards != null && i < MigratedGuards.Count; i++)
			{
				if (MigratedGuards[i].Guard == guard)
				{
					return MigratedGuards[i].Level;
				}
			}
			return 0;
		}

		public bool IsVanityItemUnlocked(BuildingType type)
		{
			return VanityItemsUnlocked != null && VanityItemsUnlocked.Contains(type);
		}

		public void AddBattleAbility(BattleAbilityType type, int level)
		{
			BattleAbilityModel ability = new BattleAbilityModel(type, level);
			ability.SetManager(Manager);
			ability.Initialize();
			BattleAbilities.Add(ability);
			if (started)
			{
				ability.Changed += OnPartChange;
				ability.Start();
			}
			NotifyChange("newAbility", ability);
		}

		public BattleAbilityModel GetBattleAbility(BattleAbilityType type)
		{
			for (int i = 0; BattleAbilities != null && i < BattleAbilities.Count; i++)
			{
				if (BattleAbilities[i].Type == type)
				{
					return BattleAbilities[i];
				}
			}
			return null;
		}

		public int GetBattleAbilityId(BattleAbilityModel ability)
		{
			return BattleAbilities.IndexOf(ability);
		}

		public BattleAbilityModel GetBattleAbilityUpgrading()
		{
			for (int i = 0; BattleAbilities != null && i < BattleAbilities.Count; i++)
			{
				if (BattleAbilities[i].IsUpgrading)
				{
					return BattleAbilities[i];
				}
			}
			return null;
		}

		public bool IsBattleAbilityUpgrading()
		{
			return GetBattleAbilityUpgrading() != null;
		}

		/// <summary>
		/// True when the ability may go up a level now and the player can pay for it.
		/// </summary>
		public bool CanUgradeBattleAbility(BattleAbilityType type)
		{
			BattleAbilityModel ability = GetBattleAbility(type);
			return ability != null && ability.CanUpgrade() == DrillModelResult.OK &&
				Coins.Value >= ability.UpgradeCostCoins && Goods.Value >= ability.UpgradeCostGoods;
		}

		public bool HasBooster(BoosterType type)
		{
			return BoughtBoosters != null && BoughtBoosters.Contains(type);
		}

		/// <summary>
		/// The silver pack booster is offered when the saloon's level has a silver deck.
		/// </summary>
		public bool IsSilverPackAvailable()
		{
			BuildingModel saloon = Town.GetBuilding(BuildingType.Saloon);
			return saloon != null && GameEconomyData.GetDeckData(DeckName.Silver, saloon.Level) != null;
		}

		/// <summary>
		/// Boosters are bought once, for their price in diamonds.
		/// </summary>
		public DrillModelResult BuyBooster(BoosterType type)
		{
			if (HasBooster(type))
			{
				return DrillModelResult.AlreadyMaxAmount;
			}
			BoosterData data = GameEconomyData.GetBoosterData(type);
			if (data == null)
			{
				return DrillModelResult.InvalidType;
			}
			if (Diamonds.Value < data.Price)
			{
				return DrillModelResult.NotEnoughCurrency;
			}
			Diamonds.Subtract(data.Price);
			AddBooster(type);
			return DrillModelResult.OK;
		}

		protected void AddBooster(BoosterType type)
		{
			if (BoughtBoosters == null)
			{
				BoughtBoosters = new List<BoosterType>();
			}
			BoughtBoosters.Add(type);
			Recruit.EnableBooster(type);
			NotifyChange("boosters", type);
		}

		/// <summary>
		/// Gives what the validated purchase bought: its currency (as bought), currency fills,
		/// a booster or a card; counts the purchase for its schedule.
		/// </summary>
		public DrillModelResult BuyDiamonds(IAPPurchase purchase)
		{
			InAppPurchaseProduct product = GameEconomyData.GetInAppPurchaseProduct(purchase.Transaction.ProductIdentifier);
			if (product == null)
			{
				return DrillModelResult.InvalidType;
			}

			int count = Math.Max(purchase.Transaction.Quantity, 1);
			for (int n = 0; n < count; n++)
			{
				CurrencyModel currency = GetCurrency(product.Type);
				if (currency != null && product.Quantity > 0)
				{
					currency.AddBought(product.Quantity, true);
				}
				if (product.FillCoins)
				{
					Fill(Coins);
				}
				if (product.FillGoods)
				{
					Fill(Goods);
				}
				if (product.FillSteel)
				{
					Fill(Steel);
				}
				if (product.BoosterType != BoosterType.None && !HasBooster(product.BoosterType))
				{
					AddBooster(product.BoosterType);
				}
				if (product.CardName != CardName.None)
				{
					Troops.AddBoughtCard(CardData.GetId(product.CardName, product.CardRank));
				}
			}

			Statistics.SpendUSD += product.PriceUSD * count;
			if (purchase.ScheduleId != 0)
			{
				if (BoughtIAPs == null)
				{
					BoughtIAPs = new Dictionary<int, int>();
				}
				BoughtIAPs[purchase.ScheduleId] = GetBoughtIAPAmount(purchase.ScheduleId) + count;
			}
			NotifyChange("currency");
			return DrillModelResult.OK;
		}

		public int GetBoughtIAPAmount(int scheduleId)
		{
			int amount = 0;
			if (BoughtIAPs != null)
			{
				BoughtIAPs.TryGetValue(scheduleId, out amount);
			}
			return amount;
		}

		protected void Fill(CurrencyModel currency)
		{
			int missing = currency.Max - currency.Value;
			if (missing > 0)
			{
				currency.AddBought(missing, true);
			}
		}
	}
}
