/*
 * Resets the player's replays for 1.2.0, then runs the base migration.
 */
namespace WestModel
{
	public class Migration120 : DrillModelMigration
	{
		public Migration120()
		{
			Version = "1.2.0";
		}

		public override bool Migrate(PlayerModel player, DrillModelManager manager)
		{
			// Reset replays
			player.ResetReplays();

			return base.Migrate(player, manager);
		}
	}
}
