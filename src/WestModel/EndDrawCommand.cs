/*
 * Ends the drawing session on the recruit model given by ModelId. It then schedules a
 * recruit-available push notification from the translated messages and the recruit's cooldown time
 * cast to int. The notification is scheduled whatever EndDraw returns, and that result is passed
 * back in the response.
 */
using BaseModel;
using BaseModel.Utilities;
using System;
using System.Collections.Generic;

namespace WestModel
{
    /// <summary>
    /// Ends drawing session
    /// </summary>
    [Serializable()]
    public class EndDrawCommand : ModelCommand
    {
        public EndDrawCommand()
        {
        }

        public EndDrawCommand(RecruitModel recruit) : base(recruit)
        {
        }

        public Dictionary<string, string> MessageTranslations { get; set; }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            RecruitModel recruit = manager.GetModel<RecruitModel>(ModelId);
            DrillModelResult result = recruit.EndDraw();
            DrillModelManager drillManager = (DrillModelManager)manager;
            drillManager.PushNotificationHelper.NotifyRecruitAvailable(
                MessageTranslations,
                (int)recruit.CooldownTime);
            return new DrillModelCommandRespond(this, result);
        }
    }
}
