namespace WestModel
{
	/// <summary>
	/// Marks the pony express tutorial done for players who are past the tutorial and own the
	/// building.
	/// </summary>
	public class Migration051 : DrillModelMigration
	{
        public Migration051()
        {
            Version = "0.5.1";
        }

		public override bool Migrate(PlayerModel player, DrillModelManager manager)
		{
			// If we're not in tutorial and player has pony express, it's done
			if (player.Tutorial.Step < 0 && player.Town.GetBuilding(BuildingType.PonyExpress) != null)
			{
				player.Tutorial.PonyExpressCompleted = true;
			}

			return base.Migrate(player, manager);
		}
	}
}
