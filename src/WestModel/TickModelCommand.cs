/*
 * Checks the command's time against the manager's clock, logging a mismatch, then disconnects the
 * player or, without that flag, saves the player when Save is set.
 */
using BaseModel;

namespace WestModel
{
    public class TickModelCommand : ModelCommand
    {
        public bool Save { get; set; }
        public bool Disconnect { get; set; }

        public TickModelCommand()
        {
        }

        public TickModelCommand(bool save, bool disconnect)
        {
            Save = save;
            Disconnect = disconnect;
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager manager2 = manager as DrillModelManager;
            bool success = true;

            if (manager2.Time != Time)
            {
                success = false;
                manager2.Debug.LogError("Time mismatch, manager time " + manager2.Time + ", command time " + Time);
            }

            // A mismatch does not stop this step, and Disconnect's result replaces the earlier
            // success value, so a successful disconnect reports OK even after a time mismatch.
            if (Disconnect)
            {
                success = manager2.Disconnect(manager2.Time);
            }
            else if (Save)
            {
                manager2.Save(SaveType.Player);
            }

            return new DrillModelCommandRespond(this, success ? DrillModelResult.OK : DrillModelResult.Error);
        }
    }
}
