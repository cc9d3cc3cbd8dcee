/*
 * Holds the outcome of one raid as filled by RaidLogic.EndRaid, along with counting helpers over
 * its troop and building lists. Init zeroes the counters, marks the result new and gives it a
 * fresh Guid, but leaves the lists null, so the counting methods need them assigned first. The
 * count and type helpers scan lists of enum values, and the type helpers return distinct values in
 * first-seen order.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WestModel
{
	public class RaidResultData
	{
		public string Guid;
		public string ReplayGuid;
		public bool IsRevenge;
		public bool CanRevenge;
		public long RaidTargetStartTime;
		public long RaidTargetEndTime;
		public string AttackerHashedId;
		public string AttackerName;
		public int AttackerLevel;
		public int AttackerScore;
		public int AttackerCourthouseLevel;
		public int AttackerDeploymentPoints;
		public string DefenderName;
		public int DefenderLevel;
		public int DefenderScore;
		public int DefenderCourthouseLevel;
		
		public bool AttackerWon;
		public bool DeployedTroops;
		public List<BuildingType> DestroyedBuildings;
		public List<CharacterType> KilledTroops;
		public List<CharacterType> UsedTroops;
		/// <summary>
		/// JsonIgnore keeps Newtonsoft from writing this map, so a deserialized result has it null
		/// and GetDetailedUsedTroopAmount would need it set again.
		/// </summary>
		[JsonIgnore]
		public Dictionary<CharacterType, Dictionary<int, int>> DetailedUsedTroops;
		public List<CharacterType> InjuredTroops;
		public int DmgDone;
		public int DmgBuildings;
		public int DmgTroops;
		public int DmgReceived;
		public int Score;
		public int BonusScore;
		public int BonusScoreLost;
		
		public int AttackerBonusGoods;
		public int AttackerBonusCoins;
		public int AttackerBonusSteel;
		public LivestockType AttackerCattleBonusType;
		public int AttackerCattleBonusAmount;
		public int BonusGoodsPerHour;
		public int BonusCoinsPerHour;
		public int BonusDrawTime;

		public int DefenderLostGoods;
		public int DefenderLostCoins;
		public int DefenderLostSteel;
		
		public MapTileType Target;
		public bool IsNew;
		public bool IsRecovered;
		public bool IsPVE;
		public bool CardMission;
		public bool ShieldActive;
		public int TrackingId;
		/// <summary>
		/// Paired with BonusDiamondsForDefence, the capped amount set by
		/// RaidLogic.SetDefenceReward.
		/// </summary>
		public bool DefenceDiamondsClaimed;
		public int BonusDiamondsForDefence;

		public RaidResultData ()
		{
		}
		
		/// <summary>
		/// Each call creates a new Guid, so re-initialising gives the result a new identity.
		/// </summary>
		public void Init()
		{
			this.DmgDone = 0;
			this.DmgBuildings = 0;
			this.DmgTroops = 0;
			this.DmgReceived = 0;
			this.Score = 0;
			this.BonusScore = 0;
			this.BonusScoreLost = 0;
			this.AttackerBonusGoods = 0;
			this.AttackerBonusCoins = 0;
			this.AttackerBonusSteel = 0;
			this.BonusGoodsPerHour = 0;
			this.BonusCoinsPerHour = 0;
			this.BonusDrawTime = 0;
			this.DefenderLostGoods = 0;
			this.DefenderLostCoins = 0;
			this.IsNew = true;
			this.IsPVE = false;
			Guid = System.Guid.NewGuid().ToString();
		}

		public int GetKilledTroopAmount ()
		{
			return this.KilledTroops.Count;
		}

		public int GetKilledTroopAmount (CharacterType type)
		{
			int amount = 0;

			for (int i = 0; i < this.KilledTroops.Count; i++)
			{
				if (this.KilledTroops[i] == type)
				{
					amount += 1;
				}
			}

			return amount;
		}
		
		/// <summary>
		/// Contains makes this quadratic in list length. Example: [A, B, A] gives [A, B].
		/// </summary>
		public List<CharacterType> GetKilledTroopTypes ()
		{
			List<CharacterType> types = new List<CharacterType>();
			
			for (int i = 0; i < this.KilledTroops.Count; i++)
			{
				if (!types.Contains(this.KilledTroops[i]))
				{
					types.Add(this.KilledTroops[i]);
				}
			}
			
			return types;
		}
		
		public int GetUsedTroopAmount ()
		{
			return this.UsedTroops.Count;
		}

		public List<CharacterType> GetUsedTroopTypes ()
		{
			List<CharacterType> types = new List<CharacterType>();
			
			for (int i = 0; i < this.UsedTroops.Count; i++)
			{
				if (!types.Contains(this.UsedTroops[i]))
				{
					types.Add(this.UsedTroops[i]);
				}
			}
			
			return types;
		}

		public int GetUsedTroopAmount (CharacterType type)
		{
			int amount = 0;

			for (int i = 0; i < this.UsedTroops.Count; i++)
			{
				if (this.UsedTroops[i] == type)
				{
					amount += 1;
				}
			}

			return amount;
		}

		/// <summary>
		/// Returns 0 when either the type or the level is absent. The initial dictionary is
		/// replaced by the TryGetValue output.
		/// </summary>
		public int GetDetailedUsedTroopAmount (CharacterType type, int level)
		{
			Dictionary<int, int> matchingTypes = new Dictionary<int, int>();
			if (!this.DetailedUsedTroops.TryGetValue (type, out matchingTypes))
			{
				// No characters of the correct type
				return 0;
			}
			
			int amount = 0;
			matchingTypes.TryGetValue (level, out amount);
			
			return amount;
		}

		/// <summary>
		/// Because the comparison is strict, ties keep the type seen first. Example: used [A, B, A,
		/// B] gives A. Returns None when the list is empty or only the excluded type was used.
		/// </summary>
		public CharacterType GetMostUsedTroop (CharacterType exclude)
		{
			var usedTroops = GetUsedTroopTypes ();
			int maxValue = 0;
			CharacterType mostUsedCharacter = CharacterType.None;				

			for (int i = 0; i < usedTroops.Count; i++)
			{
				int value = GetUsedTroopAmount (usedTroops[i]);
				if (value > maxValue && usedTroops[i] != exclude)
				{
					maxValue = value;
					mostUsedCharacter = usedTroops[i];
				}
			}
	
			return mostUsedCharacter;
		}

		public int GetInjuredTroopAmount()
		{
			return this.InjuredTroops.Count;
		}

		public List<CharacterType> GetInjuredTroopTypes ()
		{
			List<CharacterType> types = new List<CharacterType>();
			
			for (int i = 0; i < this.InjuredTroops.Count; i++)
			{
				if (!types.Contains(this.InjuredTroops[i]))
				{
					types.Add(this.InjuredTroops[i]);
				}
			}
			
			return types;
		}

		public int GetInjuredTroopAmount (CharacterType type)
		{
			int amount = 0;

			for (int i = 0; i < this.InjuredTroops.Count; i++)
			{
				if (this.InjuredTroops[i] == type)
				{
					amount += 1;
				}
			}

			return amount;
		}
		
		public int GetDestroyedBuildingAmount()
		{
			return this.DestroyedBuildings.Count;
		}
		
		public int GetDestroyedBuildingAmount (BuildingType type)
		{
			int amount = 0;
			
			for (int i = 0; i < this.DestroyedBuildings.Count; i++)
			{
				if (this.DestroyedBuildings[i] == type)
				{
					amount += 1;
				}
			}
			
			return amount;
		}
	}
}
