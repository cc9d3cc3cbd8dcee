/*
 * Ends the recruit cooldown on the recruit model given by ModelId by calling FinishCooldown with
 * true. The diamond snapshot is taken first. On success the recruit-available notification is
 * cancelled and any diamond drop is reported as "Speed up Saloon draw".
 */
using System;
using BaseModel;
using BaseModel.Utilities;

namespace WestModel
{
    /// <summary>
    /// Finishes a cooldown to a recruit
    /// </summary>
    [Serializable()]
    public class FinishRecruitCooldownCommand : ConsumeCurrencyCommand
    {
        public FinishRecruitCooldownCommand()
        {
        }

        public FinishRecruitCooldownCommand(RecruitModel recruit) : base(recruit)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = (DrillModelManager)manager;
            InitInitialDiamonds(drillManager);
            RecruitModel recruit = manager.GetModel<RecruitModel>(ModelId);
            DrillModelResult result = recruit.FinishCooldown(true);
            if (result == DrillModelResult.OK)
            {
                drillManager.PushNotificationHelper.CancelRecruitAvailable();
                ReportDiamondsIfUsed(drillManager, "Speed up Saloon draw");
            }
            return new DrillModelCommandRespond(this, result);
        }
    }
}
