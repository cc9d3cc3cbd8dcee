/*
 * Turns on merging for players who have finished the PVE tutorial; all other players are left
 * unchanged.
 */
namespace WestModel
{
	public class Migration062 : DrillModelMigration
	{
        public Migration062()
        {
            Version = "0.6.2";
        }

		public override bool Migrate(PlayerModel player, DrillModelManager manager)
		{
			// Enable combining if PVE completed
			if (player.Tutorial.PVECompleted)
				player.MergeAllowed = true;

			return base.Migrate(player, manager);
		}
	}
}
