/*
 * Resets the player's replays for 1.5.0 and otherwise leaves all work to the base migration.
 */
namespace WestModel
{
    public class Migration150 : DrillModelMigration
    {
        public Migration150()
        {
            Version = "1.5.0";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Reset replays
            player.ResetReplays();

            return base.Migrate(player, manager);
        }
    }
}
