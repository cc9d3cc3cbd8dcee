/*
 * Upgrades saves to 0.3.4 by clearing replays and rerolling raid loot on each player-opponent map
 * tile from the mission data for that tile's level.
 */
namespace WestModel
{
    public class Migration034 : DrillModelMigration
    {
        public Migration034()
        {
            Version = "0.3.4";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Reset player replays
            player.ResetReplays();

            // Fetch loot towns
            var mapTiles = player.Map.MapTiles;
            var economyData = manager.GameEconomyData;
            // A null MapTiles gives a length of zero, so the loop is skipped.
            for (int i = 0, length = mapTiles?.Count ?? 0; i < length; i++)
            {
                if (mapTiles[i].PlayerOpponent != null)
                {
                    var data = economyData.MapData.GetMapMissionData(MapTileType.PlayerOpponent, mapTiles[i].PlayerOpponent.Level);
                    // Each multiplier is LootMultiplierMin plus Next() times the span from min to
                    // max; with min 0.5, max 1.5 and Next() at 0.25 it is 0.75, and a GoldReward
                    // of 100 then gives 75 after the int cast truncates.
                    var goldMultiplier = economyData.LootMultiplierMin + (player.Random.Next() * (economyData.LootMultiplierMax - economyData.LootMultiplierMin));
                    var goodsMultiplier = economyData.LootMultiplierMin + (player.Random.Next() * (economyData.LootMultiplierMax - economyData.LootMultiplierMin));
                    int gold = (int)(data.GoldReward * goldMultiplier);
                    int goods = (int)(data.GoodsReward * goodsMultiplier);
                    mapTiles[i].RaidRewardGold = gold;
                    mapTiles[i].RaidRewardGoods = goods;
                }
            }

            return base.Migrate(player, manager);
        }
    }
}
