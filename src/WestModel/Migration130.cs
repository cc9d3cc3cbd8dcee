/*
 * Sets steel rewards on farm and prospector tiles from mission data, resets replays, and creates
 * the Steel currency for saves without one.
 */
namespace WestModel
{
    public class Migration130 : DrillModelMigration
    {
        public Migration130()
        {
            Version = "1.3.0";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Modify all non-loot missions values
            for (int i = 0; i < player.Map.MapTiles.Count; i++)
            {
                MapTile tile = player.Map.MapTiles[i];
                MapMissionData missionData = manager.GameEconomyData.MapData.GetMapMissionData(tile.TileType, tile.Level);
                if (missionData != null)
                {
                    // Only the steel reward is touched; gold, goods and draw time on these tiles
                    // stay as they are.
                    if (tile.TileType == MapTileType.Farm || tile.TileType == MapTileType.Prospector)
                        tile.RaidRewardSteel = missionData.SteelReward;
                }
            }

            // Reset replays
            player.ResetReplays();

            // Add steel field
            if (player.Steel == null)
            {
                // SetManager comes before Initialize, so the new currency is already linked to the
                // manager when it initializes.
                player.Steel = new CurrencyModel(CurrencyType.Steel);
                player.Steel.SetManager(manager);
                player.Steel.Initialize();
            }

            return base.Migrate(player, manager);
        }
    }
}
