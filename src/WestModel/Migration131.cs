/*
 * Gives saves without debug flags a new DebugFlags instance, and keeps any flags already present.
 */
namespace WestModel
{
    public class Migration131 : DrillModelMigration
    {
        public Migration131()
        {
            Version = "1.3.1";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            if (player.DebugFlags == null)
            {
                player.DebugFlags = new DebugFlags();
            }

            return base.Migrate(player, manager);
        }
    }
}
