/*
 * Sets the reward of the raid site at x 0, y 23 to cows, refreshes it through the map, then resets
 * replays.
 */
namespace WestModel
{
    public class Migration200 : DrillModelMigration
    {
        public Migration200()
        {
            Version = "2.0.0";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Fix existing cattle battle at [0, 23]
            var mapTiles = player.Map.MapTiles;
            for (int i = 0; i < mapTiles.Count; i++)
            {
                var tile = mapTiles[i];
                // Only a tile at that spot carrying raid-site info is changed, and a warning is
                // logged for each one.
                if (tile != null && tile.GetX() == 0 && tile.GetY() == 23 && tile.RaidSiteInfo != null)
                {
                    manager.Debug.LogWarning("Set raid site at [0, 23] to cow");
                    tile.RaidSiteInfo.RewardType = LivestockType.Cow;
                    // The map gets its player reference before UpdateRaidSite, so the update runs
                    // with this player attached.
                    player.Map.Player = player;
                    player.Map.UpdateRaidSite(tile);
                }
            }

            // Reset replays
            player.ResetReplays();

            return base.Migrate(player, manager);
        }
    }
}
