/*
 * Starts a daily event and, only when the start succeeds, schedules two local push notifications
 * and logs a daily_event_ordered analytics event with level, wanted score and, if the player is in
 * a posse, its id. The result of StartEvent is returned either way.
 */
using System.Collections.Generic;
using BaseModel;

namespace WestModel
{
    public class StartDailyEventCommand : ModelCommand
    {
        public Dictionary<string, string> DailyEventEndingMessageTranslations { get; set; }
        public Dictionary<string, string> DailyEventTrainEmptyMessageTranslations { get; set; }

        public StartDailyEventCommand()
        {
        }

        public StartDailyEventCommand(DailyEventModel eventModel)
            : base(eventModel)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager manager2 = manager as DrillModelManager;

            DailyEventModel eventModel = manager.GetModel<DailyEventModel>(ModelId);
            DrillModelResult result = eventModel.StartEvent();

            // Read after StartEvent, one hour before the event's available time runs out; e.g.
            // 5400000 available gives a notification delay of 1800000. The long result is cast to
            // int.
            int durationLeftNotificationTime = (int)(eventModel.TimeAvailable - 3600000L);

            if (result == DrillModelResult.OK)
            {
                // If the event lasts an hour or less the value is zero or negative and no ending
                // notification is scheduled.
                if (durationLeftNotificationTime > 0)
                {
                    manager2.PushNotificationHelper.NotifyDailyEventEnding(DailyEventEndingMessageTranslations,
                        durationLeftNotificationTime);
                }

                manager2.PushNotificationHelper.NotifyDailyEventTrainEmpty(DailyEventTrainEmptyMessageTranslations,
                    3600000); // Notify local push after 1 hour.
            }

            // Analytics is tied to the same success check, so a failed start sends nothing.
            if (result == DrillModelResult.OK && manager2.Analytics != null)
            {
                PlayerModel player = manager2.Player;
                Dictionary<string, string> eventParameters = new Dictionary<string, string>();
                eventParameters.Add("player_xp_level", player.Level.ToString());
                eventParameters.Add("wanted_score", player.Score.ToString());
                PosseModel posse = player.GetPosseModelActuallyIn();

                if (posse != null)
                {
                    eventParameters.Add("posse_id", posse.Id);
                }

                manager2.Analytics.CreateEvent("daily_event_ordered", eventParameters);
            }

            return new DrillModelCommandRespond(this, result);
        }
    }
}
