/*
 * Adds a level-1 rail station to towns that have a courthouse but no rail station, placing it
 * where the initial player data puts one.
 */
namespace WestModel
{
    public class Migration133 : DrillModelMigration
    {
        public Migration133()
        {
            Version = "1.3.3";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            if (player.Town.GetBuilding(BuildingType.RailStation) == null 
                && player.Town.GetBuilding(BuildingType.Courthouse) != null)
            {
                var gameEconomyData = manager.GameEconomyData;
                var townBuildingData = gameEconomyData.InitialPlayerData.TownData.BuildingData;
                for (int i = 0; i < townBuildingData.Count; i++)
                {
                    // The loop does not stop at the first match, so each RailStation entry in the
                    // initial data spawns its own building.
                    if (townBuildingData[i].Type == BuildingType.RailStation)
                    {
                        player.Town.SpawnBuilding(BuildingType.RailStation, 1, new GridPosition(townBuildingData[i].GridPositionX, townBuildingData[i].GridPositionY));
                    }
                }
            }
            return base.Migrate(player, manager);
        }
    }
}
