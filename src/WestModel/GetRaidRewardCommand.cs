/*
 * Grants a raid's reward to a player and, around that grant, counts filled daily-event wagons so
 * that each newly completed wagon is reported to analytics. Execute counts filled cow and horse
 * wagons before and after PlayerModel.RewardRaid, using the event's level data. It then emits one
 * analytics event per wagon gained, through SendAnalytics. When the reward succeeds it also
 * updates push notifications: a train-empty notice is cancelled if the raid carried a cattle
 * bonus, and a train-full notice is scheduled once the player holds enough event resource.
 */
using BaseModel;
using System.Collections.Generic;
using WestModel;

namespace WestModel
{
    public class GetRaidRewardCommand: ModelCommand
    {
        /// <summary>
        /// List the in-game notification's content, in different Language
        /// </summary>
        public Dictionary<string, string> DailyEventTrainFullMessageTranslations { get; set; }

        public GetRaidRewardCommand()
        {
        }
        public GetRaidRewardCommand(PlayerModel player)
            : base(player)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            PlayerModel player = manager.GetModel<PlayerModel>(ModelId);
            DrillModelManager dmm = manager as DrillModelManager;

            // These stay zero whenever the guard below does not pass, and they are compared with
            // the counts taken after the reward.
            int prevCars = 0;
            int prevHorseCars = 0;
            // Captured before RewardRaid so that the before and after wagon counts look up reward
            // data for the same raid site type.
            RaidSiteType raidSiteType = player.DailyEventModel.RaidSiteType;
            // Wagon counting runs only for a running daily event, a raid result with a cattle
            // bonus type other than None, and a manager with analytics attached.
            if ((player.RaidResultData != null)
                && (player.DailyEventModel != null)
                && (player.DailyEventModel.Running)
                && (player.RaidResultData.AttackerCattleBonusType != LivestockType.None)
                && (dmm.Analytics != null))
            {
                DailyEventModel dailyEventModel = player.DailyEventModel;
                DailyEventRewardData drd = dmm.GameEconomyData.GetDailyEventRewardData(raidSiteType);
                DailyEventRewardLevelData drld = drd.GetLevelData(dailyEventModel.EventLevel);

                int livestockCows = dailyEventModel.GetLivestock(LivestockType.Cow);
                int livestockHorses = dailyEventModel.GetLivestock(LivestockType.Horse);

                // GetCarsFilled turns a livestock count into a number of filled wagons, given the
                // per-wagon amount and the wagon count of the current event level.
                prevCars = dailyEventModel.GetCarsFilled(livestockCows, drld.CowAmountPerWagon, drld.CowWagons);
                prevHorseCars = dailyEventModel.GetCarsFilled(livestockHorses, drld.HorseAmountPerWagon, drld.HorseWagons);
            }

            // Read before RewardRaid, so the cancel step below reacts to the bonus the raid held
            // when the reward was claimed.
            bool previousDbaStatus = (player.RaidResultData.AttackerCattleBonusAmount > 0);
            // RewardRaid applies the reward; its result decides whether notifications are touched
            // and is returned to the caller.
            DrillModelResult result = player.RewardRaid();

            if ((player.RaidResultData != null)
                && (player.DailyEventModel != null)
                && (player.DailyEventModel.Running)
                && (player.RaidResultData.AttackerCattleBonusType != LivestockType.None)
                && (dmm.Analytics != null))
            {
                DailyEventModel dailyEventModel = player.DailyEventModel;
                DailyEventRewardData drd = dmm.GameEconomyData.GetDailyEventRewardData(raidSiteType);
                DailyEventRewardLevelData drld = drd.GetLevelData(dailyEventModel.EventLevel);

                int livestockCows = dailyEventModel.GetLivestock(LivestockType.Cow);
                int livestockHorses = dailyEventModel.GetLivestock(LivestockType.Horse);

                // Same lookup as before the reward, now reading the livestock totals after it.
                int currCars = dailyEventModel.GetCarsFilled(livestockCows, drld.CowAmountPerWagon, drld.CowWagons);
                int currHorseCars = dailyEventModel.GetCarsFilled(livestockHorses, drld.HorseAmountPerWagon, drld.HorseWagons);

                // Only a rise is reported; for example, 2 wagons before and 4 after send events
                // for wagons 3 and 4.
                if (currCars > prevCars)
                {
                    SendAnalytics(dmm, player, prevCars, currCars, LivestockType.Cow);
                }
                if (currHorseCars > prevHorseCars)
                {
                    SendAnalytics(dmm, player, prevHorseCars, currHorseCars, LivestockType.Horse);
                }

            }

            if (result == DrillModelResult.OK)
            {
                // A positive cattle bonus amount on the claimed raid cancels the scheduled
                // train-empty notice.
                if (previousDbaStatus == true)
                {
                    dmm.PushNotificationHelper.CancelDailyEventTrainEmpty();
                }

                if (player.DailyEventModel.HasPlayerEnoughDailyEventResource())
                {
                    // The translations property supplies the message text per language; the number
                    // is passed to the helper unchanged.
                    dmm.PushNotificationHelper.NotifyDailyEventTrainFull(DailyEventTrainFullMessageTranslations, 1200000);
                }
            }
            return new DrillModelCommandRespond(this, result);
        }

        /// <summary>
        /// Emits one daily_event_wagon_completed event per wagon index from carsBefore + 1 to
        /// carsAfter, each tagged with level, score, wagon number and type. When carsAfter is not
        /// above carsBefore, the loop emits nothing.
        /// </summary>
        private void SendAnalytics(DrillModelManager dmm, PlayerModel player, int carsBefore, int carsAfter, LivestockType livestockType)
        {
            for (int i = carsBefore + 1; i <= carsAfter; i++)
            {
                Dictionary<string, string> analytics = new Dictionary<string, string>();
                analytics.Add("player_xp_level", player.Level.ToString());
                analytics.Add("wanted_score", player.Score.ToString());
                analytics.Add("wagon_number", i.ToString());
                analytics.Add("type_of_wagon", livestockType.ToString());

                PosseModel posse = player.GetPosseModelActuallyIn();
                // The posse id is added only when the player is currently in a posse.
                if (posse != null)
                {
                    analytics.Add("posse_id", posse.Id);
                }
                dmm.Analytics.CreateEvent("daily_event_wagon_completed", analytics);
            }
        }
    }
}
