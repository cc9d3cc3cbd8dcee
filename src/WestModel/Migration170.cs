/*
 * Changes two map tiles picked by position, unlocks the pumpkin vanity item and resets replays.
 */
namespace WestModel
{
    public class Migration170 : DrillModelMigration
    {
        public Migration170()
        {
            Version = "1.7.0";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Fix railroads
            var mapTiles = player.Map.MapTiles;
            for (int i = 0; i < mapTiles.Count; i++)
            {
                var tile = mapTiles[i];
                // The tile at x 27, y 0 loses its railroad; the tile at x 24, y 0 becomes an empty
                // tile on a raid-site railroad with no diamonds.
                if (tile != null && tile.GetX() == 27 && tile.GetY() == 0)
                {
                    tile.RailroadType = MapRailroadType.None;
                }

                if (tile != null && tile.GetX() == 24 && tile.GetY() == 0)
                {
                    tile.TileType = MapTileType.Empty;
                    tile.RailroadType = MapRailroadType.RaidSite;
                    tile.DiamondAmount = 0;
                }
            }

            // Add pumpkin to vanity items
            if (player.VanityItemsUnlocked == null)
                player.VanityItemsUnlocked = new System.Collections.Generic.List<BuildingType>();
            // Add does not check for an existing entry, so each run appends another pumpkin.
            player.VanityItemsUnlocked.Add(BuildingType.Pumpkin);

            // Reset replays
            player.ResetReplays();

            return base.Migrate(player, manager);
        }
    }
}
