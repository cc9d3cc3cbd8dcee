/*
 * Schedules and cancels local push notifications through the manager's ServerService, each under a
 * string id so a later call can replace or cancel it. Fixed ids cover comeback, troops, recruit
 * and three daily-event notices, while buildings, guards and battle abilities get per-object ids
 * built from a one-letter prefix and the object's id. The troop, recruit, building, guard and
 * ability methods schedule only when the delay exceeds a one-minute floor; the comeback and
 * daily-event methods always schedule. Every method does nothing when dmm.ServerService is null.
 */
using System.Collections.Generic;

namespace WestModel
{
	public class PushNotificationHelper
	{
		/// <summary>
		/// ServerService is read from the manager on every call rather than cached, so a service
		/// assigned after construction is still used.
		/// </summary>
		protected DrillModelManager dmm;
		
		public PushNotificationHelper (DrillModelManager manager) 
		{
			dmm = manager;
		}
		
		/// <summary>
		/// 24 * 60 minutes converts to 86,400,000 ms, one day. It is public so other code can read
		/// the comeback delay.
		/// </summary>
		public static readonly int ComebackTime = MinutesToMillis (24 * 60);
	
		/// <summary>
		/// Each fixed id names a single notification. Every Notify method for these ids cancels the
		/// id before setting it, so a new call takes the place of the earlier one.
		/// </summary>
		protected static readonly string ComebackNotificationId = "Comeback";
		protected static readonly string TroopsNotificationId = "Troops";
		protected static readonly string RecruitNotificationId = "Recruit";
		protected static readonly string DailyEventEndingNotificationId = "DailyEventEnding";
		protected static readonly string DailyEventTrainEmptyNotificationId = "DailyEventTrainEmpty";
		protected static readonly string DailyEventTrainFullNotificationId = "DailyEventTrainFull";
		
		/// <summary>
		/// Each floor is MinutesToMillis(1) = 60,000. A delay equal to or below the floor cancels
		/// the old notice and schedules nothing.
		/// </summary>
		protected static readonly int MinimumGuardUpgradedTime = MinutesToMillis (1);
		protected static readonly int MinimumBuildingBuiltTime = MinutesToMillis (1);
		protected static readonly int MinimumTroopsHealedTime = MinutesToMillis (1);
		protected static readonly int MinimumBuildingUpgradedTime = MinutesToMillis (1);
		protected static readonly int MinimumRecruitAvailableTime = MinutesToMillis (1);
		protected static readonly int MinimumBattleAbilityUpgradedTime = MinutesToMillis (1);
		
		/// <summary>
		/// Uses int arithmetic, so inputs above about 35,791 minutes overflow.
		/// </summary>
		protected static int MinutesToMillis (int min)
		{
			return min * 60 * 1000;
		}

		/// <summary>
		/// Cancelling first means the newest call's one-day schedule replaces any comeback notice
		/// still pending.
		/// </summary>
		public void NotifyComeback (Dictionary<string, string> messageTranslations)
		{
			if (dmm.ServerService != null)
			{
				dmm.ServerService.CancelNotification (ComebackNotificationId);
				dmm.ServerService.SetNotification (ComebackTime, ComebackNotificationId, messageTranslations, false, false);
			}
		}
		
		public void CancelComeback ()
		{
			if (dmm.ServerService != null)
			{
				dmm.ServerService.CancelNotification (ComebackNotificationId);
			}
		}
		
		/// <summary>
		/// Example: a time of 30,000 cancels the pending troops notice and schedules none, so a
		/// short heal leaves no troops notification waiting.
		/// </summary>
		public void NotifyTroopsHealed (Dictionary<string, string> messageTranslations, int time)
		{
			if (dmm.ServerService != null)
			{
				dmm.ServerService.CancelNotification (TroopsNotificationId);
				if (time > MinimumTroopsHealedTime)
				{
					dmm.ServerService.SetNotification (time, TroopsNotificationId, messageTranslations, false, false);
				}
			}
		}
		
		public void NotifyAbilityUpgraded (Dictionary<string, string> messageTranslations, int time)
		{
			if (dmm.ServerService != null)
			{
				dmm.ServerService.CancelNotification (TroopsNotificationId);
				if (time > MinimumTroopsHealedTime)
				{
					dmm.ServerService.SetNotification (time, TroopsNotificationId, messageTranslations, false, false);
				}
			}
		}
		
		public void CancelTroopsHealed ()
		{
			if (dmm.ServerService != null)
			{
				dmm.ServerService.CancelNotification (TroopsNotificationId);
			}
		}
		
		/// <summary>
		/// Unlike NotifyBuildingUpgraded, it does not cancel the building's id before scheduling.
		/// BuildTime is cast to int for SetNotification.
		/// </summary>
		public void NotifyBuildingBuilt (Dictionary<string, string> messageTranslations, BuildingModel building)
		{
			if (dmm.ServerService != null)
			{
				if (building.BuildTime > MinimumBuildingBuiltTime)
				{
					dmm.ServerService.SetNotification ((int)building.BuildTime, GetBuildingNotificationId (building), messageTranslations, false, false);
				}
			}
		}
		
		/// <summary>
		/// Shares the B-prefixed id with NotifyBuildingBuilt and CancelBuildingUpgraded, so an
		/// upgrade replaces a pending notice for the same building.
		/// </summary>
		public void NotifyBuildingUpgraded (Dictionary<string, string> messageTranslations, BuildingModel building)
		{
			if (dmm.ServerService != null)
			{
				string notificationId = GetBuildingNotificationId (building);
				dmm.ServerService.CancelNotification (notificationId);
				if (building.BuildTime > MinimumBuildingUpgradedTime)
				{
					dmm.ServerService.SetNotification ((int)building.BuildTime, notificationId, messageTranslations, false, false);
				}
			}
		}
		
