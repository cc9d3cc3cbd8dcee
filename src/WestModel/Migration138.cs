/*
 * Passes InitializeProperty a new Livestock for ClaimedRewards on the daily event model, which
 * 1.3.4 creates when missing.
 */
namespace WestModel
{
    public class Migration138 : DrillModelMigration
    {
        public Migration138()
        {
            Version = "1.3.8";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            InitializeProperty(player.DailyEventModel, "ClaimedRewards", new Livestock());

            return base.Migrate(player, manager);
        }
    }
}
