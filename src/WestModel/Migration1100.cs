/*
 * Resets the player's replays for 1.10.0 and otherwise leaves all work to the base migration.
 */
namespace WestModel
{
    public class Migration1100 : DrillModelMigration
    {
        public Migration1100()
        {
            Version = "1.10.0";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Reset replays. 
            player.ResetReplays();

            return base.Migrate(player, manager);
        }
    }
}
