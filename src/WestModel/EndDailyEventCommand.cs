/*
 * Ends the daily event given by ModelId. It first computes reward points and, when analytics and
 * level data exist, reports the event's outcome. If the player has a current posse event and
 * earned points, it then marks participation and sends the points to the posse as a serialized
 * group command. Finally it ends the event and cancels its train notifications. The command always
 * returns OK, and points and livestock are read before EndEvent runs.
 */
using BaseModel;
using BaseModel.Utilities;
using System;
using System.Collections.Generic;

namespace WestModel
{
    /// <summary>
    /// Ends daily event and gives rewards
    /// </summary>
    [Serializable()]
    public class EndDailyEventCommand : ModelCommand
    {
        public EndDailyEventCommand()
        {
        }

        public EndDailyEventCommand(DailyEventModel eventModel) : base(eventModel)
        {
        }

        public string PosseNotification { get; set; }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = (DrillModelManager)manager;
            DailyEventModel eventModel = manager.GetModel<DailyEventModel>(ModelId);
            RaidSiteType raid = eventModel.RaidSiteType;
            int points = eventModel.CalculateDailyEventRewardPoints();
            // Reward settings for this raid site type at the event's level; a null result only
            // skips the analytics block.
            DailyEventRewardLevelData levelData = drillManager.GameEconomyData.GetDailyEventRewardData(raid).GetLevelData(eventModel.EventLevel);
            if (drillManager.Analytics != null && levelData != null)
            {
                PlayerModel player = drillManager.Player;
                Dictionary<string, string> eventArgs = new Dictionary<string, string>();
                eventArgs.Add("player_xp_level", player.Level.ToString());
                eventArgs.Add("wanted_score", player.Score.ToString());
                eventArgs.Add("posse_points", points.ToString());

                int cowAmount = eventModel.GetLivestock(LivestockType.Cow);
                int horseAmount = eventModel.GetLivestock(LivestockType.Horse);
                // The filled wagon counts for cows and horses are summed into cowWagons.
                int cowWagons = eventModel.GetCarsFilled(cowAmount, levelData.CowAmountPerWagon, levelData.CowWagons);
                cowWagons += eventModel.GetCarsFilled(horseAmount, levelData.HorseAmountPerWagon, levelData.HorseWagons);
                int wagons = levelData.CowWagons + levelData.HorseWagons;
                // This guards against division by zero. Integer division truncates: 3 filled of 4
                // wagons gives 75, and 2 of 3 gives 66.
                if (wagons > 0)
                {
                eventArgs.Add("wagons_completed_percentage", (cowWagons * 100 / wagons).ToString());
                }
                // Integer division by 1000 and then by 60 truncates, so 150000 becomes 2.
                eventArgs.Add("time_left", (eventModel.TimeAvailable / 1000 / 60).ToString());

                PosseModel posse = player.GetPosseModelActuallyIn();
                if (posse != null)
                {
                    eventArgs.Add("posse_id", posse.Id);
                }

                drillManager.Analytics.CreateEvent("daily_event_sent", eventArgs);
            }

            if (drillManager.Player.CurrentPosseEventModel != null)
            {
                PosseModel posse = drillManager.Player.GetPosseModelActuallyIn();
                // Stays 0 when the player is in no posse or is not listed as a member. That passes
                // the join check below whenever the event's start time is positive.
                long joinTimeStamp = 0L;

                if (posse != null)
                {
                    PosseMemberInfo member = posse.GetMember(drillManager.Player.HashedId);

                    if (member != null)
                    {
                        joinTimeStamp = member.JoinTimeStamp;
                    }
                }

                if (points > 0)
                {
                    // Points count only for members who joined before the posse event started, or
                    // who are in their first posse.
                    if (joinTimeStamp < drillManager.Player.CurrentPosseEventModel.StartTime || drillManager.Player.IsInFirstPosse)
                    {
                        drillManager.Player.CurrentPosseEventModel.Participated = true;
                        // Participation is recorded locally even without a server service; only
                        // sending the points needs both a server service and a posse.
                        if (drillManager.ServerService != null && drillManager.Player.GetPosseModelActuallyIn() != null)
                        {
                            AddPossePointsCommand addCommand = new AddPossePointsCommand();
                            addCommand.SenderId = drillManager.Player.HashedId;
                            addCommand.GroupId = drillManager.Player.GetPosseId();
                            addCommand.Points = points;
                            addCommand.Notification = PosseNotification;
                            JsonCommand command = new JsonCommand();
                            // The group command is wrapped as JSON together with its runtime type
                            // name.
                            command.Command = drillManager.GetMessageSerializer().SerializeObject(addCommand);
                            command.Type = addCommand.GetType().ToString();
                            drillManager.ServerService.SendGroupCommand(addCommand.GroupId, command);
                        }
                    }
                }
            }

            eventModel.EndEvent();
            drillManager.PushNotificationHelper.CancelDailyEventTrainNotificationsDueToTrainSend();

            return new DrillModelCommandRespond(this, DrillModelResult.OK);
        }
    }
}
