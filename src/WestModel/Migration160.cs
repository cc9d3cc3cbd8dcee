/*
 * Resets the player's replays for 1.6.0 and otherwise leaves all work to the base migration.
 */
namespace WestModel
{
    public class Migration160 : DrillModelMigration
    {
        public Migration160()
        {
            Version = "1.6.0";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Reset replays
            player.ResetReplays();

            return base.Migrate(player, manager);
        }
    }
}
