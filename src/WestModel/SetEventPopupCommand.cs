/*
 * Records on a posse event model whether its end and start popups have been shown, passing both
 * flags to SetPopups in one call and returning that call's result.
 */
using BaseModel;

namespace WestModel
{
    public class SetEventPopupCommand : ModelCommand
    {
        public bool EndPopup { get; set; }
        public bool StartPopup { get; set; }

        public SetEventPopupCommand()
        {
        }

        public SetEventPopupCommand(PosseEventModel eventModel)
            : base(eventModel)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            PosseEventModel eventModel = manager.GetModel<PosseEventModel>(ModelId);
            DrillModelResult result = eventModel.SetPopups(EndPopup, StartPopup);

            return new DrillModelCommandRespond(this, result);
        }
    }
}
