/*
 * Command that checks, in the visited town, that the object named by ModelId has really been
 * destroyed. A remaining positive hit point count logs a warning and flags a desync on the raid
 * logic, but the command itself always responds OK.
 */
using BaseModel;

namespace WestModel
{
    public class VerifyDestroyCommand : ModelCommand
    {
        public VerifyDestroyCommand()
        {
        }

        public VerifyDestroyCommand(TownObjectModel townObject)
            : base(townObject)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = manager as DrillModelManager;

            DrillModelManager visitManager = drillManager.VisitManager;
            DrillModelResult result = DrillModelResult.OK;

            // The lookup goes through VisitManager, since the raid runs on the visited town.
            TownObjectModel townObject = visitManager.GetModel<TownObjectModel>(this.ModelId);
            if (townObject.HitPoints > 0)
            {
                drillManager.Debug.LogWarning("building destroy mismatch");
                drillManager.RaidLogic.DesyncDetected = true;
            }

            return new DrillModelCommandRespond(this, result);
        }
    }
}
