/*
 * Upgrades to 0.4.0 by discarding all stored raid results and clearing the new-results flag, then
 * runs the base migration.
 */
namespace WestModel
{
    public class Migration040 : DrillModelMigration
    {
        public Migration040()
        {
            Version = "0.4.0";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            player.RaidResults.Clear();
            player.HasNewRaidResults = false;
            return base.Migrate(player, manager);
        }
    }
}
