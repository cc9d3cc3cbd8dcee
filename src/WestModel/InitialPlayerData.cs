/*
 * Describes a starting player: name, currency balances, a town layout and starting battle ability
 * levels. The town holds grid size, counts, and lists of buildings and vegetation, each placed by
 * float grid coordinates with a type and level.
 */
using System;
using System.Collections.Generic;

namespace WestModel
{
	public class InitialPlayerData
	{
		public string Name { get; set; }
		public int Coins { get; set; }
		public int Goods { get; set; }
		public int Diamonds { get; set; }
		public InitialTownData TownData { get; set; }
		public List<InitialBattleAbilityData> BattleAbilityData { get; set; }

        /// <summary>
        /// Starts with an empty ability list, so entries can be added without a null check.
        /// </summary>
        public InitialPlayerData()
        {
            BattleAbilityData = new List<InitialBattleAbilityData>();
        }
	}

	public class InitialTownData
	{
		public int GridWidth { get; set; }
		public int GridHeight { get; set; }
		public int NumCharacters { get; set; }
		public int NumVegetations { get; set; }
		public List<InitialBuildingData> BuildingData { get; set; }
		public List<InitialVegetationData> VegetationData { get; set; }

		/// <summary>
		/// Only the building list is created here; VegetationData keeps its default until assigned.
		/// </summary>
		public InitialTownData()
		{
			BuildingData = new List<InitialBuildingData>();
		}
	}

	public class InitialBuildingData
	{
		public BuildingType Type { get; set; }
		public int Level { get; set; }
		public float GridPositionX { get; set; }
		public float GridPositionY { get; set; }
	}

	public class InitialVegetationData
	{
		public VegetationType Type { get; set; }
		public int Level { get; set; }
		public float GridPositionX { get; set; }
		public float GridPositionY { get; set; }
		public CurrencyType CostType { get; set; }
		public int Cost { get; set; }
		public CurrencyType BonusType { get; set; }
		public int Bonus { get; set; }
	}

	public class InitialBattleAbilityData
	{
		public BattleAbilityType Type { get; set; }
		public int Level { get; set; }
	}
}