		public void CancelBuildingUpgraded (BuildingModel building)
		{
			if (dmm.ServerService != null)
			{
				dmm.ServerService.CancelNotification (GetBuildingNotificationId (building));
			}
		}
		
		/// <summary>
		/// The delay is the guard's BuildTime, keyed as G plus its CharacterId. The guard is
		/// cancelled and rescheduled like a building.
		/// </summary>
		public void NotifyGuardUpgraded (Dictionary<string, string> messageTranslations, CharacterModel guard)
		{
			if (dmm.ServerService != null)
			{
				string notificationId = GetGuardNotificationId (guard);
				dmm.ServerService.CancelNotification (notificationId);
				if (guard.BuildTime > MinimumGuardUpgradedTime)
				{
					dmm.ServerService.SetNotification ((int)guard.BuildTime, notificationId, messageTranslations, false, false);
				}
			}
		}
		
		public void CancelGuardUpgraded (CharacterModel guard)
		{
			if (dmm.ServerService != null)
			{
				dmm.ServerService.CancelNotification (GetGuardNotificationId (guard));
			}
		}
		
		/// <summary>
		/// The delay comes from UpgradeTime rather than BuildTime, and the key is A plus AbilityId.
		/// </summary>
		public void NotifyBattleAbilityUpgraded (Dictionary<string, string> messageTranslations, BattleAbilityModel ability)
		{
			if (dmm.ServerService != null)
			{
				string notificationId = GetBattleAbilityNotificationId (ability);
				dmm.ServerService.CancelNotification (notificationId);
				if (ability.UpgradeTime > MinimumBattleAbilityUpgradedTime)
				{
					dmm.ServerService.SetNotification ((int)ability.UpgradeTime, notificationId, messageTranslations, false, false);
				}
			}
		}
		
		public void CancelBattleAbilityUpgraded (BattleAbilityModel ability)
		{
			if (dmm.ServerService != null)
			{
				dmm.ServerService.CancelNotification (GetBattleAbilityNotificationId (ability));
			}
		}
		
		public void NotifyRecruitAvailable (Dictionary<string, string> messageTranslations, int time)
		{
			if (dmm.ServerService != null)
			{
				dmm.ServerService.CancelNotification (RecruitNotificationId);
				if (time > MinimumRecruitAvailableTime)
				{
					dmm.ServerService.SetNotification (time, RecruitNotificationId, messageTranslations, false, false);
				}
			}
		}
		
		public void CancelRecruitAvailable ()
		{
			if (dmm.ServerService != null)
			{
				dmm.ServerService.CancelNotification (RecruitNotificationId);
			}
		}
		
		/// <summary>
		/// There is no minimum check: any time, including zero, is passed on to SetNotification
		/// after the old notice is cancelled.
		/// </summary>
		public void NotifyDailyEventEnding (Dictionary<string, string> messageTranslations, int time)
		{
			if (dmm.ServerService != null)
			{
				CancelDailyEventEnding ();
				
				dmm.ServerService.SetNotification (time, DailyEventEndingNotificationId, messageTranslations, false, false);
			}
		}
		
		/// <summary>
		/// This method is private. It is reached only through NotifyDailyEventEnding and
		/// CancelDailyEventTrainNotificationsDueToTrainSend.
		/// </summary>
		private void CancelDailyEventEnding ()
		{
			if (dmm.ServerService != null)
			{
				dmm.ServerService.CancelNotification (DailyEventEndingNotificationId);
			}
		}
		
		public void NotifyDailyEventTrainFull (Dictionary<string, string> messageTranslations, int time)
		{
			if (dmm.ServerService != null)
			{
				CancelDailyEventTrainFull();
				
				dmm.ServerService.SetNotification (time, DailyEventTrainFullNotificationId, messageTranslations, false, false);
			}
		}
		
		private void CancelDailyEventTrainFull ()
		{
			if (dmm.ServerService != null)
			{
				dmm.ServerService.CancelNotification (DailyEventTrainFullNotificationId);
			}
		}
		
		public void NotifyDailyEventTrainEmpty (Dictionary<string, string> messageTranslations, int time)
		{
			if (dmm.ServerService != null)
			{
				CancelDailyEventTrainEmpty();
				
				dmm.ServerService.SetNotification (time, DailyEventTrainEmptyNotificationId, messageTranslations, false, false);
			}
		}
		
		public void CancelDailyEventTrainEmpty ()
		{
			if (dmm.ServerService != null)
			{
				dmm.ServerService.CancelNotification (DailyEventTrainEmptyNotificationId);
			}
		}
		
		/// <summary>
		/// Clears all three daily-event notices at once. Each helper checks ServerService itself.
		/// </summary>
		public void CancelDailyEventTrainNotificationsDueToTrainSend()
		{
			CancelDailyEventEnding();
			CancelDailyEventTrainEmpty();
			CancelDailyEventTrainFull ();
		}
		
		/// <summary>
		/// Example: BuildingId 12 gives "B12". The B, G and A prefixes keep building, guard and
		/// ability ids apart even when their numbers match.
		/// </summary>
		protected string GetBuildingNotificationId (BuildingModel building)
		{
			return string.Format ("B{0}", building.BuildingId);
		}
		
		protected string GetGuardNotificationId (CharacterModel character)
		{
			return string.Format ("G{0}", character.CharacterId);
		}
		
		protected string GetBattleAbilityNotificationId (BattleAbilityModel ability)
		{
			return string.Format ("A{0}", ability.AbilityId);
		}
	}
}
