/*
 * Resets the player's replays for 1.4.0 and otherwise leaves all work to the base migration.
 */
namespace WestModel
{
    public class Migration140 : DrillModelMigration
    {
        public Migration140()
        {
            Version = "1.4.0";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Reset replays
            player.ResetReplays();

            return base.Migrate(player, manager);
        }
    }
}
