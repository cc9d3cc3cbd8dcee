/*
 * Ends a raid visit on either side of the connection. On the server, the outcome and injured
 * troops the client reported are handed to the raid logic before the visit ends; on the client,
 * the finished raid's outcome and injured troops are written back into this command's fields.
 * After EndVisit it schedules healing and recruit notifications. When analytics are present, it
 * sends a battle-end event for player opponents or named levels, plus a raid site event when the
 * attack target was a raid site.
 */
using System;
using System.Collections.Generic;
using BaseModel;
using BaseModel.Utilities;

namespace WestModel
{
    /// <summary>
    /// Command for ending a visit to raid
    /// </summary>
    [Serializable()]
    public class EndVisitCommand : ModelCommand
    {
        /// <summary>
        /// Translations for the recruit-available notification, used only when the raid granted
        /// bonus draw time.
        /// </summary>
        public Dictionary<string, string> MessageTranslations = null;

        /// <summary>
        /// Translations for the troops-healed notification, which is scheduled on every execution.
        /// </summary>
        public Dictionary<string, string> HealingMessageTranslations = null;

        /// <summary>
        /// Filled in on the client after the visit; on the server it is copied into the raid logic.
        /// </summary>
        public ClientResult ClientResult;

        public List<InjuredTroop> ClientInjuredTroops;

        public EndVisitCommand()
        {}

        /// <summary>
        /// Executes command.
        /// </summary>
        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = (DrillModelManager)manager;
            if (drillManager.Mode == ModelManagerMode.Server && drillManager.RaidLogic != null)
            {
                // Set before EndVisit runs, so the values are already in place while the visit
                // ends.
                drillManager.RaidLogic.ClientResult = ClientResult;
                drillManager.RaidLogic.ClientInjuredTroops = ClientInjuredTroops;
            }

            // Get the attack target before it is cleared in EndVisit
            MapTile attackTarget = drillManager.Player.Map.AttackTarget;

            // The raid logic reference is kept before EndVisit, so the client branch below still
            // has the raid that just ended even if the manager's reference changes.
            RaidLogic logic = drillManager.RaidLogic;

            bool result = drillManager.EndVisit();

            // Scheduled with the total healing time after the visit, whatever EndVisit returned.
            drillManager.PushNotificationHelper.NotifyTroopsHealed(
                HealingMessageTranslations,
                (int)drillManager.Player.Troops.TotalHealingTime);

            RaidResultData player = drillManager.Player.RaidResultData;
            if (drillManager.Mode == ModelManagerMode.Client && player != null && logic != null)
            {
                // Client mode only: the outcome comes from AttackerWon, so a lost attack sets
                // ClientResult.Lost.
                ClientResult = player.AttackerWon ? ClientResult.Won : ClientResult.Lost;
                ClientInjuredTroops = logic.InjuredTroops;
            }

            // The recruit notification is scheduled only when the raid granted bonus draw time.
            if (player != null && player.BonusDrawTime > 0)
            {
                drillManager.PushNotificationHelper.NotifyRecruitAvailable(
                    MessageTranslations,
                    (int)drillManager.Player.Recruit.CooldownTime);
            }

