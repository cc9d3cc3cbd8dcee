/*
 * Command that starts upgrading a building to its next level, paying with diamonds first when
 * needed, then sends an upgrade push notification and reports the purchase. The payment runs
 * before the building is looked up, so a failed payment returns its error without touching the
 * building.
 */
using BaseModel;

namespace WestModel
{
    public class UpgradeBuildingCommand : ConsumeCurrencyCommand
    {
        public System.Collections.Generic.Dictionary<string, string> MessageTranslations { get; set; }

        public UpgradeBuildingCommand()
        {
        }

        public UpgradeBuildingCommand(BuildingModel building)
            : base(building)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = manager as DrillModelManager;

            DrillModelResult error = UseDiamondsIfNeeded(drillManager);
            if (error != DrillModelResult.OK)
            {
                return new DrillModelCommandRespond(this, error);
            }

            BuildingModel building = manager.GetModel<BuildingModel>(ModelId);
            // The target level is always Level + 1, and StartBuild's result becomes the command's
            // result.
            error = building.StartBuild(building.Level + 1, false);
            if (error == DrillModelResult.OK)
            {
                drillManager.PushNotificationHelper.NotifyBuildingUpgraded(MessageTranslations, building);
                // A Saloon upgrade that takes longer than ComebackTime cancels the pending
                // comeback notification.
                if (building.Type == BuildingType.Saloon &&
                    building.BuildTime > PushNotificationHelper.ComebackTime)
                {
                    drillManager.PushNotificationHelper.CancelComeback();
                }
                // Reporting and the notification happen only when StartBuild returned OK.
                ReportVirtualGoods(drillManager, "Upgrade " + building.Type + " lvl " + building.Level + " to lvl " + building.BuildLevel);
                ReportDiamondsIfUsed(drillManager, building.Type + " upgrade");
            }

            return new DrillModelCommandRespond(this, error);
        }
    }
}
