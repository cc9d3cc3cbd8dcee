/*
 * Two plain records for PVE content: a mission with id, tile and raid site types, module objects,
 * level, file name and name, and a raid site module with type, grid size, level, file name and
 * module id.
 */
using System;
using System.Collections.Generic;

namespace WestModel
{
    public class PVEMission
    {
        public string Id { get; set; }
        public MapTileType Type { get; set; }
        public RaidSiteType RaidSiteType { get; set; }
        public List<RaidSiteModuleObject> RaidSiteModuleObjects { get; set; }
        public int Level { get; set; }
        public string FileName { get; set; }
        public string Name { get; set; }
    }

    public class RaidSiteModuleData
    {
        public string Id { get; set; }
        public RaidSiteModuleType Type { get; set; }
        public RaidSiteType RaidSiteType { get; set; }
        public GridSize GridSize { get; set; }
        public int Level { get; set; }
        public string FileName { get; set; }
        public string ModuleId { get; set; }
    }
}
