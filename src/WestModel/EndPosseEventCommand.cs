/*
 * Ends the posse event given by ModelId. A missing event yields Error without touching the player.
 * Otherwise the event's own result is returned, and obsolete posse events are removed from the
 * player afterwards even if ending failed.
 */
using BaseModel;
using BaseModel.Utilities;
using System;

namespace WestModel
{
    /// <summary>
    /// Ends an event
    /// </summary>
    [Serializable()]
    public class EndPosseEventCommand : ModelCommand
    {
        public EndPosseEventCommand()
        {
        }

        public EndPosseEventCommand(PosseEventModel posseEvent) : base(posseEvent)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            PosseEventModel posseEvent = manager.GetModel<PosseEventModel>(ModelId);
            DrillModelResult result = DrillModelResult.OK;

            if (posseEvent == null)
            {
                result = DrillModelResult.Error;
            }
            else
            {
                result = posseEvent.EndEvent();
                DrillModelManager drillManager = (DrillModelManager)manager;
                drillManager.Player.RemoveObsoletePosseEvents();
            }

            return new DrillModelCommandRespond(this, result);
        }
    }
}
