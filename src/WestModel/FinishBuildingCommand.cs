/*
 * Completes the construction or upgrade of the building given by ModelId. The diamond snapshot is
 * taken first. After a successful FinishBuild the building's upgrade notification is cancelled and
 * any diamond drop is reported as the building type's upgrade speedup.
 */
using System;
using System.Collections.Generic;
using BaseModel;
using BaseModel.Utilities;

namespace WestModel
{
    /// <summary>
    /// Finishes a built/upgrade to a building
    /// </summary>
    [Serializable()]
    public class FinishBuildingCommand : ConsumeCurrencyCommand
    {
        public FinishBuildingCommand()
        {
        }

        public FinishBuildingCommand(BuildingModel building) : base(building)
        {
        }

        public Dictionary<string, string> ComebackMessageTranslations { get; set; }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = (DrillModelManager)manager;
            InitInitialDiamonds(drillManager);
            BuildingModel building = manager.GetModel<BuildingModel>(ModelId);
            DrillModelResult result = building.FinishBuild();
            if (result == DrillModelResult.OK)
            {
                drillManager.PushNotificationHelper.CancelBuildingUpgraded(building);
                // Only a Saloon schedules the comeback notification, using
                // ComebackMessageTranslations.
                if (building.Type == BuildingType.Saloon)
                {
                    drillManager.PushNotificationHelper.NotifyComeback(ComebackMessageTranslations);
                }
                ReportDiamondsIfUsed(drillManager, building.Type + " upgrade speedup");
            }
            return new DrillModelCommandRespond(this, result);
        }
    }
}
