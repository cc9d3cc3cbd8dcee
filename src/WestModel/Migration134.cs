/*
 * Creates a DailyEventModel for saves without one; SetManager precedes Initialize so the model is
 * set up with the manager.
 */
namespace WestModel
{
    public class Migration134 : DrillModelMigration
    {
        public Migration134()
        {
            Version = "1.3.4";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            if (player.DailyEventModel == null)
            {
                player.DailyEventModel = new DailyEventModel();
                player.DailyEventModel.SetManager(manager);
                player.DailyEventModel.Initialize();
            }

            return base.Migrate(player, manager);
        }
    }
}
