/*
 * Runs one raid of the manager's player (Attacker) against the visited player (Defender).
 * StartRaid resets per-raid state, marks both towns as in a raid, listens to the defender town for
 * attacker deployments, snapshots battle ability counts and pacifies the defender's characters and
 * guards. During the raid, AddBattleAction logs timed commands, while UseBattleAbility and
 * EarnBattleAbilities adjust the remaining counts. EndRaid reconciles the client's reported
 * result, tallies damage, kills and troop use into a RaidResultData and applies injuries. For PVP
 * it also works out the shield, the defender's loot loss and a saved replay. StartRaid must run
 * first, because the action list and ability counts are created there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WestModel
{
	/// <summary>
	/// Keeps level alongside type so each injured troop can be marked injured and priced by its
	/// card, whose key is built as Type_Level.
	/// </summary>
	public class InjuredTroop
	{
		public CharacterType Type;
		public int Level;
		
		public InjuredTroop(CharacterType type, int level)
		{
			Type = type;
			Level = level;
		}
	}
	
	public class RaidLogic
	{
		public RaidResultData ResultData;
		
		/// <summary>
		/// Set to Manager.Time in StartRaid, the same value as RaidStartTickTime.
		/// </summary>
		public long RaidStartTime;
		
		/// <summary>
		/// The defender's LifeTime at the start of the raid. EndRaid copies it with the end
		/// LifeTime into the result.
		/// </summary>
		public long RaidTargetStartTime;
		
		/// <summary>
		/// Null until StartRaid creates it, so AddBattleAction needs StartRaid to have run.
		/// </summary>
		protected List<BattleAction> battleActions;
		
		/// <summary>
		/// Sequence number given to the next action. It restarts at 0 in each StartRaid.
		/// </summary>
		protected int actionNumber;
		
		protected DrillModelManager Manager;
		
		protected PlayerModel Attacker;
		
		protected PlayerModel Defender;
		
		/// <summary>
		/// Set by OnTownChange when an attacker character appears. If it is still false at EndRaid,
		/// no win/loss stats, loot or replay are produced.
		/// </summary>
		protected bool deployedTroops = false;
		
		/// <summary>
		/// Defender town state handed to StartRaid, copied into the replay with
		/// attackTargetStartTickTime.
		/// </summary>
		protected string attackTargetStartStateJson;
		
		protected long attackTargetStartTickTime;
		
		/// <summary>
		/// Remaining uses per ability type. The Deployment type is never added, so its lookups
		/// report -1.
		/// </summary>
		private Dictionary<BattleAbilityType, int> battleAbilitiesLeft;
		
		/// <summary>
		/// Fraction of each defender currency that can be lost in one raid. For example, 1000 coins
		/// caps the loss at 300.
		/// </summary>
		public static float MaxLootAmount = 0.3f;
		
		/// <summary>
		/// Attacker and Defender are captured once here. A later change of manager.Player or
		/// VisitManager.Player does not reach this instance.
		/// </summary>
		public RaidLogic (DrillModelManager manager)
		{
			this.Manager = manager;
			this.Attacker = manager.Player;
			this.Defender = manager.VisitManager.Player;
		}

		/// <summary>
		/// Tick time at StartRaid. Action times such as the EndRaid marker are offsets from it, and
		/// the replay length check subtracts it.
		/// </summary>
		public long RaidStartTickTime { get; protected set; }
		
		public ClientResult ClientResult { get; set; }

		/// <summary>
		/// Used in place of the server-side InjuredTroops only when DesyncDetected is also true.
		/// </summary>
		public List<InjuredTroop> ClientInjuredTroops { get; set; }
		
		public bool DesyncDetected { get; set; }
		
		public List<InjuredTroop> InjuredTroops { get; set; }
		
		/// <summary>
		/// Returns -1 for any type not loaded at StartRaid, including Deployment.
		/// </summary>
		public int GetBattleAbilityAmountLeft (BattleAbilityType type)
		{
			int amount;
			if (this.battleAbilitiesLeft.TryGetValue (type, out amount))
			{
				return amount;
			}
			
			return -1;
		}
		
		/// <summary>
		/// Only the Rally count grows, by the destroyed building's RallyFlagReward. If the attacker
		/// had no Rally ability, nothing is earned.
		/// </summary>
		public void EarnBattleAbilities (BuildingModel destroyedModel)
		{
			if (battleAbilitiesLeft.ContainsKey(BattleAbilityType.Rally))
			{
				battleAbilitiesLeft[BattleAbilityType.Rally] += destroyedModel.LevelData.RallyFlagReward;
			}
		}
		
		/// <summary>
		/// Examples: a count of 1 becomes 0 and returns true; a count of 0 would become -1, so it
		/// returns false. An absent type gives -1 - 1 = -2, so the indexer is never reached for a
		/// missing key.
		/// </summary>
		public bool UseBattleAbility (BattleAbilityType type)
		{
			int amountLeft = GetBattleAbilityAmountLeft (type);
			int newAmount = amountLeft - 1;
			if (newAmount < 0)
			{
				return false;
			}
			
			this.battleAbilitiesLeft[type] -= 1;
			
			return true;
		}
		
		/// <summary>
		/// deltaTime is only stored, as attackTargetStartTickTime for the replay.
		/// </summary>
		public void StartRaid (string dictionaryJSON, long deltaTime)
		{
			this.Manager.Debug.Log ("RaidLogic.StartRaid");
			this.actionNumber = 0;
			this.deployedTroops = false;
			this.battleActions = new List<BattleAction>();
			this.attackTargetStartStateJson = dictionaryJSON;
			this.attackTargetStartTickTime = deltaTime;
			this.RaidStartTickTime = this.Manager.Time;
			
			// Both the usable and the reserved points start full, and every card is unreserved.
			Attacker.Troops.DeploymentPoints = Attacker.GetMaxDeploymentPoints();
			Attacker.Troops.ReservedDeploymentPoints = Attacker.GetMaxDeploymentPoints();

			for (int i = 0; i < Attacker.Troops.Cards.Count; i++)
			{
				Attacker.Troops.Cards[i].Reserved = false;
			}

			Attacker.Town.InRaid = true;
			Defender.Town.InRaid = true;
			
			// EndRaid removes this handler, so each StartRaid needs a matching EndRaid to avoid
			// handling each change twice.
			Defender.Town.Changed += new BaseModel.ModelChangeEventHandler (OnTownChange);
			
			RaidStartTime = Manager.Time;
			RaidTargetStartTime = Defender.LifeTime;

			// The dictionary is created once and then cleared and refilled on every raid.
			if (battleAbilitiesLeft == null)
			{
				battleAbilitiesLeft = new Dictionary<BattleAbilityType, int> ();
			}
			
			this.battleAbilitiesLeft.Clear ();
			for (int i = 0; i < Attacker.BattleAbilities.Count; i++)
			{
				if (Attacker.BattleAbilities[i].Type != BattleAbilityType.Deployment)
				{
					// Dictionary.Add throws on a repeated key, so each non-Deployment ability type
					// may appear only once in Attacker.BattleAbilities.
					this.battleAbilitiesLeft.Add (Attacker.BattleAbilities[i].Type, Attacker.BattleAbilities[i].Amount);
				}
			}
			
			PacifyTroops ();
		}
		
		/// <summary>
		/// Example: the first action after StartRaid gets number 0 and the next gets 1.
		/// </summary>
		public void AddBattleAction (long actionTime, BattleAction.BattleActionType commandType, UseBattleActionCommand useBattleActionCommand, DeployTroopsCommand deployTroopsCommand )
		{
			battleActions.Add (new BattleAction{ BattleActionTime = actionTime, BattleActionNumber = actionNumber, CommandType = commandType, UseBattleActionCommand = useBattleActionCommand, DeployTroopsCommand = deployTroopsCommand});
		
			actionNumber++;
		}

		/// <summary>
		/// EndRaid rebuilds InjuredTroops before calling this. The client's list replaces it only
		/// when a desync was flagged.
		/// </summary>
		protected void SetInjuredTroops ()
		{			
			if ((ClientInjuredTroops != null) && DesyncDetected)
			{
				// Use the injured troops detected by the client when client won/lost
				Manager.Debug.LogWarning ("RaidLogic.SetInjuredTroops " + ClientInjuredTroops.Count + " injured from client instead of " + InjuredTroops.Count);
				InjuredTroops = ClientInjuredTroops;
			}

			// Set troops to injured
			for (int i = 0; i < this.InjuredTroops.Count; i++)
			{
				this.Attacker.Troops.SetInjured (this.InjuredTroops[i].Type, this.InjuredTroops[i].Level);
			}		
		}
		
		/// <summary>
		/// Sums the DeploymentCost of the injured attacker troops and converts it to diamonds,
		/// capped at BonusDiamondsForDefenceCap. EndRaid calls it before SetInjuredTroops, so it
		/// prices the server-computed list, not the client's.
		/// </summary>
		protected void SetDefenceReward (RaidResultData resultData)
		{
			int sum = 0;
			for (int i = 0; i < (InjuredTroops == null ? 0 : InjuredTroops.Count); i++)
			{
				var cardData = this.Manager.GameEconomyData.GetCardData (InjuredTroops[i].Type + "_" + InjuredTroops[i].Level);
				sum += cardData.DeploymentCost;
			}

			int bonusDiamonds = this.Manager.GameEconomyData.BattlePointsToDiamonds (sum);
			resultData.BonusDiamondsForDefence = Math.Min (bonusDiamonds, this.Manager.GameEconomyData.BonusDiamondsForDefenceCap);
		}
		
		/// <summary>
		/// Won with targets still standing destroys every building, but only on desync. Lost with
		/// all targets down sets the first target building to 1 HP, so EndRaid's tally sees a
		/// standing building. The Lost branch requires TargetBuildings to be non-empty.
		/// </summary>
		protected void CheckClientResult ()
		{
			if (this.ClientResult == ClientResult.Won)
			{
				if (!Defender.Town.IsTargetDestroyed ())
				{
					Manager.Debug.LogWarning ("RaidLogic.CheckClientResult client won, desync " + DesyncDetected + ", time " + (Manager.Time - this.RaidStartTickTime));
					if (DesyncDetected)
					{
						// Destroy all remaining buildings
						Defender.Town.DestroyBuildings ();
					}
				}
			}
			else if (this.ClientResult == ClientResult.Lost)
			{
				if (Defender.Town.IsTargetDestroyed ())
				{
					Manager.Debug.LogWarning ("RaidLogic.CheckClientResult client lost, desync " + DesyncDetected + ", time " + (Manager.Time - this.RaidStartTickTime));

					// Heal one of the buildings by 1 HP
					BuildingModel building = Defender.Town.TargetBuildings[0];
					building.SetHitPoints (1);
				}
			}
		}

		/// <summary>
		/// CheckClientResult runs first so its building HP changes are included in the tally below.
		/// </summary>
		public BaseModel.SaveType EndRaid ()
		{
			CheckClientResult ();
			
			Attacker.Town.InRaid = false;
			Defender.Town.InRaid = false;
			Manager.Debug.Log ("RaidLogic.EndRaid");
			
			Defender.Town.Changed -= OnTownChange;

			RaidResultData resultData = new RaidResultData ();
			resultData.Init ();
			resultData.RaidTargetStartTime = RaidTargetStartTime;
			resultData.RaidTargetEndTime = Defender.LifeTime;
			resultData.DeployedTroops = deployedTroops;
			// Starts true and is cleared by any non-road building left with HP above 0. Example:
			// HP 0, 0, 5 gives false.
			resultData.AttackerWon = true;
			resultData.DestroyedBuildings = new List<BuildingType> ();
			
			for (int i = 0; i < Defender.Town.Buildings.Count; i++)
			{
				BuildingModel building = Defender.Town.Buildings[i];
				if (building.Type == BuildingType.Road)
				{
					continue;
				}
				
				if (building.HitPoints > 0)
				{
					resultData.AttackerWon = false;
				}
				else
				{
					resultData.DestroyedBuildings.Add (building.Type);
				}
				// A building with max 100 and HP 40 adds 60 to both DmgBuildings and DmgDone.
				// Roads add nothing.
				resultData.DmgBuildings += building.MaxHitPoints - building.HitPoints;
				resultData.DmgDone += building.MaxHitPoints - building.HitPoints;
			}
			
			resultData.KilledTroops = new List<CharacterType> ();
			resultData.UsedTroops = new List<CharacterType> ();
			resultData.DetailedUsedTroops = new Dictionary<CharacterType, Dictionary<int, int>> ();
			resultData.InjuredTroops = new List<CharacterType> ();
			this.InjuredTroops = new List<InjuredTroop> ();
			
			for (int i = 0; i < Defender.Town.Characters.Count; i++)
			{
				CharacterModel character = Defender.Town.Characters[i];
				// Defender characters count as kills and damage done; attacker characters, except
				// barrels, count as used, injured and damage received.
				if (!character.Attacker)
				{
					if (character.HitPoints <= 0)
					{
						resultData.KilledTroops.Add (character.Type);
						
						Attacker.Blackboard.IncreaseCounter ("Counter.OutlawKills", 1);
					}
					resultData.DmgTroops += character.MaxHitPoints - character.HitPoints;
					resultData.DmgDone += character.MaxHitPoints - character.HitPoints;
				}
				else if (character.Type != CharacterType.Barrel)
				{
					if (character.HitPoints <= 0)
					{
						resultData.InjuredTroops.Add (character.Type);
						this.InjuredTroops.Add (new InjuredTroop (character.Type, character.Level));
					}
					
					resultData.UsedTroops.Add (character.Type);
					
					// Example: two level-2 and one level-3 troop of one type give {2: 2, 3: 1}.
					Dictionary<int, int> matchingTypes;
					if (!resultData.DetailedUsedTroops.TryGetValue (character.Type, out matchingTypes))
					{
						// This is the first character of this type and level
						resultData.DetailedUsedTroops[character.Type] = new Dictionary<int, int>
						{
							{character.Level, 1}
						};
					}
					else
					{
						int amount;
						// TryGetValue leaves amount at 0 for a new level, so its first occurrence
						// stores 1.
						matchingTypes.TryGetValue (character.Level, out amount);
						matchingTypes[character.Level] = amount + 1;
					}
					
					resultData.DmgReceived += character.MaxHitPoints - character.HitPoints;
				}
			}
			
			// Set injured status of used troops during raid
			SetDefenceReward (resultData);
			SetInjuredTroops ();

			// Without a deployment the attack target is cleared and only Player is saved.
			// SetRaidResultData is not reached on this path.
			if (!deployedTroops)
			{
				Manager.Player.Map.SetAttackTarget (null);
				// No need to save
				return BaseModel.SaveType.Player;
			}
			
			if (Manager.VisitMode == BaseModel.VisitMode.PVE)
			{					
				if (resultData.AttackerWon)
				{
					Attacker.Blackboard.IncreaseCounter ("Counter.PVEWins", 1);						
					Attacker.Statistics.PVEWon += 1;
				}
				else
				{
					Attacker.Statistics.PVELost += 1;
				}
			}
			
			// Winning a revenge switches off revenge on the attacker's own results from this
			// defender. Winning a normal raid lets the defender take revenge.
			if (Manager.VisitMode == BaseModel.VisitMode.PVP)
			{
				if (Attacker.IsRevenging)
				{
					resultData.IsRevenge = true;
				}
				
				if (resultData.AttackerWon)
				{
					if (Attacker.IsRevenging)
					{
						DisableRevenge (Defender.HashedId);
					}
					else
					{
						resultData.CanRevenge = true;
						resultData.AttackerHashedId = Attacker.HashedId;
					}

					Attacker.Blackboard.IncreaseCounter ("Counter.PVPWins", 1);
					Attacker.Statistics.PVPWon += 1;
				}
				else
				{
					Attacker.Statistics.PVPLost += 1;
				}

				resultData.AttackerName = Attacker.Name;
				resultData.AttackerLevel = Attacker.Level;
				resultData.AttackerScore = Attacker.Score;
				resultData.AttackerCourthouseLevel = Attacker.Town.GetBuilding(BuildingType.Courthouse).Level;
				resultData.AttackerDeploymentPoints = Attacker.GetMaxDeploymentPoints ();

				resultData.DefenderName = Defender.Name;
				resultData.DefenderLevel = Defender.Level;
				resultData.DefenderScore = Defender.Score;
				resultData.DefenderCourthouseLevel = Defender.Town.GetBuilding(BuildingType.Courthouse).Level;
			}						

			bool shouldSave = false;
			
			if (Manager.Player.Map.AttackTarget != null)
			{
				if (Manager.VisitMode == BaseModel.VisitMode.PVE)
				{
					resultData.DefenderName = Defender.Name;
					resultData.DefenderLevel = Defender.Level;

					resultData.AttackerName = Attacker.Name;
					resultData.AttackerLevel = Attacker.Level;
					resultData.AttackerScore = Attacker.Score;
				}
				
				// Read before ResetAttackTarget, which receives the result.
				string missionId = Manager.Player.Map.AttackTarget.MissionId;
				Manager.Player.Map.ResetAttackTarget (resultData);
				
				if (Manager.VisitMode == BaseModel.VisitMode.PVP)
				{
					// Calculate shield state
					bool shieldActive = false;
					// The shield is active when raidShieldTime exceeds the defender's LifeTime
					// elapsed since its latest matching raid result. Example: 3,600,000 against
					// 1,000,000 gives an active shield.
					long recoveredTime = Defender.LifeTime - Defender.GetLatestRaidResultTime (resultData.AttackerWon);
					var gameEconomyData = Manager.GameEconomyData;
					int raidShieldTime = gameEconomyData.GetRaidShieldTime (resultData.AttackerWon, Defender.Town.GetBuilding (BuildingType.Courthouse).Level);
					if (raidShieldTime > recoveredTime)
					{
						shieldActive = true;
					}
					resultData.ShieldActive = shieldActive;
					
					// Should defender lose loot
					CalculateAndSetDefenderLootAmounts (resultData);
					
					if (Attacker.IsRevenging && resultData.AttackerWon)
					{
						CalculateAndSetAttackerResult (missionId, resultData.DefenderLostSteel, resultData.DefenderLostCoins, resultData.DefenderLostGoods);
					}
					
					// With an active shield there is no score loss, replay or stored defender
					// result, and shouldSave stays false.
					if (!shieldActive)
					{
						Defender.SetScore (Math.Max (Defender.Score - resultData.BonusScoreLost, 0));
						
						// The EndRaid marker is appended before the list is attached, so the
						// replay ends with it.
						AddBattleAction (Manager.Time - RaidStartTickTime, BattleAction.BattleActionType.EndRaid, null, null);

						var replayData = new ReplayData ();
						replayData.AttackTargetStartStateJson = this.attackTargetStartStateJson;
						replayData.AttackTargetStartTickTime = this.attackTargetStartTickTime;
						replayData.RaidStartTickTime = RaidStartTickTime;
						replayData.RaidEndTickTime = Manager.Time;
						replayData.BattleActions = battleActions;
						replayData.ReplayGuid = Guid.NewGuid ().ToString ();
						replayData.ReplayGEDHash = Manager.GEDHash;

						// PVPBattleTime is scaled by 1000 to compare with tick times. Exceeding it
						// only logs an error.
						if (replayData.RaidEndTickTime - replayData.RaidStartTickTime > (Manager.GameEconomyData.PVPBattleTime * 1000))
						{
							// Replay lasted longer than PVP battle time
							Manager.Debug.LogError ("Battle lasted longer than PVP battle time. replayguid: " + replayData.ReplayGuid);
						}
													
						string replayJson = Manager.GetMessageSerializer ().SerializeObject (replayData);

						// The replay is stored only when a server service exists, but ReplayGuid
						// is still written to the result.
						if (Manager.ServerService != null)
						{
							Manager.ServerService.SaveReplay (replayData.ReplayGuid, replayJson);
						}
						
						resultData.ReplayGuid = replayData.ReplayGuid;
						
						// Add the raid result on the defenders list!
						Defender.RaidResults.Add (resultData);																										

						if (resultData.AttackerWon)
						{
							Defender.Blackboard.IncreaseCounter ("Counter.GetRaided", 1);
						}
						else
						{
							Defender.Blackboard.IncreaseCounter ("Counter.Defends", 1);
						}

						Defender.HasNewRaidResults = true;
						shouldSave = true;
					}					
				}
			}
			
			Manager.Player.SetRaidResultData (resultData);
			
			// Other is added only when the defender was changed and needs saving too.
			return shouldSave ? (BaseModel.SaveType.Player | BaseModel.SaveType.Other) : BaseModel.SaveType.Player;
		}
		
		/// <summary>
		/// Every one of the attacker's results whose AttackerHashedId matches loses CanRevenge.
		/// </summary>
		protected void DisableRevenge (string hashedId)
		{
			for (int i = 0; i < Attacker.RaidResults.Count; i++)
			{
				if (Attacker.RaidResults[i].AttackerHashedId == hashedId)
				{
					Attacker.RaidResults[i].CanRevenge = false;
				}
			}
		}
		
		protected void CalculateAndSetAttackerResult (string id, int steel, int coins, int goods)
		{
			int playerId = 0;
			Int32.TryParse (id, out playerId);
		}

		/// <summary>
		/// Each currency draws its own multiplier from the loot range and scales the attacker's
		/// bonus, then it is capped at MaxLootAmount of the defender's balance. Example: a bonus of
		/// 500 at multiplier 1.2 gives 600, and 1000 coins caps the loss at 300. The losses are
		/// recorded even when the shield is active, but they are subtracted only when it is not.
		/// </summary>
		protected void CalculateAndSetDefenderLootAmounts (RaidResultData resultData)
		{
			int attackerTotalCoins = Defender.Coins.Value;
			int attackerTotalGoods = Defender.Goods.Value;
			int attackerTotalSteel = Defender.Steel.Value;

			// How modifiers are calculated
			float coinsMultiplier = Manager.GameEconomyData.LootMultiplierMin 
				+ (Attacker.Random.Next () * (Manager.GameEconomyData.LootMultiplierMax - Manager.GameEconomyData.LootMultiplierMin));
			float goodsMultiplier = Manager.GameEconomyData.LootMultiplierMin 
				+ (Attacker.Random.Next () * (Manager.GameEconomyData.LootMultiplierMax - Manager.GameEconomyData.LootMultiplierMin));
			float steelMultiplier = Manager.GameEconomyData.LootMultiplierMin 
				+ (Attacker.Random.Next () * (Manager.GameEconomyData.LootMultiplierMax - Manager.GameEconomyData.LootMultiplierMin));
			
			int gotCoins = (int)(resultData.AttackerBonusCoins * coinsMultiplier);
			int gotGoods = (int)(resultData.AttackerBonusGoods * goodsMultiplier);
			int gotSteel = (int)(resultData.AttackerBonusSteel * steelMultiplier);

			// Calculate max
			int furthestLossAmountCoins = (int)(attackerTotalCoins * MaxLootAmount);
			int furthestLossAmountGoods = (int)(attackerTotalGoods * MaxLootAmount);
			int furthestLossAmountSteel = (int)(attackerTotalSteel * MaxLootAmount);

			// Check too see that we don't take away more then the min
			int lostCoins = Math.Min (gotCoins, furthestLossAmountCoins);
			int lostGoods = Math.Min (gotGoods, furthestLossAmountGoods);
			int lostSteel = Math.Min (gotSteel, furthestLossAmountSteel);
			
			// Check so that we don't take away more that what's available
			int defenderLostCoins = lostCoins > Defender.Coins.Value ? Defender.Coins.Value : lostCoins;
			int defenderLostGoods = lostGoods > Defender.Goods.Value ? Defender.Goods.Value : lostGoods;
			int defenderLostSteel = lostSteel > Defender.Steel.Value ? Defender.Steel.Value : lostSteel;

			resultData.DefenderLostCoins = defenderLostCoins;
			resultData.DefenderLostGoods = defenderLostGoods;
			resultData.DefenderLostSteel = defenderLostSteel;
			
			if (!resultData.ShieldActive)
			{
				Defender.GetCurrency (CurrencyType.Coins).Subtract (defenderLostCoins);
				Defender.GetCurrency (CurrencyType.Goods).Subtract (defenderLostGoods);
				
				// Only subtract steel if defender has steel
				if (Defender.Tutorial.RailRoadIntroduced)
				{
					Defender.GetCurrency (CurrencyType.Steel).Subtract (defenderLostSteel);
				}
			}
		}

		/// <summary>
		/// Any attacker character added to the defender town marks the raid as deployed.
		/// </summary>
		protected void OnTownChange (BaseModel.ModelObject m, string changed, object args)
		{
			if (changed ==  "characters")
			{
				CharacterModel character = args as CharacterModel;
				if (character.Attacker)
				{
					this.deployedTroops = true;
				}
			}
		}
		
		// Make sure all troops are pacified on the defenders side
		private void PacifyTroops ()
		{
			// Pacify all exsisting characters
			for (int i = 0; i < Defender.Town.Characters.Count; i++)
			{
				// Both free characters and building guards on the defender side are pacified.
				Defender.Town.Characters[i].CharacterController.Logic.SetPacified (true);
			}
			
			// Pacify all guards
			for (int i = 0; i < Defender.Town.Buildings.Count; i++)
			{
				BuildingModel buildingModel = Defender.Town.Buildings[i];
				if (buildingModel.Guard != null)
				{
					buildingModel.Guard.CharacterController.Logic.SetPacified (true);					
				}
			}
		}
	}
}
