/*
 * Defines achievement types that each read an integer target from their definition's Params string
 * in Init and compare a live game value against it, and the model for a player's battle ability
 * and its timed upgrades. Most achievements read a Blackboard counter. The others read a Saloon or
 * Fort building level, a Deployment or Rally ability level, daily login counts, or the number of
 * invite responses. BattleAbilityModel stores Type, Level, UpgradeLevel and UpgradeTime, and looks
 * up everything else from cached economy data. A started upgrade counts down in Tick, or ends at
 * once for diamonds through InstantUpgrade or FinishUpgrade, and every path finishes in
 * SetUpgradeComplete.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace WestModel
{
	/// <summary>
	/// Tracks the "Counter.GetRaided" Blackboard counter. Progress and completion both read the
	/// counter on every call, so nothing is cached between calls.
	/// </summary>
	public class GetRaidedAchievement : Achievement
	{
		/// <summary>
		/// Holds the threshold parsed from AchievementDefinition.Params. int.TryParse leaves it at
		/// 0 when parsing fails.
		/// </summary>
		public int TargetValue;
		
		public GetRaidedAchievement ()
		{
		}
		/// <summary>
		/// Returns false when Params is not an integer string. For example, "10" gives TargetValue
		/// 10 and true, while "ten" gives 0 and false.
		/// </summary>
		protected override bool Init ()
		{
			// Config from db:
			// TargetLevel
			TargetValue = 0;
			if (!int.TryParse (AchievementDefinition.Params, out TargetValue))
				return false;
			return true;
		}
		
		public override int GetProgressStep ()
		{
			// A counter that has never been written reads as the default 0, so progress starts at
			// zero.
			int value = Blackboard.GetCounter ("Counter.GetRaided", 0);
			return value;
		}
		
		public override int GetProgressTarget ()
		{
			return TargetValue;
		}
		
		protected override bool InternalIsCompleted {
			get {
				// With TargetValue 5, a counter of 4 gives false and 5 gives true. Any value past
				// the target still counts as completed.
				int value = Blackboard.GetCounter ("Counter.GetRaided", 0);
				return value >= TargetValue;
			}
		}
	}

	/// <summary>
	/// Same pattern as the raid achievement, keyed on "Counter.CattleLiberated".
	/// </summary>
	public class LiberateCattleAchievement : Achievement
	{
		public int TargetValue;
		
		public LiberateCattleAchievement ()
		{
		}
		protected override bool Init ()
		{
			// Config from db:
			// TargetLevel
			TargetValue = 0;
			if (!int.TryParse (AchievementDefinition.Params, out TargetValue))
				return false;
			return true;
		}
		
		public override int GetProgressStep ()
		{
			int value = Blackboard.GetCounter ("Counter.CattleLiberated", 0);
			return value;
		}
		
		public override int GetProgressTarget ()
		{
			return TargetValue;
		}
		
		protected override bool InternalIsCompleted {
			get {
				int value = Blackboard.GetCounter ("Counter.CattleLiberated", 0);
				return value >= TargetValue;
			}
		}
	}
	
	/// <summary>
	/// Same counter pattern, keyed on "Counter.OreLiberated".
	/// </summary>
	public class LiberateOreAchievement : Achievement
	{
		public int TargetValue;
		
		public LiberateOreAchievement ()
		{
		}
		protected override bool Init ()
		{
			// Config from db:
			// TargetLevel
			TargetValue = 0;
			if (!int.TryParse (AchievementDefinition.Params, out TargetValue))
				return false;
			return true;
		}
		
		public override int GetProgressStep ()
		{
			int value = Blackboard.GetCounter ("Counter.OreLiberated", 0);
			return value;
		}
		
		public override int GetProgressTarget ()
		{
			return TargetValue;
		}
		
		protected override bool InternalIsCompleted {
			get {
				int value = Blackboard.GetCounter ("Counter.OreLiberated", 0);
				return value >= TargetValue;
			}
		}
	}

	/// <summary>
	/// Same counter pattern, keyed on "Counter.OutlawKills".
	/// </summary>
	public class KillOutlawsAchievement : Achievement
	{
		public int TargetValue;
		
		public KillOutlawsAchievement ()
		{
		}
		protected override bool Init ()
		{
			// Config from db:
			// TargetLevel
			TargetValue = 0;
			if (!int.TryParse (AchievementDefinition.Params, out TargetValue))
				return false;
			return true;
		}
		
		public override int GetProgressStep ()
		{
			int value = Blackboard.GetCounter ("Counter.OutlawKills", 0);
			return value;
		}
		
		public override int GetProgressTarget ()
		{
			return TargetValue;
		}
		
		protected override bool InternalIsCompleted {
			get {
				int value = Blackboard.GetCounter ("Counter.OutlawKills", 0);
				return value >= TargetValue;
			}
		}
	}
	
	/// <summary>
	/// Progress is the Saloon's current level, not a counter. The target is the level to reach.
	/// </summary>
	public class UpgradeSaloonAchievement : Achievement
	{
		public int TargetValue;
		
		public UpgradeSaloonAchievement ()
		{
		}
		protected override bool Init ()
		{
			// Config from db:
			TargetValue = 0;
			if (!int.TryParse (AchievementDefinition.Params, out TargetValue))
				return false;
			return true;
		}
		
		public override int GetProgressStep ()
		{
			int currentLevel = 0;
			// A town without a Saloon counts as level 0, so the achievement stays incomplete
			// instead of failing on null.
			BuildingModel b = Player.Town.GetBuilding(BuildingType.Saloon);
			if(b!=null)
				currentLevel = b.Level;
			return currentLevel;
		}
		
		public override int GetProgressTarget ()
		{
			return TargetValue;
		}
		
		protected override bool InternalIsCompleted {
			get {
				int currentLevel = 0;
				BuildingModel b = Player.Town.GetBuilding(BuildingType.Saloon);
				if(b!=null)
					currentLevel = b.Level;
				return currentLevel >= TargetValue;
			}
		}
	}
	
	/// <summary>
	/// Same level pattern as the Saloon achievement, applied to the Fort building.
	/// </summary>
	public class UpgradeFortAchievement : Achievement
	{
		public int TargetValue;
		
		public UpgradeFortAchievement ()
		{
		}
		protected override bool Init ()
		{
			// Config from db:
			// TargetLevel
			TargetValue = 0;
			if (!int.TryParse (AchievementDefinition.Params, out TargetValue))
				return false;
			return true;
		}
		
		public override int GetProgressStep ()
		{
			int currentLevel = 0;
			BuildingModel b = Player.Town.GetBuilding(BuildingType.Fort);
			if(b!=null)
				currentLevel = b.Level;
			return currentLevel;
		}
		
		public override int GetProgressTarget ()
		{
			return TargetValue;
		}
		
		protected override bool InternalIsCompleted {
			get {
				int currentLevel = 0;
				BuildingModel b = Player.Town.GetBuilding(BuildingType.Fort);
				if(b!=null)
					currentLevel = b.Level;
				return currentLevel >= TargetValue;
			}
		}
	}

	/// <summary>
	/// Same counter pattern, keyed on "Counter.RemoveVegetation".
	/// </summary>
	public class RemoveVegetationAchievement : Achievement
	{
		public int TargetValue;
		
		public RemoveVegetationAchievement ()
		{
		}
		protected override bool Init ()
		{
			// Config from db:
			// TargetLevel
			TargetValue = 0;
			if (!int.TryParse (AchievementDefinition.Params, out TargetValue))
				return false;
			return true;
		}
		
		public override int GetProgressStep ()
		{
			int value = Blackboard.GetCounter ("Counter.RemoveVegetation", 0);
			return value;
		}
		
		public override int GetProgressTarget ()
		{
			return TargetValue;
		}
		
		protected override bool InternalIsCompleted {
			get {
				int value = Blackboard.GetCounter ("Counter.RemoveVegetation", 0);
				return value >= TargetValue;
			}
		}
	}
	
	/// <summary>
	/// Same counter pattern, keyed on "Counter.RevealeMap". Progress only moves if the code that
	/// increments the counter uses this exact key.
	/// </summary>
	public class RevealMapAchievement : Achievement
	{
		public int TargetValue;
		
		public RevealMapAchievement ()
		{
		}
		protected override bool Init ()
		{
			// Config from db:
			// TargetLevel
			TargetValue = 0;
			if (!int.TryParse (AchievementDefinition.Params, out TargetValue))
				return false;
			return true;
		}
		
		public override int GetProgressStep ()
		{
			int value = Blackboard.GetCounter ("Counter.RevealeMap", 0);
			return value;
		}
		
		public override int GetProgressTarget ()
		{
			return TargetValue;
		}
		
		protected override bool InternalIsCompleted {
			get {
				int value = Blackboard.GetCounter ("Counter.RevealeMap", 0);
				return value >= TargetValue;
			}
		}
	}

	/// <summary>
	/// Same counter pattern, keyed on "Counter.ConnectRailroad".
	/// </summary>
	public class ConnectRailroadAchievement : Achievement
	{
		public int TargetValue;
		
		public ConnectRailroadAchievement ()
		{
		}
		protected override bool Init ()
		{
			// Config from db:
			// TargetLevel
			TargetValue = 0;
			if (!int.TryParse (AchievementDefinition.Params, out TargetValue))
				return false;
			return true;
		}
		
		public override int GetProgressStep ()
		{
			int value = Blackboard.GetCounter ("Counter.ConnectRailroad", 0);
			return value;
		}
		
		public override int GetProgressTarget ()
		{
			return TargetValue;
		}
		
		protected override bool InternalIsCompleted {
			get {
				int value = Blackboard.GetCounter ("Counter.ConnectRailroad", 0);
				return value >= TargetValue;
			}
		}
	}

	/// <summary>
	/// Progress is the level of the player's Deployment battle ability. A missing ability counts as
	/// level 0.
	/// </summary>
	public class UpgradeBattlePointsAchievement : Achievement
	{
		public int TargetValue;
		
		public UpgradeBattlePointsAchievement ()
		{
		}
		protected override bool Init ()
		{
			// Config from db:
			// TargetLevel
			TargetValue = 0;
			if (!int.TryParse (AchievementDefinition.Params, out TargetValue))
				return false;
			return true;
		}
	
		public override int GetProgressStep ()
		{
			BattleAbilityModel m = Player.GetBattleAbility(BattleAbilityType.Deployment);
			int currentLevel = 0;
			if(m!=null)
				currentLevel = m.Level;
			return currentLevel;
		}
		
		public override int GetProgressTarget ()
		{
			return TargetValue;
		}
		
		protected override bool InternalIsCompleted {
			get {
				BattleAbilityModel m = Player.GetBattleAbility(BattleAbilityType.Deployment);
				int currentLevel = 0;
				if(m!=null)
					currentLevel = m.Level;
				return currentLevel >= TargetValue;
			}
		}
	}
	
	/// <summary>
	/// Same level pattern, applied to the Rally battle ability.
	/// </summary>
	public class UpgradeRallyFlagsAchievement : Achievement
	{
		public int TargetValue;
		
		public UpgradeRallyFlagsAchievement ()
		{
		}
		protected override bool Init ()
		{
			// Config from db:
			// TargetLevel
			TargetValue = 0;
			if (!int.TryParse (AchievementDefinition.Params, out TargetValue))
				return false;
			return true;
		}
		
		public override int GetProgressStep ()
		{
			BattleAbilityModel m = Player.GetBattleAbility(BattleAbilityType.Rally);
			int currentLevel = 0;
			if(m!=null)
				currentLevel = m.Level;
			return currentLevel;
		}
		
		public override int GetProgressTarget ()
		{
			return TargetValue;
		}
		
		protected override bool InternalIsCompleted {
			get {
				BattleAbilityModel m = Player.GetBattleAbility(BattleAbilityType.Rally);
				int currentLevel = 0;
				if(m!=null)
					currentLevel = m.Level;
				return currentLevel >= TargetValue;
			}
		}
	}
	
	/// <summary>
	/// Progress and completion read different player values. Completion uses MaxDailyLogins, while
	/// progress shows the current login day count until completion.
	/// </summary>
	public class DailyLoginAchievement : Achievement
	{
		public int TargetValue;
		
		public DailyLoginAchievement ()
		{
		}
		protected override bool Init ()
		{
			// Config from db:
			// TargetLevel
			TargetValue = 0;
			if (!int.TryParse (AchievementDefinition.Params, out TargetValue))
				return false;
			return true;
		}
		
		public override int GetProgressStep ()
		{
			// Once completed, shows MaxDailyLogins rather than the current days. Displayed
			// progress therefore does not fall back after the current login count drops below the
			// target.
			if (InternalIsCompleted)
				return Player.MaxDailyLogins;
			return Player.GetLoginDailyDays();
		}
		
		public override int GetProgressTarget ()
		{
			return TargetValue;
		}
		
		protected override bool InternalIsCompleted {
			get {
				// With TargetValue 7, a player whose MaxDailyLogins is 7 or more is complete even
				// if GetLoginDailyDays now returns less.
				return Player.MaxDailyLogins >= TargetValue;
			}
		}
	}
		
	/// <summary>
	/// Progress is the number of entries in Player.InviteResponses.
	/// </summary>
	public class InviteFriendsAchievement : Achievement
	{
		public int TargetValue;
		
		public InviteFriendsAchievement ()
		{
		}
		protected override bool Init ()
		{
			// Config from db:
			// TargetLevel
			TargetValue = 0;
			if (!int.TryParse (AchievementDefinition.Params, out TargetValue))
				return false;
			return true;
		}
		
		public override int GetProgressStep ()
		{
			int value = 0;
			// A null InviteResponses list counts as zero responses.
			if (Player.InviteResponses != null)
				value = Player.InviteResponses.Count;
			return value;
		}
		
		public override int GetProgressTarget ()
		{
			return TargetValue;
		}
		
		protected override bool InternalIsCompleted {
			get {
				int value = 0;
				if(Player.InviteResponses != null)
					value = Player.InviteResponses.Count;
				return value >= TargetValue;
			}
		}
	}

	/// <summary>
	/// Same counter pattern, keyed on "Counter.JoinPosse".
	/// </summary>
	public class JoinPosseAchievement : Achievement
	{
		public int TargetValue;
		
		public JoinPosseAchievement ()
		{
		}
		protected override bool Init ()
		{
			// Config from db:
			// TargetLevel
			TargetValue = 0;
			if (!int.TryParse (AchievementDefinition.Params, out TargetValue))
				return false;
			return true;
		}
		
		public override int GetProgressStep ()
		{
			int value = Blackboard.GetCounter ("Counter.JoinPosse", 0);
			return value;
		}
		
		public override int GetProgressTarget ()
		{
			return TargetValue;
		}
		
		protected override bool InternalIsCompleted {
			get {
				int value = Blackboard.GetCounter ("Counter.JoinPosse", 0);
				return value >= TargetValue;
			}
		}
	}
	
	/// <summary>
	/// Type, Level, UpgradeLevel and UpgradeTime are the serialized state. Every [JsonIgnore]
	/// member is looked up from economy data or the manager each time it is read.
	/// </summary>
	public class BattleAbilityModel : DrillModelObject
	{
		/// <summary>
		/// Per-instance cache of the economy data for Type, filled on first access through Data.
		/// </summary>
		private BattleAbilityData data;

		public BattleAbilityModel ()
		{
		}
		
		public BattleAbilityModel (BattleAbilityType type, int level)
		{
			this.Type = type;
			this.Level = level;
		}
		
		public BattleAbilityType Type { get; set; }
		public int Level { get; set; }

		/// <summary>
		/// Holds the level a running upgrade will reach. SetUpgradeComplete copies it into Level.
		/// </summary>
		public int UpgradeLevel { get; set; }
		/// <summary>
		/// Remaining upgrade time in milliseconds, or 0 when idle. Level data stores seconds, which
		/// are multiplied by 1000 wherever this is set.
		/// </summary>
		public long UpgradeTime { get; set; }
		
		[JsonIgnore]
		public int UpgradeDuration {
			// Uses UpgradeLevel's data, so it describes the running upgrade. For example, a level
			// entry with UpgradeTime 30 gives 30000.
			get {return Data.GetLevelData(UpgradeLevel).UpgradeTime*1000; }
		}

		[JsonIgnore]
		public bool IsUpgrading {
			get { return UpgradeTime > 0; }
		}
				
		[JsonIgnore]
		public BattleAbilityData Data {
			// Once cached, the data is not reloaded, so changing Type later still returns the
			// first type's data.
			get {
				if (data == null)
					data = GameEconomyData.GetBattleAbilityData (Type);
				return data;
			}
		}

		[JsonIgnore]
		public int AbilityId {
			get {return Manager.Player.GetBattleAbilityId(this); }
		}		
		
		[JsonIgnore]
		public BattleAbilityLevelData LevelData {
			// Describes the current Level. Amount, Duration and Strength all read through it.
			get {return Data.GetLevelData (Level); }
		}
			
		[JsonIgnore]
		public int Amount {
			get {return LevelData.Amount; }
		}
		
		[JsonIgnore]
		public int Duration {
			get {return LevelData.Duration; }
		}
		
		[JsonIgnore]
		public float Strength {
			get { return LevelData.Strength; }
		}		
		
		[JsonIgnore]
		public int UpgradeCostCoins {
			// Costs come from the next level (Level+1), which is the level an upgrade would reach.
			get {return Data.GetLevelData (Level+1).CostCoins; }
		}
		
		[JsonIgnore]
		public int UpgradeCostGoods {
			get {return Data.GetLevelData (Level+1).CostGoods; }
		}

		[JsonIgnore]
		public bool IsBuilt {
			// False only while the first level (UpgradeLevel 1) is still counting down. After any
			// completion, or during later upgrades, it is true.
			get { return !(UpgradeLevel == 1 && UpgradeTime > 0); }
		}
		
		public override bool IsValid ()
		{
			// Valid only if economy data exists for Type.
			return Data != null;
		}

		/// <summary>
		/// Splits a large delta so the upgrade finishes at the right point in time. With
		/// UpgradeTime 300 and deltaTime 1000, the inner Tick(300) runs base.Tick(300) and reaches
		/// 0, which completes the upgrade. The remaining 700 then goes to base.Tick with no timer
		/// left.
		/// </summary>
		public override void Tick (long deltaTime)
		{
			// Builds have completed during deltaTime?
			if (UpgradeTime > 0 && UpgradeTime < deltaTime)
			{
				Debug.Log("BuildingModel.Tick Finish build");
				long remainingTime = UpgradeTime;
				// In the recursive call UpgradeTime equals deltaTime, so the strict less-than test
				// fails and the call cannot recurse again.
				Tick(remainingTime); // Tick this object until complete
				deltaTime -= remainingTime;
			}
			
			base.Tick (deltaTime);
			
			if (UpgradeTime > 0)
			{
				// Clamping at 0 lets the equality check below fire exactly once when the timer
				// runs out.
				UpgradeTime = System.Math.Max (UpgradeTime - deltaTime, 0);
				if (UpgradeTime == 0)
				{
					SetUpgradeComplete(); // Upgrade has completed!
				}
			}
		}
		
		/// <summary>
		/// Returns the first failing check in this order: missing Fort, upgrade already running,
		/// max level reached, Fort too low. OK means the next level is allowed. Currency is not
		/// checked here.
		/// </summary>
		public DrillModelResult CanUpgrade ()
		{
			int upgradeLevel = Level + 1;
			BattleAbilityLevelData nextLevelData = Data.GetLevelData (upgradeLevel);
			BuildingModel fortModel = Manager.Player.Town.GetBuilding(BuildingType.Fort);
			if(fortModel==null)
				return DrillModelResult.Error;
			if (IsUpgrading)
				return DrillModelResult.AlreadyBuilding;
			if (upgradeLevel > Data.MaxLevel)
				return DrillModelResult.AlreadyMaxLevel;

			// The Fort level required comes from the next level's data, not the current one.
			if (Manager.Player.Town.GetBuilding(BuildingType.Fort).Level < nextLevelData.FortLevelRequired)
				return DrillModelResult.FortLevelTooLow;
			
			return DrillModelResult.OK;
		}
				
		/// <summary>
		/// Adds checks on top of CanUpgrade. No other battle ability of the player may be
		/// upgrading, the Fort must not be building, and both coins and goods must cover the next
		/// level's cost. Only then are currencies deducted and the timer started.
		/// </summary>
		public DrillModelResult StartUpgrade ()
		{
			DrillModelResult r = CanUpgrade ();
			if (r != DrillModelResult.OK)
				return r;
			
			if (Manager.Player.IsBattleAbilityUpgrading ())
				return DrillModelResult.AlreadyBuilding;
				
			BuildingModel d = Manager.Player.Town.GetBuilding(BuildingType.Fort);
			if (d.IsBuilding())
				return DrillModelResult.Error; // "Cannot upgrade battle abilities while fort is building"
			
			int upgradeLevel = Level + 1;
			CurrencyModel coins = Manager.Player.GetCurrency (CurrencyType.Coins);
			CurrencyModel goods = Manager.Player.GetCurrency (CurrencyType.Goods);
			BattleAbilityLevelData nextLevelData = Data.GetLevelData (upgradeLevel);
			// Both currencies are checked before either is subtracted, so a failure leaves the
			// balances unchanged.
			if (coins.Value < nextLevelData.CostCoins || goods.Value < nextLevelData.CostGoods)
				return DrillModelResult.NotEnoughCurrency;
			
			Debug.Log ("Upgrading " + Type + " to level " + upgradeLevel);
			
			coins.Subtract (nextLevelData.CostCoins);
			goods.Subtract (nextLevelData.CostGoods);
			// Converts the level's duration from seconds to the millisecond timer that Tick counts
			// down.
			UpgradeTime = nextLevelData.UpgradeTime * 1000;
			UpgradeLevel = upgradeLevel;
			NotifyChange ("abilityUpgrading");

			// A level with zero duration completes here, because Tick only acts while UpgradeTime
			// is above 0.
			if (UpgradeTime == 0)
				SetUpgradeComplete ();

			
			Manager.Player.ForceUpdate ();
			return DrillModelResult.OK;
		}

		/// <summary>
		/// Adds the diamond value of the coin cost, the goods cost and the full next-level duration
		/// in milliseconds. Time already elapsed is not subtracted, unlike GetFinishCost.
		/// </summary>
		public int InstantUpgradeCostInDiamonds ()
		{
			return
				GameEconomyData.CurrencyToDiamonds (UpgradeCostCoins) +
				GameEconomyData.CurrencyToDiamonds (UpgradeCostGoods) + 
				GameEconomyData.TimeToDiamonds (Data.GetLevelData (Level + 1).UpgradeTime * 1000);			
		}
			
		/// <summary>
		/// Only CanUpgrade's checks apply here. The extra checks in StartUpgrade (another ability
		/// upgrading, Fort building) are not made. Diamonds replace coins and goods entirely.
		/// </summary>
		public DrillModelResult InstantUpgrade ()
		{
			DrillModelResult r = CanUpgrade ();
			if (r != DrillModelResult.OK)
				return r;
				
			int upgradeLevel = Level + 1;
			CurrencyModel diamonds = Manager.Player.GetCurrency (CurrencyType.Diamonds);
			BattleAbilityLevelData nextLevelData = Data.GetLevelData (upgradeLevel);

			int instantUpgradeCost = InstantUpgradeCostInDiamonds ();
			if (diamonds.Value < instantUpgradeCost)
				return DrillModelResult.NotEnoughCurrency;
			
			Debug.Log ("Instant upgrading " + Type + " to level " + upgradeLevel);
			
			diamonds.Subtract(instantUpgradeCost);
			// The timer is set and then cleared straight away by SetUpgradeComplete. This keeps
			// UpgradeLevel and the state seen by change listeners consistent with a normal
			// upgrade.
			UpgradeTime = nextLevelData.UpgradeTime * 1000;
			UpgradeLevel = upgradeLevel;
			NotifyChange ("build");
			SetUpgradeComplete ();

			Manager.Player.ForceUpdate ();
			return DrillModelResult.OK;
		}

		/// <summary>
		/// Prices only the remaining UpgradeTime, so the cost falls as Tick counts down.
		/// </summary>
		public int GetFinishCost ()
		{
			return GameEconomyData.TimeToDiamonds (UpgradeTime);
		}
		
		public DrillModelResult FinishUpgrade ()
		{
			// Refuses when no upgrade is running. Otherwise SetUpgradeComplete would copy a stale
			// UpgradeLevel into Level.
			if (UpgradeTime == 0)
				return DrillModelResult.NotBuilding;
			CurrencyModel diamonds = Manager.Player.Diamonds;
			int diamondCost = GetFinishCost();
			if (diamonds.Value < diamondCost)
				return DrillModelResult.NotEnoughCurrency;
			
			diamonds.Subtract (diamondCost);
				
			SetUpgradeComplete ();
			
			return DrillModelResult.OK;
		}
		
		/// <summary>
		/// Level must be assigned before AddXP, so that LevelData and the XP it awards belong to
		/// the newly reached level.
		/// </summary>
		private void SetUpgradeComplete ()
		{
			Level = UpgradeLevel;
			Debug.Log ("Upgraded " + Type + " to level " + Level);
			UpgradeTime = 0;

			NotifyChange ("abilityUpgraded", Type);
			
			// The notification is queued only in client mode and only while Town.ClientLoaded is
			// false.
			if (Manager.Mode == BaseModel.ModelManagerMode.Client&&!Manager.Player.Town.ClientLoaded) // Notify only when this is true
				Manager.Player.Town.AddNotificationQueueItem(new NotificationQueueItem{LocalizationKey="LOC_UPGRADED", ModelId = ModelId, Name = GameManager.instance.GetBattleAbilityName(Type), Level = Level.ToString() });

			Manager.Player.AddXP (LevelData.Xp);
		}

	}
}
