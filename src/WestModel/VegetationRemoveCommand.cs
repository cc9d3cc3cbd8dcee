/*
 * Command that starts removing a vegetation object, charging diamonds first when needed. A payment
 * error returns before the vegetation is looked up. Diamond use is reported only when StartRemove
 * succeeds, and StartRemove's result becomes the command's result.
 */
using BaseModel;

namespace WestModel
{
    public class VegetationRemoveCommand : ConsumeCurrencyCommand
    {
        public VegetationRemoveCommand()
        {
        }

        public VegetationRemoveCommand(VegetationModel vegetation)
            : base(vegetation)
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

            VegetationModel vegetation = manager.GetModel<VegetationModel>(ModelId);
            error = vegetation.StartRemove();
            if (error == DrillModelResult.OK)
            {
                ReportDiamondsIfUsed(drillManager, "Vegetation remove");
            }

            return new DrillModelCommandRespond(this, error);
        }
    }
}
