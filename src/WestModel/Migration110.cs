/*
 * Rewrites map tile rewards from current mission data for each tile whose type and level have
 * data, then resets replays.
 */
namespace WestModel
{
	public class Migration110 : DrillModelMigration
    {
        public Migration110()
        {
            Version = "1.1.0";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // MapTiles is read without a null check, so it must be non-null here.
            for (int i = 0; i < player.Map.MapTiles.Count; i++)
            {
                // Modify all non-loot missions values
                MapTile tile = player.Map.MapTiles[i];
                MapMissionData missionData = manager.GameEconomyData.MapData.GetMapMissionData(tile.TileType, tile.Level);
                if (missionData != null)
                {
                    // Farms and prospectors take the base gold and goods rewards with no loot
                    // multiplier; player opponents keep their values.
                    if (tile.TileType == MapTileType.Farm || tile.TileType == MapTileType.Prospector)
                    {
                        tile.RaidRewardGold = missionData.GoldReward;
                        tile.RaidRewardGoods = missionData.GoodsReward;
                    }

                    // Draw time is set for all three types, including player opponents.
                    if (tile.TileType == MapTileType.Farm || tile.TileType == MapTileType.Prospector || tile.TileType == MapTileType.PlayerOpponent)
                        tile.RaidRewardTime = missionData.DrawTimeReward;
                }
            }

            // Reset replays
            player.ResetReplays();

            return base.Migrate(player, manager);
        }
    }
}