            if (drillManager.Analytics != null && player != null)
            {
                // Only battles against a player opponent or a named defender produce analytics
                // events; other visits send nothing.
                if (player.Target == MapTileType.PlayerOpponent ||
                    !String.IsNullOrEmpty(player.DefenderName))
                {
                    bool pvp = player.Target == MapTileType.PlayerOpponent;

                    // ********** pvp and pve analytics event **********
                    Dictionary<string, string> eventArgs = new Dictionary<string, string>();
                    if (pvp)
                    {
                        eventArgs.Add("enemy_courthouse_level", player.DefenderCourthouseLevel.ToString());
                        eventArgs.Add("enemy_xp_level", player.DefenderLevel.ToString());
                        eventArgs.Add("enemy_score", player.DefenderScore.ToString());
                    }
                    else
                    {
                        eventArgs.Add("level_name", player.DefenderName);
                        eventArgs.Add("level_xp_level", player.DefenderLevel.ToString());
                    }

                    DateTime now = DateTime.UtcNow;
                    // Year, month and day are taken in UTC and joined with dashes, without zero
                    // padding.
                    eventArgs.Add("date", string.Format("{0}-{1}-{2}",
                        now.Year, now.Month, now.Day));

                    eventArgs.Add("my_courthouse_level", player.AttackerCourthouseLevel.ToString());
                    eventArgs.Add("my_xp_level", player.AttackerLevel.ToString());
                    eventArgs.Add("my_score", player.AttackerScore.ToString());

                    eventArgs.Add("battle_won", player.AttackerWon ? "1" : "0");
                    eventArgs.Add("gold_stolen", player.AttackerBonusCoins.ToString());
                    eventArgs.Add("goods_stolen", player.AttackerBonusGoods.ToString());

                    eventArgs.Add("deployment_points", player.AttackerDeploymentPoints.ToString());

                    // The primary sidekick comes from a call with None as its argument; the
                    // secondary call passes the primary type.
                    CharacterType mostUsedTroop = player.GetMostUsedTroop(CharacterType.None);
                    eventArgs.Add("primary_sidekick", mostUsedTroop.ToString());
                    eventArgs.Add("secondary_sidekick", player.GetMostUsedTroop(mostUsedTroop).ToString());

                    // Each loop below adds five keys per troop type, for indices 1 to 5, such as
                    // gunslinger_1 to gunslinger_5.
                    for (int i = 1; i < 6; i++)
                    {
                        eventArgs.Add(string.Format("gunslinger_{0}", i), player.GetDetailedUsedTroopAmount(CharacterType.Gunslinger, i).ToString());
                    }

                    for (int i = 1; i < 6; i++)
                    {
                        eventArgs.Add(string.Format("tinman_{0}", i), player.GetDetailedUsedTroopAmount(CharacterType.TinMan, i).ToString());
                    }

                    for (int i = 1; i < 6; i++)
                    {
                        eventArgs.Add(string.Format("fortyniner_{0}", i), player.GetDetailedUsedTroopAmount(CharacterType.FortyNiner, i).ToString());
                    }

                    for (int i = 1; i < 6; i++)
                    {
                        eventArgs.Add(string.Format("gatlingun_{0}", i), player.GetDetailedUsedTroopAmount(CharacterType.GatlingGun, i).ToString());
                    }

                    for (int i = 1; i < 6; i++)
                    {
                        eventArgs.Add(string.Format("shaman_{0}", i), player.GetDetailedUsedTroopAmount(CharacterType.Shaman, i).ToString());
                    }

                    for (int i = 1; i < 6; i++)
                    {
                        eventArgs.Add(string.Format("mercenary_{0}", i), player.GetDetailedUsedTroopAmount(CharacterType.Mercenary, i).ToString());
                    }

                    for (int i = 1; i < 6; i++)
                    {
                        eventArgs.Add(string.Format("ranger_{0}", i), player.GetDetailedUsedTroopAmount(CharacterType.Ranger, i).ToString());
                    }

                    for (int i = 1; i < 6; i++)
                    {
                        eventArgs.Add(string.Format("wrangler_{0}", i), player.GetDetailedUsedTroopAmount(CharacterType.Wrangler, i).ToString());
                    }

                    for (int i = 1; i < 6; i++)
                    {
                        eventArgs.Add(string.Format("bigfoot_{0}", i), player.GetDetailedUsedTroopAmount(CharacterType.Bigfoot, i).ToString());
                    }

                    eventArgs.Add("tracking_id", player.TrackingId.ToString());
                    drillManager.Analytics.CreateEvent(pvp ? "pvp_battle_end" : "pve_battle_end", eventArgs);

                    // ********** Raid site event **********
                    if (attackTarget != null &&
                        attackTarget.TileType == MapTileType.RaidSite)
                    {
                        // The raid site event is sent only inside the branch above, using the
                        // target captured before EndVisit.
                        PlayerModel manPlayer = drillManager.Player;
                        Dictionary<string, string> eventArgs2 = new Dictionary<string, string>();
                        eventArgs2.Add("player_xp_level", manPlayer.Level.ToString());
                        eventArgs2.Add("wanted_score", manPlayer.Score.ToString());
                        eventArgs2.Add("raid_state", attackTarget.RaidSiteInfo.RaidState.ToString());
                        eventArgs2.Add("module_base", attackTarget.RaidSiteInfo.ModuleIds.Count.ToString());
                        // The reward amount appears under the key for its livestock type, and the
                        // other livestock key reports "0".
                        eventArgs2.Add("cows_reward",
                            attackTarget.RaidSiteInfo.RewardType == LivestockType.Cow ?
                            attackTarget.RaidSiteInfo.RewardAmount.ToString() : "0");
                        eventArgs2.Add("horses_reward",
                            attackTarget.RaidSiteInfo.RewardType == LivestockType.Horse ?
                            attackTarget.RaidSiteInfo.RewardAmount.ToString() : "0");
                        drillManager.Analytics.CreateEvent(
                            player.AttackerWon ? "raid_site_won" : "raid_site_lost", eventArgs2);
                    }
                }
            }

            // The boolean from EndVisit is mapped to OK or Error; the notifications and analytics
            // above run whether or not the visit ended successfully.
            return new DrillModelCommandRespond(this, result ? DrillModelResult.OK : DrillModelResult.Error);
        }
    }
}
