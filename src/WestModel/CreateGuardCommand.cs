/*
 * Creates one guard of CharacterType in the building given by ModelId. When UseDiamonds is set,
 * the base class first covers missing currency or blocking work with diamonds. The command reports
 * to analytics only when creation succeeds.
 */
using System;
using BaseModel;
using BaseModel.Utilities;

namespace WestModel
{
    /// <summary>
    /// Creates a new guard in given town/building
    /// </summary>
    [Serializable()]
    public class CreateGuardCommand : ConsumeCurrencyCommand
    {
        public CreateGuardCommand()
        {
        }

        public CreateGuardCommand(BuildingModel building) : base(building)
        {
        }

        public CharacterType CharacterType { get; set; }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = (DrillModelManager)manager;
            // A failure here stops the command before the building is touched, and the currency
            // result is returned.
            DrillModelResult useResult = UseDiamondsIfNeeded(drillManager);
            if (useResult != DrillModelResult.OK)
            {
                return new DrillModelCommandRespond(this, useResult);
            }

            BuildingModel model = manager.GetModel<BuildingModel>(ModelId);
            DrillModelResult result = model.CreateGuard(CharacterType, 1);
            if (result == DrillModelResult.OK)
            {
                // Both reports run after CreateGuard, so the diamond difference includes anything
                // it spent.
                ReportVirtualGoods(drillManager, "Buy " + CharacterType + " from Build Menu");
                ReportDiamondsIfUsed(drillManager, CharacterType + " buy");
            }

            return new DrillModelCommandRespond(this, result);
        }
    }
}
