/*
 * Marks every stored raid result as recovered, skipping that step when the list is null, then
 * clears replays before the base migration.
 */
namespace WestModel
{
    public class Migration071 : DrillModelMigration
    {
        public Migration071()
        {
            Version = "0.7.1";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            if (player.RaidResults != null)
            {
                for (int i = 0; i < player.RaidResults.Count; i++)
                {
                    player.RaidResults[i].IsRecovered = true;
                }
            }

            // Reset replays
            player.ResetReplays();

            return base.Migrate(player, manager);
        }
    }
}
