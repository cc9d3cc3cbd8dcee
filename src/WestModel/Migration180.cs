/*
 * Seeds the player's blackboard counters from current state so that progress already made counts
 * toward them: cards held, cards in eight troop families, vegetation removed, revealed map tiles
 * and connected towns. Replays are reset at the end.
 */
namespace WestModel
{
    public class Migration180 : DrillModelMigration
    {
        public Migration180()
        {
            Version = "1.8.0";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
			// The blackboard is set up here, before the SetCounter calls below use it.
			InitializeProperty(player, "Blackboard", new BlackboardModel());

            // The total is the number of entries in Cards, while the family counts below sum
            // GetCardAmount for each id.
            int totalCards = player.Troops.Cards.Count;
            // Each family sums GetCardAmount over the literal ids for levels 1 to 5; an id for any
            // other level is not counted.
            int gunslingers = player.Troops.GetCardAmount("Gunslinger_1") + player.Troops.GetCardAmount("Gunslinger_2") + player.Troops.GetCardAmount("Gunslinger_3") + player.Troops.GetCardAmount("Gunslinger_4") + player.Troops.GetCardAmount("Gunslinger_5");
            int tinmen = player.Troops.GetCardAmount("TinMan_1") + player.Troops.GetCardAmount("TinMan_2") + player.Troops.GetCardAmount("TinMan_3") + player.Troops.GetCardAmount("TinMan_4") + player.Troops.GetCardAmount("TinMan_5");
            int fortyNiners = player.Troops.GetCardAmount("FortyNiner_1") + player.Troops.GetCardAmount("FortyNiner_2") + player.Troops.GetCardAmount("FortyNiner_3") + player.Troops.GetCardAmount("FortyNiner_4") + player.Troops.GetCardAmount("FortyNiner_5");
            int wranglers = player.Troops.GetCardAmount("Wrangler_1") + player.Troops.GetCardAmount("Wrangler_2") + player.Troops.GetCardAmount("Wrangler_3") + player.Troops.GetCardAmount("Wrangler_4") + player.Troops.GetCardAmount("Wrangler_5");
            int gatlingGuns = player.Troops.GetCardAmount("GatlingGun_1") + player.Troops.GetCardAmount("GatlingGun_2") + player.Troops.GetCardAmount("GatlingGun_3") + player.Troops.GetCardAmount("GatlingGun_4") + player.Troops.GetCardAmount("GatlingGun_5");
            int shamans = player.Troops.GetCardAmount("Shaman_1") + player.Troops.GetCardAmount("Shaman_2") + player.Troops.GetCardAmount("Shaman_3") + player.Troops.GetCardAmount("Shaman_4") + player.Troops.GetCardAmount("Shaman_5");
            int mercenaries = player.Troops.GetCardAmount("Mercenary_1") + player.Troops.GetCardAmount("Mercenary_2") + player.Troops.GetCardAmount("Mercenary_3") + player.Troops.GetCardAmount("Mercenary_4") + player.Troops.GetCardAmount("Mercenary_5");
            int rangers = player.Troops.GetCardAmount("Ranger_1") + player.Troops.GetCardAmount("Ranger_2") + player.Troops.GetCardAmount("Ranger_3") + player.Troops.GetCardAmount("Ranger_4") + player.Troops.GetCardAmount("Ranger_5");

			player.Blackboard.SetCounter("Counter.Cards.Collected", totalCards);
			player.Blackboard.SetCounter("Counter.Gunslingers.Collected", gunslingers);
			player.Blackboard.SetCounter("Counter.Tinmen.Collected", tinmen);
			player.Blackboard.SetCounter("Counter.FortyNiners.Collected", fortyNiners);
			player.Blackboard.SetCounter("Counter.Wranglers.Collected", wranglers);
			player.Blackboard.SetCounter("Counter.GatlingGuns.Collected", gatlingGuns);
			player.Blackboard.SetCounter("Counter.Shamans.Collected", shamans);
			player.Blackboard.SetCounter("Counter.Mercenaries.Collected", mercenaries);
			player.Blackboard.SetCounter("Counter.Rangers.Collected", rangers);

            int totalVegetation = manager.GameEconomyData.InitialPlayerData.TownData.VegetationData.Count;
            // Removed vegetation is the initial count minus what remains: 40 in the initial data
            // and 33 in the town give 7. It goes negative if the town holds more than the initial
            // data lists.
            int removedVegetation = totalVegetation - player.Town.Vegetations.Count;

			player.Blackboard.SetCounter("Counter.RemoveVegetation", removedVegetation);

			int numRevealedTiles = 0;
			int numConnectedTowns = 0;

			// MapTiles and each tile are used without null checks, so both must be non-null.
			for (int i = 0; i < player.Map.MapTiles.Count; i++)
			{
				var tile = player.Map.MapTiles[i];

				// A tile counts as revealed when it is one of these five types; other types,
				// opened raid sites among them, are not counted.
				if (tile.TileType == MapTileType.Farm ||
					tile.TileType == MapTileType.OwnFarm ||
					tile.TileType == MapTileType.OwnProspector ||
					tile.TileType == MapTileType.PlayerOpponent ||
					tile.TileType == MapTileType.Prospector)
				{
					numRevealedTiles++;
				}

				// Each opened tile other than Home counts as a connected town, whatever its type.
				if (tile.Opened && tile.TileType != MapTileType.Home)
				{
					numConnectedTowns++;
				}
			}

			player.Blackboard.SetCounter("Counter.RevealeMap", numRevealedTiles);
			player.Blackboard.SetCounter("Counter.ConnectRailroad", numConnectedTowns);

			// Reset replays
			player.ResetReplays();

            return base.Migrate(player, manager);
        }
    }
}
