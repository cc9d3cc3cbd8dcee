/*
 * Command that applies a combine card, identified by CardId, to the model named by ModelId. The
 * player's troops do the work, and their result is returned unchanged.
 */
using BaseModel;

namespace WestModel
{
    public class UseCombineCardCommand : ModelCommand
    {
        public string CardId { get; set; }

        public UseCombineCardCommand()
        {
        }

        public UseCombineCardCommand(DrillModelObject model)
            : base(model)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = manager as DrillModelManager;
            TroopsModel troops = drillManager.Player.Troops;
            // The as cast yields null for a model that is not a DrillModelObject, and that null is
            // passed on.
            DrillModelObject drillModel = drillManager.GetModel(this.ModelId) as DrillModelObject;

            DrillModelResult error = troops.UseCombineCard(this.CardId, drillModel);
            return new DrillModelCommandRespond(this, error);
        }
    }
}
