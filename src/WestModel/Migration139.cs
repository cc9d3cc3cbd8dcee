/*
 * Recomputes display levels of opened raid-site tiles that have raid info, from the player's level
 * and the cattle battle difficulty.
 */
namespace WestModel
{
	public class Migration139 : DrillModelMigration
	{
        public Migration139()
        {
            Version = "1.3.9";
        }

		public override bool Migrate(PlayerModel player, DrillModelManager manager)
		{
            var mapTiles = player.Map.MapTiles;
			var gameEconomyData = manager.GameEconomyData;

			// Update cattle battles' display levels to match difficulties.
			for (int i = 0; i < mapTiles.Count; i++)
            {
                var tile = mapTiles[i];
                if (tile != null && tile.RaidSiteInfo != null && tile.Opened && tile.TileType == MapTileType.RaidSite)
                {
                    var cattleBattle = gameEconomyData.GetRaidSiteData(RaidSiteType.CattleBattle);
					var state = cattleBattle.GetDifficultyData(tile.RaidSiteInfo.RaidState);

					// The level is player level plus RaidState minus one, or just player level
					// with no difficulty data: level 10 at raid state 3 gives 12. Cattle battle
					// data is used for every such tile.
					tile.DisplayLevel = player.Level + ((state == null) ? 0 : state.RaidState - 1);
                }
            }

            return base.Migrate(player, manager);
        }
    }
}
