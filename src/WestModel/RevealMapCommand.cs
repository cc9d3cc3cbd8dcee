/*
 * Reveals a map tile, paying with diamonds first through the ConsumeCurrencyCommand helpers when
 * needed. MapModel.Reveal fills the revealed-tiles list, which the caller can read but which is
 * kept out of JSON. After a successful reveal, the diamond spend is reported. An analytics event
 * then records the pony express level, the tile's gold reveal cost, and how many tiles are opened
 * versus still unrevealed.
 */
using System.Collections.Generic;
using BaseModel;

namespace WestModel
{
    public class RevealMapCommand : ConsumeCurrencyCommand
    {
        /// <summary>
        /// Filled through the out parameter of Reveal; null until Execute calls Reveal.
        /// </summary>
        private List<MapTile> revealedTiles;
        public RevealMapCommand()
        {

        }

        public RevealMapCommand(MapModel map) : base(map)
        {

        }

        public int X { get; set; }
        public int Y { get; set; }

        /// <summary>
        /// Ignored by Json.NET, so the result list is not serialized with the command.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<MapTile> RevealedTiles { get { return revealedTiles; } }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager dmm = manager as DrillModelManager;
            DrillModelResult result = UseDiamondsIfNeeded(dmm);
            if (result != DrillModelResult.OK)
            {
                return new DrillModelCommandRespond(this, result);
            }

            MapModel map = manager.GetModel<MapModel>(this.ModelId);
            result = map.Reveal(this.X, this.Y, out this.revealedTiles);
            if (result == DrillModelResult.OK)
            {
                ReportDiamondsIfUsed(dmm, "Map reveal");

                if (dmm.Analytics != null)
                {
                    PlayerModel player = dmm.Player;
                    Dictionary<string, string> analytics = new Dictionary<string, string>();
                    // Stays 0 when the town has no pony express building.
                    int ponyExpressLevel = 0;
                    BuildingModel ponyExpress = player.Town.GetBuilding(BuildingType.PonyExpress);
                    if (ponyExpress != null)
                    {
                        ponyExpressLevel = ponyExpress.Level;
                    }

                    // The cost comes from the level data for the tile's own PonyExpressLevel, not
                    // from the player's building level above.
                    int cost = dmm.GameEconomyData.MapData.GetMapLevelData(map.GetTile(this.X, this.Y).PonyExpressLevel).RevealCostGold;

                    List<MapTile> mapTiles = map.MapTiles;

                    int unrevealed = 0;

                    for (int i = 0; i < mapTiles.Count; i++)
                    {
                        if (mapTiles[i].TileType == MapTileType.Unrevealed)
                        {
                            unrevealed++;
                        }
                    }
                    // Opened tiles are all tiles that are not Unrevealed; for example, 40 tiles
                    // with 12 unrevealed report 28 opened.
                    int totalTiles = mapTiles.Count - unrevealed;

                    analytics.Add("player_xp_level", player.Level.ToString());
                    analytics.Add("pony_express_level", ponyExpressLevel.ToString());
                    analytics.Add("tiles_opened", totalTiles.ToString());
                    analytics.Add("tiles_unlocked_unrevealed", unrevealed.ToString());
                    analytics.Add("cost_in_gold", cost.ToString());
                    dmm.Analytics.CreateEvent("map_tile_opened", analytics);
                                        
                }
            }

            return new DrillModelCommandRespond(this, result);
        }
    }
}
