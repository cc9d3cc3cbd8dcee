/*
 * Adds the number of opened raid-site tiles to RaidSitesOpened, skipping null tiles; the count
 * adds to the stored value rather than replacing it.
 */
namespace WestModel
{
    public class Migration137 : DrillModelMigration
    {
        public Migration137()
        {
            Version = "1.3.7";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
			// Count raid sites that has been opened.
			var mapTiles = player.Map.MapTiles;
			for (int i = 0; i < mapTiles.Count; i++)
			{
				var tile = mapTiles[i];
				if (tile != null && tile.Opened && tile.TileType == MapTileType.RaidSite)
					player.RaidSitesOpened++;
			}

            return base.Migrate(player, manager);
        }
    }
}
