using System.Collections.Generic;

/// <summary>
/// Holds one module's size, level and placed contents, whose positions can be moved as a whole.
/// </summary>
public class RaidSiteModule
{
    public string Id { get; set; }
    public RaidSiteModuleType Type { get; set; }
    public WestModel.RaidSiteType RaidSiteType { get; set; }
    public int Level { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public List<WestModel.BuildingModel> Buildings { get; set; }
    public List<WestModel.VegetationModel> Vegetations { get; set; }
    public List<WestModel.SpawnPoint> SpawnPoints { get; set; }
    public List<WestModel.BlockerObject> BlockerObjects { get; set; }
    public List<WestModel.CustomObject> CustomObjects { get; set; }

    /// <summary>
    /// Shifts every placed element by offset and skips any null list; missionWidth and
    /// missionHeight only affect CustomObjects, which use scaled world coordinates rather than grid
    /// cells.
    /// </summary>
    public void Offset(WestModel.GridPosition offset, int missionWidth, int missionHeight)
    {
        if (Buildings != null)
        {
            for (int i = 0; i < Buildings.Count; i++)
            {
                Buildings[i].GridPosition = Buildings[i].GridPosition + offset;
            }
        }

        if (Vegetations != null)
        {
            for (int i = 0; i < Vegetations.Count; i++)
            {
                Vegetations[i].GridPosition = Vegetations[i].GridPosition + offset;
            }
        }

        if (SpawnPoints != null)
        {
            for (int i = 0; i < SpawnPoints.Count; i++)
            {
                var spawnPoint = SpawnPoints[i];
                spawnPoint.Position = spawnPoint.Position + offset;

                // Waypoints move with their spawn point, so the path keeps the same shape relative
                // to it.
                if (spawnPoint.Waypoints != null)
                {
                    for (int j = 0; j < spawnPoint.Waypoints.Count; j++)
                    {
                        spawnPoint.Waypoints[j] = spawnPoint.Waypoints[j] + offset;
                    }
                }
            }
        }

        if (BlockerObjects != null)
        {
            for (int i = 0; i < BlockerObjects.Count; i++)
            {
                BlockerObjects[i].Position = BlockerObjects[i].Position + offset;
            }
        }

        if(CustomObjects != null)
        {
            for (int i = 0; i < CustomObjects.Count; i++)
            {
                var cos = CustomObjects[i];
                // This shift adds half the size difference between module and mission, and it is
                // the same for every object in the loop.
                var posX = offset.x + (Width - missionWidth) * 0.5f;
                var posZ = offset.y + (Height - missionHeight) * 0.5f;
                // The grid shift is turned 45 degrees (0.7071 is about the cosine of 45 degrees)
                // and scaled by 10; for example, offset (2,0) with equal sizes adds 14.142 to PX
                // and subtracts 14.142 from PZ.
                cos.PX += (posX + posZ) * 0.7071f * 10;
                cos.PZ += (posZ - posX) * 0.7071f * 10;
            }
        }
    }
}
