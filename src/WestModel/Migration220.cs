/*
 * Resets replays during migration; the post-migration step applies the latest posse event's raid
 * site type to the daily event and to every map raid site.
 */
namespace WestModel
{
    public class Migration220 : DrillModelMigration
    {
        public Migration220()
        {
            Version = "2.2.0";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
			// Reset replays
			player.ResetReplays();
			return base.Migrate(player, manager);
        }

		public override bool PostMigrate(PlayerModel player, DrillModelManager manager)
        {
			var mapTiles = player.Map.MapTiles;
			var gameEconomyData = manager.GameEconomyData;

			// The latest event is chosen by the player's timestamp and used without a null check,
			// so one must exist.
			var currentEvent = gameEconomyData.PosseEventData.GetLatestEvent(player.TimeStamp);
			RaidSiteType raidType = currentEvent.RaidSiteType;

			if (player.DailyEventModel != null)
				player.DailyEventModel.RaidSiteType = raidType;

			for (int i = 0; i < (mapTiles?.Count ?? 0); i++)
			{
				if (mapTiles[i].RaidSiteInfo != null)
					mapTiles[i].RaidSiteInfo.RaidSiteType = raidType;
			}

			// A GoldRush event also resets the map's raid sites, after the types are assigned.
			if (raidType == RaidSiteType.GoldRush)
				player.Map.ResetRaidSites();

			return base.PostMigrate(player, manager);
        }
    }
}
