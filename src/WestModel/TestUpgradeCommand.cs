/*
 * Raises the player to a test state: the tutorial step is set to -1, a Pony Express and a Fort are
 * spawned if missing, the courthouse is raised to CourthouseLevel, every other building is raised
 * to the highest level that courthouse level allows, player level and score are raised, and a
 * fixed list of tutorial flags is set. Levels and score are only raised, never lowered.
 */
using BaseModel;

namespace WestModel
{
    public class TestUpgradeCommand : ModelCommand
    {
        public int PlayerLevel { get; set; }
        public int CourthouseLevel { get; set; }
        public int Score { get; set; }

        public TestUpgradeCommand()
        {
        }

        public TestUpgradeCommand(PlayerModel player)
            : base(player)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager manager2 = manager as DrillModelManager;

            PlayerModel player = manager.GetModel<PlayerModel>(ModelId);

            if (player.Tutorial.Step != -1)
            {
                player.Tutorial.SetStep(-1);
            }

            if (player.Town.GetBuilding(BuildingType.PonyExpress) == null)
            {
                // Fixed spawn positions are used; the missing-building checks mean repeated runs
                // spawn nothing new.
                player.Town.SpawnBuilding(BuildingType.PonyExpress, 1, new GridPosition(37, 17));
            }

            if (player.Town.GetBuilding(BuildingType.Fort) == null)
            {
                player.Town.SpawnBuilding(BuildingType.Fort, 1, new GridPosition(37, 21));
            }

            BuildingModel courthouse = player.Town.GetBuilding(BuildingType.Courthouse);

            // Reaching a level goes through BuildLevel followed by SetBuildComplete; the same pair
            // is used for the other buildings below.
            if (courthouse.Level < CourthouseLevel)
            {
                courthouse.BuildLevel = CourthouseLevel;
                courthouse.SetBuildComplete();
            }

            for (int i = 0; i < player.Town.Buildings.Count; i++)
            {
                BuildingModel building = player.Town.Buildings[i];

                // The courthouse is skipped because it was set above and is the reference for the
                // other buildings' limits.
                if (building.Type == BuildingType.Courthouse)
                {
                    continue;
                }

                BuildingData buildingData = manager2.GameEconomyData.GetBuildingData(building.Type);
                int maxLevel = 1;

                // Index 0 is skipped and maxLevel starts at 1. The scan stops at the first entry
                // needing more than CourthouseLevel; e.g. with requirements 1, 3, 5 at indices 1
                // to 3 and CourthouseLevel 4, maxLevel becomes the level of index 2.
                for (int j = 1; j < buildingData.LevelData.Count; j++)
                {
                    BuildingLevelData levelData = buildingData.LevelData[j];

                    if (levelData.CourthouseLevelRequired > CourthouseLevel)
                    {
                        break;
                    }

                    maxLevel = levelData.Level;
                }

                if (building.Level < maxLevel)
                {
                    building.BuildLevel = maxLevel;
                    building.SetBuildComplete();
                }
            }

            if (player.Level < PlayerLevel)
            {
                player.SetLevel(PlayerLevel);
            }

            if (Score > player.Score)
            {
                player.SetScore(Score);
            }

            // These flags are set unconditionally; PossesIntroduced is not among them.
            player.Tutorial.PVECompleted = true;
            player.Tutorial.PVPIntroduced = true;
            player.Tutorial.DeploymentPointsCompleted = true;
            player.Tutorial.PremiumDeckCompleted = true;
            player.Tutorial.CampsCompleted = true;
            player.Tutorial.RallyCompleted = true;
            player.Tutorial.PonyExpressCompleted = true;
            player.Tutorial.MergeWarningCompleted = true;
            player.Tutorial.TownRaidIntroduced = true;
            player.Tutorial.TrainStationTeased = true;
            player.Tutorial.TrainStationIntroduced = true;
            player.Tutorial.RailRoadIntroduced = true;
            player.Tutorial.RaidSiteIntroduced = true;
            player.Tutorial.EventsIntroduced = true;

            return new DrillModelCommandRespond(this, DrillModelResult.OK);
        }
    }
}
