/*
 * Passes InitializeProperty a new empty PosseEventModel list for the player's property named
 * PosseEvents.
 */
namespace WestModel
{
    public class Migration136 : DrillModelMigration
    {
        public Migration136()
        {
            Version = "1.3.6";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            InitializeProperty(player, "PosseEvents", new BaseModel.ModelList<PosseEventModel>());

            return base.Migrate(player, manager);
        }
    }
}
