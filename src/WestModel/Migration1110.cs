/*
 * Resets the player's replays for 1.11.0 and otherwise leaves all work to the base migration.
 */
namespace WestModel
{
    public class Migration1110 : DrillModelMigration
    {
        public Migration1110()
        {
            Version = "1.11.0";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Reset replays
            player.ResetReplays();

            return base.Migrate(player, manager);
        }
    }
}
