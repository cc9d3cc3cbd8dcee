/*
 * Collects map tuning tables: per-level map data indexed from 0, mission rewards keyed by tile
 * type and level, spawn points, railroad nodes and diamond spawn tiers. Lookups are linear scans
 * that return null when nothing fits, and GetDiamondSpawn reorders the shared DiamondSpawns list
 * in place on every call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WestModel
{
    public class MapData
    {
        public List<MapLevelData> MapLevelData { get; set; }
        public List<MapMissionData> MapMissionData { get; set; }
        public List<MapSpawnPoint> MapSpawnPoints { get; set; }
        public List<RailroadNode> RailroadNodes { get; set; }

        public List<DiamondSpawn> DiamondSpawns { get; set; }

        /// <summary>
        /// Creates all five lists, so lookups and adds work on a fresh instance.
        /// </summary>
        public MapData()
        {
            MapLevelData = new List<WestModel.MapLevelData>();
            MapMissionData = new List<WestModel.MapMissionData>();
            MapSpawnPoints = new List<WestModel.MapSpawnPoint>();
            DiamondSpawns = new List<WestModel.DiamondSpawn>();
            RailroadNodes = new List<WestModel.RailroadNode>();
        }

        /// <summary>
        /// Sorts DiamondSpawns by SpawnedDiamondAmount from high to low, then returns the first
        /// tier at or below diamondsSpawned, which is the highest threshold reached. With tiers 0,
        /// 10 and 50 and 25 diamonds spawned, 50 is skipped and the 10 tier is returned; if every
        /// threshold is above the count, the result is null. The sort changes the list's order for
        /// every other reader.
        /// </summary>
        public DiamondSpawn GetDiamondSpawn(int diamondsSpawned)
        {
            DiamondSpawns.Sort((DiamondSpawn x, DiamondSpawn y) => { return y.SpawnedDiamondAmount.CompareTo(x.SpawnedDiamondAmount); });
            for (int i = 0; i < DiamondSpawns.Count; ++i)
            {
                var spawnData = DiamondSpawns[i];
                if (spawnData.SpawnedDiamondAmount <= diamondsSpawned)
                {
                    return spawnData;
                }
            }

            return null;
        }

        public int GetMaxLevel()
        {
            return MapLevelData.Count;
        }

        /// <summary>
        /// The index is 0-based and taken as a list position, not matched against the Level
        /// property; out-of-range values return null.
        /// </summary>
        public MapLevelData GetMapLevelData(int level)
        {
            if (level >= 0 && level < MapLevelData.Count)
            {
                return MapLevelData[level];
            }

            return null;
        }

        /// <summary>
        /// The first entry matching both tile type and mission level wins; no match returns null.
        /// </summary>
        public MapMissionData GetMapMissionData(MapTileType type, int level)
        {
            for (int i = 0; i < MapMissionData.Count; ++i)
            {
                if (MapMissionData[i].MissionType == type && MapMissionData[i].MissionLevel == level)
                {
                    return MapMissionData[i];
                }
            }

            return null;
        }
		
    }

    public class NewsIssue
    {
        public int IssueNumber { get; set; }
        public int DiamondReward { get; set; }
    }

    /// <summary>
    /// One tier of diamond spawning; SpawnedDiamondAmount is the threshold that GetDiamondSpawn
    /// sorts by and compares against.
    /// </summary>
    public class DiamondSpawn
    {
        public int SpawnedDiamondAmount { get; set; }
        public int MaxAmountBagsOnMap { get; set; }
        public int MinDiamondsInBag { get; set; }
        public int MaxDiamondsInBag { get; set; }
        public int BagIntervalMin { get; set; }
        public int BagIntervalMax { get; set; }
    }

    public class MapSpawnPoint
    {
        public int Id { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Distance { get; set; }
    }

    public class RailroadNode
    {
        public int Id { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public int Parent { get; set; }
        public bool Opened { get; set; }
        public bool RaidSite { get; set; }
        public LivestockType RewardType { get; set; }

        public RailroadNode()
        {
        }

        /// <summary>
        /// Copies each of the seven properties one by one, so a property added to RailroadNode must
        /// be added here too, or copies will leave it at its default.
        /// </summary>
        public RailroadNode(RailroadNode node)
        {
            Id = node.Id;
            X = node.X;
            Y = node.Y;
            Parent = node.Parent;
            Opened = node.Opened;
            RaidSite = node.RaidSite;
            RewardType = node.RewardType;
        }
    }

    public class MapLevelData
    {
        public int Level { get; set; }
        public int NewLands { get; set; }
        public int OpenLands { get; set; }
        public int FarmTotal { get; set; }
        public int ProspectorTotal { get; set; }
        public int SaloonTotal { get; set; }
        public int PlayerOpponent { get; set; }
        public int DeadOrAlive { get; set; }
        public int RetakeFarm { get; set; }
        public int RetakeProspector { get; set; }
        public int RetakePlayerOpponent { get; set; }
        public int RespawnFarm { get; set; }
        public int RespawnProspector { get; set; }
        public int RespawnPlayerOpponent { get; set; }
        public int RevealCostGold { get; set; }
        public int RevealCostGoods { get; set; }

        public MapLevelData()
        {
        }
    }

    public class MapMissionData
    {
        public MapTileType MissionType { get; set; }
        public int MissionLevel { get; set; }
        public int GoldReward { get; set; }
        public int GoodsReward { get; set; }
        public int SteelReward { get; set; }
        public int WantedPoints { get; set; }
        public int WantedPointsLost { get; set; }
        public int GoldPerHour { get; set; }
        public int GoodsPerHour { get; set; }
        public int DrawTimeReward { get; set; }
    }
}
