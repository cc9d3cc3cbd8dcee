/*
 * Works out which buildings get defense and production boosts through road networks that touch the
 * sheriff's office and the courthouse. UpdateGrid clears the boosts it set before. It then
 * flood-fills from each source building's border over a copied grid, giving each non-road building
 * reached a boost equal to the lowest road level on the route the walk took. GetBuilding clears
 * each cell it returns, so the copy acts as a visited set and must be recloned for every search.
 * FindBoostedRoute uses the same walk to collect the road tiles linked to one of those two
 * buildings.
 */
using System.Collections.Generic;

namespace WestModel
{

    public class RoadLogic
    {
        protected TownModel town;
        protected List<BuildingModel> boosted;
        /// <summary>
        /// originalGrid is the caller's array and is never written here; grid is a throwaway clone
        /// that each search uses up.
        /// </summary>
        protected TownObjectModel[] originalGrid;
        protected TownObjectModel[] grid;
        protected int gridWidth;
        protected int gridHeight;

        protected BuildingModel boostBuilding;

        public RoadLogic(TownModel town)
        {
            this.town = town;
            boosted = new List<BuildingModel>();
        }

        /// <summary>
        /// townGrid is read row-major, with cell (x, y) at y * gridWidth + x, so its length must be
        /// at least gridWidth * gridHeight.
        /// </summary>
        public void UpdateGrid(TownObjectModel[] townGrid, int gridWidth, int gridHeight)
        {
            originalGrid = townGrid;
            this.gridWidth = gridWidth;
            this.gridHeight = gridHeight;

            for (int i = 0; i < boosted.Count; i++)
            {
                boosted[i].SetBoostLevel(BuildingBoostType.Defense, 0);
                boosted[i].SetBoostLevel(BuildingBoostType.Production, 0);
            }
            boosted.Clear();

            BuildingModel sheriffs = town.GetBuilding(BuildingType.SheriffsOffice);
            if (sheriffs != null)
            {
                // Each search gets a fresh clone, because the sheriff's search clears the cells it
                // visits.
                grid = (TownObjectModel[])originalGrid.Clone();
                FindBoosted(sheriffs, BuildingBoostType.Defense);
            }

            BuildingModel courthouse = town.GetBuilding(BuildingType.Courthouse);
            if (courthouse != null)
            {
                grid = (TownObjectModel[])originalGrid.Clone();
                FindBoosted(courthouse, BuildingBoostType.Production);
            }

            grid = null;
        }

        protected void FindBoosted(BuildingModel building, BuildingBoostType type)
        {
            boostBuilding = building;
            int startX = (int)building.GridPosition.x;
            int startY = (int)building.GridPosition.y;
            // Only GridSize.x is used, so the footprint is treated as a size-by-size square. The
            // walk starts from the row just above, the row just below, the column just left and
            // the column just right.
            int size = building.GridSize.x;
            for (int i = 0; i < size; i++)
            {
                FindBoosted(startX + i, startY - 1, type, 0);
                FindBoosted(startX + i, startY + size, type, 0);
                FindBoosted(startX - 1, startY + i, type, 0);
                FindBoosted(startX + size, startY + i, type, 0);
            }
        }

        protected void FindBoosted(int x, int y, BuildingBoostType type, int level)
        {
            BuildingModel building = GetBuilding(x, y);
            if (building != null)
            {
                if (building.Type == BuildingType.Road)
                {
                    // Level 0 means no road has been seen yet. For example, roads of level 3 then
                    // 1 carry 1 onward, and a following level 2 road keeps it at 1.
                    if (level == 0 || building.Level < level)
                    {
                        level = building.Level;
                    }
                    FindBoosted(x - 1, y, type, level);
                    FindBoosted(x + 1, y, type, level);
                    FindBoosted(x, y - 1, type, level);
                    FindBoosted(x, y + 1, type, level);
                }
                else if (level > 0
                    && building.GetBoostLevel(type) < level
                    && building != boostBuilding)
                {
                    building.SetBoostLevel(type, level);
                    if (!boosted.Contains(building))
                    {
                        boosted.Add(building);
                    }
                }
            }
        }

        public BuildingModel GetBuilding(int x, int y)
        {
            if (x >= 0 && x < gridWidth && y >= 0 && y < gridHeight)
            {
                var obj = grid[y * gridWidth + x];
                if (obj is BuildingModel)
                {
                    // Clearing the cell marks it visited, so each road and building is reached
                    // once per clone and the recursion ends.
                    grid[y * gridWidth + x] = null;
                    return obj as BuildingModel;
                }
            }
            return null;
        }

        /// <summary>
        /// Needs UpdateGrid to have run first, since it clones originalGrid. Roads are appended to
        /// roadBlocks without clearing the list first.
        /// </summary>
        public void FindBoostedRoute(BuildingModel building, List<BuildingModel> roadBlocks)
        {

            if (building.Type == BuildingType.Courthouse || building.Type == BuildingType.SheriffsOffice)
            {
                grid = (TownObjectModel[])originalGrid.Clone();
                int startX = (int)building.GridPosition.x;
                int startY = (int)building.GridPosition.y;
                int size = building.GridSize.x;
                for (int i = 0; i < size; i++)
                {
                    FindBoostedRoute(startX + i, startY - 1, roadBlocks);
                    FindBoostedRoute(startX + i, startY + size, roadBlocks);
                    FindBoostedRoute(startX - 1, startY + i, roadBlocks);
                    FindBoostedRoute(startX + size, startY + i, roadBlocks);
                }
                grid = null;
            }
            else
            {
                // For any other building type the list is emptied and nothing is collected.
                roadBlocks.Clear();
            }
        }

        private void FindBoostedRoute(int x, int y, List<BuildingModel> roads)
        {
            BuildingModel building = GetBuilding(x, y);
            if (building != null && building.Type == BuildingType.Road)
            {
                roads.Add(building);
                FindBoostedRoute(x - 1, y, roads);
                FindBoostedRoute(x + 1, y, roads);
                FindBoostedRoute(x, y - 1, roads);
                FindBoostedRoute(x, y + 1, roads);
            }
        }
    }
}
