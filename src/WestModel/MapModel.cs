/*
 * Holds the state of a square tile map around a home tile and advances it over time. It builds the
 * starting map, hides generated content under clouds until the player pays to reveal it, re-spawns
 * enemy farms, prospectors and opponents on timers, and drops diamond bags. Tiles live in two
 * places: the serialized MapTiles list and MapTileArray, a SizeX by SizeY grid that
 * GenerateTileArray rebuilds and most lookups go through. Initialize seeds Random and calls
 * InitMap; SetPlayer must run before Start or Tick, which read Player. Attack stores AttackTarget,
 * and ResetAttackTarget later settles the raid and creates RewardModels, whose changes are
 * forwarded as "rewards" notifications.
 */
using BaseModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace WestModel
{
    /// <summary>
    /// Members marked JsonIgnore are not saved. GenerateTileArray recomputes the center and grid
    /// from MapTiles, and Player is attached again through SetPlayer.
    /// </summary>
    public class MapModel : DrillModelObject
    {
        /// <summary>
        /// Only tiles with real content are kept here. GenerateTileArray places each one into the
        /// grid by its coordinates and fills every other grid cell with a None tile.
        /// CalculateClouds and TryAddTile append the grid's own tile objects here, so list and grid
        /// share instances.
        /// </summary>
        [JsonProperty("m")]
        public List<MapTile> MapTiles { get; set; }

        /// <summary>
        /// InitMap sets both sizes to 35, which puts the center at (35 - 1) / 2 = 17 on each axis.
        /// </summary>
        [JsonProperty("x")]
        public int SizeX { get; set; }

        [JsonProperty("y")]
        public int SizeY { get; set; }

        /// <summary>
        /// Derived from SizeX in InitMap and again in GenerateTileArray; it is not saved.
        /// </summary>
        [JsonIgnore]
        public int CenterX;

        [JsonIgnore]
        public int CenterY;

        public int BountyProgress { get; set; }

        public ModelList<RewardModel> RewardModels { get; set; }

        /// <summary>
        /// Set by Attack and read and cleared by ResetAttackTarget, so it is non-null only while a
        /// raid is in progress.
        /// </summary>
        public MapTile AttackTarget { get; set; }
        
        /// <summary>
        /// A running counter. SetRevealableTiles and OpenRemainingMap give each generated tile the
        /// next value, and tiles sharing a value are revealed together. Group 0 means the tile
        /// belongs to no group, and Reveal rejects such tiles.
        /// </summary>
        public int RevealGroupId { get; set; }

        public int CurrentLandAmount { get; set; }

        /// <summary>
        /// The radius of the square ring that FindClosestToCenter scans. It starts at 1 and only
        /// grows, and it is saved, so each search resumes from the last ring it reached.
        /// </summary>
        public int Range { get; set; }

        /// <summary>
        /// Only ever raised, in Handlechange and Start. It selects the MapLevelData row for respawn
        /// intervals, retake quotas and reveal costs.
        /// </summary>
        public int PonyExpressLevel { get; set; }

        public int CurrentCheckTime { get; set; }

        public int CheckInterval { get; set; }

        [JsonIgnore]
        public int RevealedAtOneTime = 3;

        /// <summary>
        /// All map randomness draws from this generator. Initialize seeds it from the manager.
        /// Callers use Random.Next() as a fraction that scales a min-to-max range.
        /// </summary>
        public ModelRandom Random { get; set; }

        [JsonProperty("b")]
        [JsonIgnore]
        public MapTile[,] MapTileArray { get; protected set; }

        /// <summary>
        /// Content generated for spawn points but still hidden under Unrevealed tiles.
        /// GetAvailableTile pulls an entry out when its group is revealed.
        /// </summary>
        public List<MapTile> AvailableTiles { get; set; }

        public int[] OpenedLandsAmount { get; set; }

        public bool Initialized { get; set; }

        /// <summary>
        /// These four timers count down in milliseconds. Tick decrements them, and ResetSpawnTimers
        /// sets them to their full intervals.
        /// </summary>
        public long CurrentFarmTime { get; set; }

        public long CurrentProspectorTime { get; set; }

        public long CurrentOpponentTime { get; set; }

        public long CurrentDiamondTime { get; set; }

        /// <summary>
        /// Ids of spawn points already handed out by GetSpawnPoint. Each point is used at most
        /// once.
        /// </summary>
        public List<int> UsedSpawnPoints { get; set; }

        /// <summary>
        /// The running total of diamonds put into bags. It is used as the key for GetDiamondSpawn,
        /// so later bags can come from a different spawn tier.
        /// </summary>
        public int SpawnedDiamondsAmount { get; set; }

        /// <summary>
        /// Packed indices from GetIndexForTile for tiles that respawned as enemies.
        /// CheckAndRespawnCardMissions chooses from this list.
        /// </summary>
        public List<int> RespawnedTiles { get; set; }

        [JsonIgnore]
        public PlayerModel Player;

        /// <summary>
        /// While Player.IsRevenging, GetTile returns this tile for any coordinates.
        /// </summary>
        [JsonIgnore]
        public MapTile RevengeTile { get; set; }

        /// <summary>
        /// Reset at the start of each processed Tick and set by any respawn or bag drop, so at most
        /// one "retake" notification is sent per tick.
        /// </summary>
        [JsonIgnore]
        private bool TileRetaken;

        [JsonIgnore]
        public Railroad Railroad;

        /// <summary>
        /// Milliseconds that arrive while the manager is not in the Normal state. They are added
        /// back in full on the next Normal tick.
        /// </summary>
        public long PendingTick { get; set; }

        /// <summary>
        /// Saved, so tracking ids keep increasing across sessions. InitMap resets it to 0, which
        /// makes the first id handed out 1.
        /// </summary>
        public int CurrentTrackingId { get; set; }

        /// <summary>
        /// Must be called before Start or Tick, since both read Player. It subscribes to the
        /// player's changes so Handlechange can react to level and building events.
        /// </summary>
        public void SetPlayer(PlayerModel player)
        {
            Player = player;
            player.Changed += Handlechange;
        }

        /// <summary>
        /// Registered on each RewardModel by CreateRewardModel and Start. A child's "reward" event
        /// is re-raised from the map as "rewards".
        /// </summary>
        void HandleRewardChange(ModelObject model, string changed, object args)
        {            
            if (changed == "reward")
                NotifyChange("rewards");
        }

        /// <summary>
        /// Dispatches player change events. "ponylevel" grows the map, "level" refreshes tile
        /// visuals and raid-site numbers, and "town" builds the railroad once the station allows
        /// it.
        /// </summary>
        void Handlechange(BaseModel.ModelObject model, string changed, object args)
        {
            if (changed == "ponylevel")
            {                
                // The building level is capped at the highest level the map data defines. Because
                // of the strict comparison below, a lower or equal level changes nothing.
                int newLevel = Math.Min(Player.GetBuildingLevel(BuildingType.PonyExpress), Manager.GameEconomyData.MapData.GetMaxLevel());

                if (PonyExpressLevel < newLevel)
                {
                    PonyExpressLevel = newLevel;
                    // Generates the content for the level after the new one. For example, moving
                    // from 2 to 3 creates level-4 tiles, following the pattern InitMap starts with
                    // levels 0 and 1.
                    SetRevealableTiles(PonyExpressLevel + 1);
                    NotifyChange("ponyLevel");
                }
            }
            else if (changed == "level")
            {
                // Re-applies each tile's current type to raise its change handling again, then
                // recomputes raid-site rewards for the new Player.Level.
                for (int i = 0; i < MapTiles.Count; i++)
                {
                    MapTile tile = MapTiles[i];
                    tile.SetTileType(tile.TileType);
                }

                UpdateRaidSites();
            }
            else if (changed == "town")
            {
                // The railroad is built at most once and never while visiting. Afterwards, any
                // diamond bags lying on railroad node tiles are removed.
                if (Railroad == null && Manager.VisitMode == VisitMode.None)
                {
                    CreateRailroad();

                    if (Railroad != null)
                        ClearDiamondBags(Railroad.Root);
                }
            }            
        }

        /// <summary>
        /// Advances the map's timers. Farms, prospectors and opponents respawn in fixed steps up to
        /// the retake cap, while the diamond timer uses the full delta.
        /// </summary>
        public override void Tick(long deltaTime)
        {
            // Time is banked instead of lost while the manager is busy, and the backlog is
            // replayed on the first Normal tick.
            if (Manager.State != DrillModelManagerState.Normal)
            {
                PendingTick += deltaTime;
                return;
            }

            if (PendingTick > 0)
            {
                Debug.Log("MapModel.Tick PendingTick " + PendingTick);
                deltaTime += PendingTick;
                PendingTick = 0;
            }

            // Only the player's own map simulates respawns and bags. Other map types only pass
            // time to the base class.
            if (Manager != null && Player.Type == BaseModel.PlayerModelType.Player)
            {
                MapLevelData mapData = Manager.GameEconomyData.MapData.GetMapLevelData(GetPonyExpressLevel());
                // The step size is the shortest enabled respawn interval in milliseconds; a zero
                // interval is disabled and skipped here, and each branch below checks for zero
                // before using its timer.
                long tickMax = long.MaxValue;
                if (mapData.RespawnFarm != 0) tickMax = Math.Min(tickMax, mapData.RespawnFarm * 1000L);
                if (mapData.RespawnProspector != 0) tickMax = Math.Min(tickMax, mapData.RespawnProspector * 1000L);
                if (mapData.RespawnPlayerOpponent != 0) tickMax = Math.Min(tickMax, mapData.RespawnPlayerOpponent * 1000L);

                // This caps how much time the loop simulates. For example, RespawnFarm 600 s with
                // RetakeFarm 3 gives 1,800,000 ms, so an 8-hour absence is processed as 1,800,000
                // ms of respawns.
                long remainingTime = Math.Min(deltaTime, GetMaxRetakeTime());

                TileRetaken = false;

                // The loop walks the capped time in steps of at most tickMax. For example, with
                // tickMax 600,000 and 1,500,000 ms remaining, the steps are 600,000, 600,000 and
                // 300,000. Every enabled timer is checked in each step.
                while (remainingTime > 0)
                {
                    long timeToTake = Math.Min(remainingTime, tickMax);
                    remainingTime -= timeToTake;

                    if (mapData.RespawnFarm != 0)
                    {
                        // The timer clamps at zero and restarts at the full interval. Any part of
                        // the step past zero is not carried into the next interval. The step
                        // length is passed on and backdates the raid result.
                        CurrentFarmTime = Math.Max(CurrentFarmTime - timeToTake, 0);

                        if (CurrentFarmTime <= 0)
                        {
                            TileRetaken = true;
                            CurrentFarmTime = mapData.RespawnFarm * 1000;
                            RespawnFarms(timeToTake);
                            // The whole RespawnedTiles history is offered as card-mission
                            // candidates, not just the tile that respawned.
                            CheckAndRespawnCardMissions(RespawnedTiles);
                        }
                    }

                    if (mapData.RespawnProspector != 0)
                    {
                        CurrentProspectorTime = Math.Max(CurrentProspectorTime - timeToTake, 0);
                        if (CurrentProspectorTime <= 0)
                        {
                            TileRetaken = true;
                            CurrentProspectorTime = mapData.RespawnProspector * 1000;
                            RespawnProspectors(timeToTake);
                            CheckAndRespawnCardMissions(RespawnedTiles);
                        }
                    }

                    if (mapData.RespawnPlayerOpponent != 0)
                    {
                        CurrentOpponentTime = Math.Max(CurrentOpponentTime - timeToTake, 0);

                        if (CurrentOpponentTime <= 0)
                        {
                            TileRetaken = true;
                            CurrentOpponentTime = mapData.RespawnPlayerOpponent * 1000;
                            RespawnOpponents(timeToTake);
                            CheckAndRespawnCardMissions(RespawnedTiles);
                        }
                    }
                }

                // Unlike the respawn timers, the diamond timer uses the uncapped delta. Even so,
                // at most one bag is created per tick however far below zero it falls.
                CurrentDiamondTime = CurrentDiamondTime - deltaTime;
                if (CurrentDiamondTime <= 0)
                {
                    CreateDiamondBag();

                    DiamondSpawn diamondSpawn = Manager.GameEconomyData.MapData.GetDiamondSpawn(SpawnedDiamondsAmount);
                    // This picks the next interval. For example, BagIntervalMin 300 and
                    // BagIntervalMax 900 with Next() 0.5 gives 300,000 + 300,000 = 600,000 ms,
                    // added on top of the negative remainder.
                    float r2 = Random.Next() * (diamondSpawn.BagIntervalMax - diamondSpawn.BagIntervalMin) * 1000;
                    CurrentDiamondTime += diamondSpawn.BagIntervalMin * 1000 + (long)r2;

                    TileRetaken = true;
                }

                if (TileRetaken)
                    NotifyChange("retake");
            }

            base.Tick(deltaTime);
        }

        /// <summary>
        /// Each type's interval in seconds is multiplied by its retake quota, and the largest
        /// result is returned in milliseconds. For example, farm 600×3 = 1800, prospector 900×2 =
        /// 1800 and opponent 1200×1 = 1200 give 1,800,000.
        /// </summary>
        public long GetMaxRetakeTime()
        {
            MapLevelData mapData = Manager.GameEconomyData.MapData.GetMapLevelData(GetPonyExpressLevel());

            long _farms = mapData.RespawnFarm * (long)mapData.RetakeFarm;
            long _prospectors = mapData.RespawnProspector * (long)mapData.RetakeProspector;
            long _opponents = mapData.RespawnPlayerOpponent * (long)mapData.RetakePlayerOpponent;

            return Math.Max(Math.Max(_farms, _prospectors), _opponents) * 1000;
        }

        /// <summary>
        /// Places one bag on a random Empty tile that is not on the railroad, unless the tier's bag
        /// limit is already reached.
        /// </summary>
        public void CreateDiamondBag()
        {
            DiamondSpawn diamondSpawn = Manager.GameEconomyData.MapData.GetDiamondSpawn(SpawnedDiamondsAmount);

            if (GetDiamondBagAmount() >= diamondSpawn.MaxAmountBagsOnMap)
            {
                Debug.Log("Resetting MapModel.CurrentDiamondTime " + CurrentDiamondTime);
                // Zeroing the timer here lets Tick add a fresh full interval right after this
                // returns, so the next attempt waits a normal interval.
                CurrentDiamondTime = 0;
                return;
            }

            List<MapTile> freeTiles = new List<MapTile>();

            for (int i = 0; i < MapTiles.Count; i++)
            {
                MapTile tile = MapTiles[i];

                if (tile.TileType == MapTileType.Empty && tile.RailroadType == MapRailroadType.None)
                    freeTiles.Add(tile);
            }

            // If no free tile exists, nothing is spawned and SpawnedDiamondsAmount stays
            // unchanged.
            if (freeTiles.Count == 0) return;

            MapTile chosenTile = Random.GetRandomElement(freeTiles);

            // The bag size is the minimum plus a truncated random share of the range. For example,
            // min 5, max 15 and Next() 0.37 give 3.7, truncated to 3, for 8 diamonds. The same
            // value is added to the running total and stored on the tile.
            float r1 = Random.Next() * (diamondSpawn.MaxDiamondsInBag - diamondSpawn.MinDiamondsInBag);

            SpawnedDiamondsAmount += diamondSpawn.MinDiamondsInBag + (int)r1;

            chosenTile.SetDiamondAmount(diamondSpawn.MinDiamondsInBag + (int)r1);
            chosenTile.SetTileType(MapTileType.Diamond);
        }

        public int GetDiamondBagAmount()
        {
            int amount = 0;

            for (int i = 0; i < MapTiles.Count; i++)
            {
                MapTile tile = MapTiles[i];
                if (tile.TileType == MapTileType.Diamond)
                    amount++;
            }

            return amount;
        }

        /// <summary>
        /// Credits the bag at (x, y) to the player and empties the tile.
        /// </summary>
        public DrillModelResult CollectDiamondBag(int x, int y)
        {
            DiamondSpawn diamondSpawn = Manager.GameEconomyData.MapData.GetDiamondSpawn(SpawnedDiamondsAmount);

            //Set the timer only if the requirement is fullfilled
            if (GetDiamondBagAmount() >= diamondSpawn.MaxAmountBagsOnMap)
            {
                float r3 = Random.Next() * (diamondSpawn.BagIntervalMax - diamondSpawn.BagIntervalMin) * 1000;
                CurrentDiamondTime = diamondSpawn.BagIntervalMin * 1000 + (long)r3;
            }

            //Adding the diamonds and setting the tile to empty
            MapTile chosenTile = GetTile(x, y);
            // DiamondAmount must be read before it is zeroed below. The tile is switched to Empty
            // without a change notification.
            int diamondAmount = chosenTile.DiamondAmount;
            chosenTile.SetTileTypeNoNotify(MapTileType.Empty);

            Manager.Player.Diamonds.Add(diamondAmount, false, true);
            chosenTile.SetDiamondAmount(0);

            return DrillModelResult.OK;
        }

        /// <summary>
        /// Restarts the three respawn countdowns at their full intervals for the current level and
        /// rolls a new diamond interval the same way Tick does.
        /// </summary>
        public void ResetSpawnTimers()
        {
            MapLevelData data = Manager.GameEconomyData.MapData.GetMapLevelData(GetPonyExpressLevel());

            CurrentFarmTime = data.RespawnFarm * 1000;
            CurrentProspectorTime = data.RespawnProspector * 1000;
            CurrentOpponentTime = data.RespawnPlayerOpponent * 1000;
            

            DiamondSpawn diamondSpawn = Manager.GameEconomyData.MapData.GetDiamondSpawn(SpawnedDiamondsAmount);
            float r3 = Random.Next() * (diamondSpawn.BagIntervalMax - diamondSpawn.BagIntervalMin) * 1000;
            CurrentDiamondTime = diamondSpawn.BagIntervalMin * 1000 + (long)r3;
        }

        /// <summary>
        /// Counts the hostile tiles, meaning opponents, farms and prospectors. The respawn methods
        /// use this count as an extra offset that moves a raid result's timestamps earlier.
        /// </summary>
        public int GetEnemyTileCount()
        {
            int index = 0;
            for (int i = 0; i < MapTiles.Count; i++)
            {
                if (MapTiles[i].TileType == MapTileType.PlayerOpponent
                    || MapTiles[i].TileType == MapTileType.Farm
                    || MapTiles[i].TileType == MapTileType.Prospector)
                {
                    index++;
                }
            }

            return index;
        }

        /// <summary>
        /// Spawns at most one opponent per call, and only while fewer PlayerOpponent tiles exist
        /// than the level's RetakePlayerOpponent quota.
        /// </summary>
        public void RespawnOpponents(long deltaTime)
        {
            MapLevelData data = Manager.GameEconomyData.MapData.GetMapLevelData(GetPonyExpressLevel());
            int currentOpponents = 0;
            for (int i = 0; i < MapTiles.Count; i++)
            {
                if (MapTiles[i].TileType == MapTileType.PlayerOpponent)
                {
                    currentOpponents++;
                }
            }

            if (data.RetakePlayerOpponent > currentOpponents)
                if (RespawnOpponent(deltaTime, GetEnemyTileCount()))
                    Debug.Log("Spawned new opponent");
        }

        /// <summary>
        /// Turns one randomly chosen owned prospector or farm back into an enemy opponent and
        /// records the loss as a raid result. It returns false when the player owns neither.
        /// </summary>
        public bool RespawnOpponent(long deltaTime, int offset)
        {
            List<MapTile> tiles = GetTileByTypes(MapTileType.OwnProspector);
            tiles.AddRange(GetTileByTypes(MapTileType.OwnFarm));

            if (tiles.Count > 0)
            {
                MapTile tile = Random.GetRandomElement(tiles);
                // The tile's RewardModel was created when it was captured, so removing it stops
                // the tile from contributing to RewardModels.
                RemoveRewardModel(tile.GetX(), tile.GetY());

                int level;
                // Assuming Next() returns values from 0 up to but not including 1, r2 is 0 to 3. A
                // value of 1 picks LowerEnemy, 2 picks HigherEnemy, and both 0 and 3 pick
                // EqualEnemy.
                int r2 = (int)(4f * Random.Next());
                switch (r2)
                {
                    case 1:
                        level = Manager.GameEconomyData.GetPLayerLevelData(Player.Level).LowerEnemy;
                        break;
                    case 2:
                        level = Manager.GameEconomyData.GetPLayerLevelData(Player.Level).HigherEnemy;
                        break;
                    default:
                        level = Manager.GameEconomyData.GetPLayerLevelData(Player.Level).EqualEnemy;
                        break;
                }

                tile.SetLevel(level);
                RespawnedTiles.Add(GetIndexForTile(tile));

                // The result is backdated by the simulated step plus the offset. Here
                // WantedPointsLost is looked up with the level just set above, whereas the farm
                // and prospector respawns use the level from before the change.
                RaidResultData resultData = new RaidResultData();
                resultData.IsPVE = true;
                resultData.RaidTargetEndTime = Player.LifeTime - deltaTime - offset;
                resultData.RaidTargetStartTime = Player.LifeTime - deltaTime - offset;
                resultData.IsNew = true;

                if (tile.TileType == MapTileType.OwnFarm)
                {
                    resultData.BonusScoreLost = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.Farm, tile.Level).WantedPointsLost;
                    resultData.Target = MapTileType.Farm;
                }
                else if (tile.TileType == MapTileType.OwnProspector)
                {
                    resultData.BonusScoreLost = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.Prospector, tile.Level).WantedPointsLost;
                    resultData.Target = MapTileType.Prospector;
                }

                Player.RaidResults.Add(resultData);
                // Score loss is floored at zero, so a player with 30 points losing 50 ends at 0.
                Player.SetScore(Math.Max(Player.Score - resultData.BonusScoreLost, 0));
                Player.HasNewRaidResults = true;

                // The opponent data is left empty. SetPlayerOpponents fills it later through the
                // tile's position.
                tile.SetPlayerOpponent(null, 0);
                tile.SetTileType(MapTileType.PlayerOpponent);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same quota rule as RespawnOpponents, applied to Prospector tiles and RetakeProspector.
        /// </summary>
        public void RespawnProspectors(long deltaTime)
        {
            MapLevelData data = Manager.GameEconomyData.MapData.GetMapLevelData(GetPonyExpressLevel());
            int currentProspectors = 0;
            for (int i = 0; i < MapTiles.Count; i++)
            {
                if (MapTiles[i].TileType == MapTileType.Prospector)
                {
                    currentProspectors++;
                }
            }

            if (data.RetakeProspector > currentProspectors)
                if (RespawnProspector(deltaTime, GetEnemyTileCount()))
                    Debug.Log("Spawned new prospector");
        }

        /// <summary>
        /// Converts one random owned prospector back into an enemy prospector with a fresh mission
        /// and rewards. It returns false when none is owned.
        /// </summary>
        public bool RespawnProspector(long deltaTime, int offset)
        {
            List<MapTile> tiles = GetTileByTypes(MapTileType.OwnProspector);

            if (tiles.Count > 0)
            {
                MapTile tile = Random.GetRandomElement(tiles);
                // The level is captured before GetMissionId changes it. GetMissionId sets the tile
                // to the chosen mission's level, so the score loss below uses the owned tile's old
                // level while the raid rewards use the new one.
                int level = tile.Level;
                RemoveRewardModel(tile.GetX(), tile.GetY());

                tile.SetMissionId(GetMissionId(tile, Player.Level, MapTileType.Prospector), GetNextTrackingId());

                tile.SetPlayerOpponent(null, 0);
                
                MapMissionData mapMissionData = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.Prospector, tile.Level);
                tile.RaidRewardGold = mapMissionData.GoldReward;
                tile.RaidRewardGoods = mapMissionData.GoodsReward;
                tile.RaidRewardSteel = mapMissionData.SteelReward;
                tile.RaidRewardTime = mapMissionData.DrawTimeReward;
                tile.SetTileType(MapTileType.Prospector);

                RespawnedTiles.Add(GetIndexForTile(tile));

                RaidResultData resultData = new RaidResultData();
                resultData.IsPVE = true;
                resultData.RaidTargetEndTime = Player.LifeTime - deltaTime - offset;
                resultData.RaidTargetStartTime = Player.LifeTime - deltaTime - offset;
                resultData.IsNew = true;
                resultData.Target = MapTileType.Prospector;
                resultData.BonusScoreLost = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.Prospector, level).WantedPointsLost;



                Player.RaidResults.Add(resultData);
                Player.SetScore(Math.Max(Player.Score - resultData.BonusScoreLost, 0));
                Player.HasNewRaidResults = true;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same quota rule as RespawnOpponents, applied to Farm tiles and RetakeFarm.
        /// </summary>
        public void RespawnFarms(long deltaTime)
        {
            MapLevelData data = Manager.GameEconomyData.MapData.GetMapLevelData(GetPonyExpressLevel());
            int currentFarms = 0;
            for (int i = 0; i < MapTiles.Count; i++)
            {
                if (MapTiles[i].TileType == MapTileType.Farm)
                {
                    currentFarms++;
                }
            }

            if (data.RetakeFarm > currentFarms)
                if (RespawnFarm(deltaTime, GetEnemyTileCount()))
                    Debug.Log("Spawned new farm");
        }

        /// <summary>
        /// Mirrors RespawnProspector for owned farms: it assigns a new mission and rewards, records
        /// a raid result and lowers the player's score.
        /// </summary>
        public bool RespawnFarm(long deltaTime, int offset)
        {
            List<MapTile> tiles = GetTileByTypes(MapTileType.OwnFarm);

            if (tiles.Count > 0)
            {
                MapTile tile = Random.GetRandomElement(tiles);
                int level = tile.Level;
                RemoveRewardModel(tile.GetX(), tile.GetY());

                tile.SetMissionId(GetMissionId(tile, Player.Level, MapTileType.Farm), GetNextTrackingId());

                tile.SetPlayerOpponent(null, 0);

                MapMissionData mapMissionData = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.Farm, tile.Level);
                tile.RaidRewardGold = mapMissionData.GoldReward;
                tile.RaidRewardGoods = mapMissionData.GoodsReward;
                tile.RaidRewardSteel = mapMissionData.SteelReward;
                tile.RaidRewardTime = mapMissionData.DrawTimeReward;
                tile.SetTileType(MapTileType.Farm);

                RespawnedTiles.Add(GetIndexForTile(tile));

                RaidResultData resultData = new RaidResultData();
                resultData.IsPVE = true;
                resultData.RaidTargetEndTime = Player.LifeTime - deltaTime - offset;
                resultData.RaidTargetStartTime = Player.LifeTime - deltaTime - offset;
                resultData.IsNew = true;
                resultData.Target = MapTileType.Farm;
                resultData.BonusScoreLost = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.Farm, level).WantedPointsLost;


                Player.RaidResults.Add(resultData);
                Player.SetScore(Math.Max(Player.Score - resultData.BonusScoreLost, 0));
                Player.HasNewRaidResults = true;

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// The chance comes from data keyed by the number of tiles already marked as card missions.
        /// No data means a chance of 0. For example, Probability 25 succeeds when the 1-to-100 roll
        /// is 25 or less. This roll uses the player's generator, not the map's.
        /// </summary>
        public void CheckAndRespawnCardMissions(List<int> possibleTiles)
        {
            int cardMissionCount = 0;
            for (int i = 0; i < MapTiles.Count; i++)
            {
                if (MapTiles[i].CardMission)
                {
                    cardMissionCount++;
                }
            }

            CardMissionData cardMissionData = Manager.GameEconomyData.GetCardMissionData(cardMissionCount);
            int chance = cardMissionData == null ? 0 : cardMissionData.Probability;

            int random = Player.Random.GetRandomInRange(1, 100);

            if (random <= chance && RespawnCardMission(possibleTiles))
                Debug.Log("Spawned new card mission");
        }

        /// <summary>
        /// Marks a random candidate from packed tile indices as a card mission. The candidate may
        /// already be one, and an empty list returns false.
        /// </summary>
        public bool RespawnCardMission(List<int> tiles)
        {
            if (tiles.Count > 0)
            {
                int index = Random.GetRandomElement(tiles);
                MapTile tile = GetTileForIndex(index);
                tile.CardMission = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds every pending reward to the player. The individual AddReward results are not
        /// checked.
        /// </summary>
        public DrillModelResult LootRewards()
        {
            for (int i = 0; i < RewardModels.Count; i++)
            {
                RewardModels[i].AddReward();
            }

            return DrillModelResult.OK;
        }

        /// <summary>
        /// Caps the loot of one currency at a share of its maximum. For example, Max 10,000 at 20%
        /// gives 2,000 of space. Rewards of 1,500 and 800 use 1,500 and then discard the 300 that
        /// does not fit. The second pass adds what remains and stops at the first
        /// NotEnoughCapacity.
        /// </summary>
        public DrillModelResult LootReward(CurrencyType type)
        {
            CurrencyModel model = Player.GetCurrency(type);
            int remainingSpace = (model.Max * GameEconomyData.MaxWagonLootPercentage) / 100;

            for (int i = 0; i < RewardModels.Count; i++)
            {
                if (RewardModels[i].Currency == type)
                {
                    if (RewardModels[i].Amount > remainingSpace)
                    {
                        RewardModels[i].DiscardReward(RewardModels[i].Amount - remainingSpace);
                        // Once the space reaches zero, every later reward of this currency passes
                        // its whole amount to DiscardReward.
                        remainingSpace = 0;
                    }
                    else
                    {
                        remainingSpace -= RewardModels[i].Amount;
                    }
                }
            }

            for (int i = 0; i < RewardModels.Count; i++)
            {
                if (RewardModels[i].Currency == type)
                {
                    DrillModelResult result = RewardModels[i].AddReward();
                    if (result == DrillModelResult.NotEnoughCapacity)
                        return result;
                }
            }

            return DrillModelResult.OK;
        }

        /// <summary>
        /// Unsubscribes before removing so the dropped model no longer forwards "reward" events to
        /// the map.
        /// </summary>
        public void RemoveRewardModel(int x, int y)
        {
            RewardModel rewardModel = GetRewardModel(x, y);

            if (rewardModel != null)
            {
                rewardModel.Changed -= HandleRewardChange;
                RewardModels.Remove(rewardModel);
            }
        }

        /// <summary>
        /// Returns the first reward whose location matches, or null.
        /// </summary>
        public RewardModel GetRewardModel(int x, int y)
        {
            for (int i = 0; i < RewardModels.Count; i++)
            {
                if (RewardModels[i].LocX == x && RewardModels[i].LocY == y)
                    return RewardModels[i];
            }

            return null;
        }

        /// <summary>
        /// Returns the first tile of the type in MapTiles order, or null.
        /// </summary>
        public MapTile GetTileByType(MapTileType type)
        {
            for (int i = 0; i < MapTiles.Count; i++)
            {
                if (MapTiles[i].TileType == type)
                    return MapTiles[i];
            }

            return null;
        }

        /// <summary>
        /// A new list is built on each call, so callers such as RespawnOpponent can append to it
        /// without touching map state.
        /// </summary>
        public List<MapTile> GetTileByTypes(MapTileType type)
        {
            List<MapTile> tiles = new List<MapTile>();
            for (int i = 0; i < MapTiles.Count; i++)
            {
                if (MapTiles[i].TileType == type)
                    tiles.Add(MapTiles[i]);
            }

            return tiles;
        }

        /// <summary>
        /// Looks up pending content at (x, y) without removing it, unlike GetAvailableTile.
        /// </summary>
        public MapTile PeekAvailableTile(int x, int y)
        {
            for (int i = 0; i < AvailableTiles.Count; i++)
            {
                MapTile mapTile = AvailableTiles[i];
                if (mapTile.GetX() == x && mapTile.GetY() == y)
                    return mapTile;
            }

            return null;
        }

        public void SetAttackTarget(MapTile attackTarget)
        {
            this.AttackTarget = attackTarget;
        }

        /// <summary>
        /// Settles the stored attack target with a finished raid. The tile is looked up again
        /// through GetTile, so during a revenge raid it resolves to RevengeTile.
        /// </summary>
        public void ResetAttackTarget(RaidResultData resultData)
        {
            MapTile tile = GetTile(AttackTarget.GetX(), AttackTarget.GetY());
            
            resultData.Target = tile.TileType;
            resultData.TrackingId = tile.TrackingId;

            if (resultData.AttackerWon)
            {
                if (Player.IsRevenging)
                {
                    AddInstantReward(tile, resultData);
                }
                else
                {
                    // A coin flip decides the captured tile's type. A value of 1 makes it an owned
                    // farm and 0 an owned prospector. In every branch, the rewards are computed
                    // before SetTileType, because AddInstantReward reads the tile's current,
                    // still-enemy type.
                    if (tile.TileType == MapTileType.PlayerOpponent || tile.TileType == MapTileType.DeadOrAlive)
                    {
                        int r1 = (int)(Random.Next()*2);
                        if (r1 == 1)
                        {
                            CreateRewardModel(MapTileType.Farm, tile.GetX(), tile.GetY(), tile.Level);
                            AddInstantReward(tile, resultData);
                            tile.SetTileType(MapTileType.OwnFarm);
                        }
                        else
                        {
                            CreateRewardModel(MapTileType.Prospector, tile.GetX(), tile.GetY(), tile.Level);
                            AddInstantReward(tile, resultData);
                            tile.SetTileType(MapTileType.OwnProspector);
                        }
                    }
                    else if (tile.TileType == MapTileType.Farm)
                    {
                        CreateRewardModel(MapTileType.Farm, tile.GetX(), tile.GetY(), tile.Level);
                        AddInstantReward(tile, resultData);
                        tile.SetTileType(MapTileType.OwnFarm);
                    }
                    else if (tile.TileType == MapTileType.Prospector)
                    {
                        
                        CreateRewardModel(MapTileType.Prospector, tile.GetX(), tile.GetY(), tile.Level);
                        AddInstantReward(tile, resultData);
                        tile.SetTileType(MapTileType.OwnProspector);
                    }
                    else if (tile.TileType == MapTileType.RaidSite)
                    {    
                        // Stamping the current time starts the raid site's cooldown.
                        // ConnectRailroad and BoostRaidCooldown treat LifeTime minus Cooldown as
                        // the earliest possible stamp.
                        tile.ChangeTimeStamp = Player.LifeTime;
                        
                        AddInstantReward(tile, resultData);

                        // A won raid site advances to its next state, with harder difficulty data
                        // and a new mission and modules.
                        int raidState = tile.RaidSiteInfo.RaidState + 1;

                        SetupRaidSite(tile, raidState);
                    }
                }
                // Any win clears the card-mission flag, including a revenge win, which clears it
                // on RevengeTile.
                tile.CardMission = false;
            }
            else if (tile.TileType == MapTileType.RaidSite)
            {
                // A lost raid-site attack still reports which livestock the site offered.
                resultData.AttackerCattleBonusType = tile.RaidSiteInfo.RewardType;
            }

            this.AttackTarget = null;
        }

        /// <summary>
        /// Fills the reward fields of a raid result from the tile's type. Draw-time rewards are
        /// stored in seconds and converted to milliseconds here.
        /// </summary>
        protected void AddInstantReward(MapTile tile, RaidResultData resultData)
        {
            MapMissionData tileData = Manager.GameEconomyData.MapData.GetMapMissionData(tile.TileType, tile.Level);

            if (tile.TileType == MapTileType.PlayerOpponent)
            {
                // For opponents, the loot comes from the values rolled by
                // CalculateAndSetRaidReward, and the score swing depends on both players' scores
                // through their wanted-score categories.
                WantedScoreCategory wantedScoreCategory = Manager.GameEconomyData.GetWantedScoreCategory(Player.Score);
                WantedScoreCategory tileObstacleScoreCategory = Manager.GameEconomyData.GetWantedScoreCategory(tile.PlayerOpponent.Score);

                resultData.AttackerBonusCoins = tile.RaidRewardGold;
                resultData.AttackerBonusGoods = tile.RaidRewardGoods;
                resultData.AttackerBonusSteel = tile.RaidRewardSteel;
                resultData.BonusCoinsPerHour = tileData.GoldPerHour;
                resultData.BonusGoodsPerHour = tileData.GoodsPerHour;
                resultData.BonusScore = wantedScoreCategory.GetWinScore(Player.Score, tile.PlayerOpponent.Score);
                resultData.BonusScoreLost = tileObstacleScoreCategory.GetLossScore(tile.PlayerOpponent.Score, Player.Score);
                resultData.CardMission = tile.CardMission;
                resultData.BonusDrawTime = tileData.DrawTimeReward * 1000;
            }
            else if (tile.TileType == MapTileType.RaidSite)
            {
                resultData.AttackerCattleBonusType = tile.RaidSiteInfo.RewardType;
                resultData.AttackerCattleBonusAmount = tile.RaidSiteInfo.RewardAmount;
                resultData.BonusScore = tile.RaidSiteInfo.WantedPointsReward;
                resultData.BonusDrawTime = tile.RaidRewardTime * 1000;
            }
            else
            {
                // Farms, prospectors and other types take their rewards directly from the mission
                // data for the tile's type and level.
                resultData.AttackerBonusCoins = tileData.GoldReward;
                resultData.AttackerBonusGoods = tileData.GoodsReward;
                resultData.AttackerBonusSteel = tileData.SteelReward;
                resultData.BonusCoinsPerHour = tileData.GoldPerHour;
                resultData.BonusGoodsPerHour = tileData.GoodsPerHour;
                resultData.BonusScore = tileData.WantedPoints;
                resultData.BonusScoreLost = tileData.WantedPointsLost;
                resultData.CardMission = tile.CardMission;
                resultData.BonusDrawTime = tileData.DrawTimeReward * 1000;
            }
        }

        /// <summary>
        /// Creates the per-hour income record for a captured tile. If the mission data has no gold
        /// rate, it pays goods. Otherwise it pays coins, and the goods rate is ignored.
        /// </summary>
        public void CreateRewardModel(MapTileType tileType, int x, int y, int level)
        {
            MapMissionData data = Manager.GameEconomyData.MapData.GetMapMissionData(tileType, level);

            CurrencyType currency;
            int reward = 0;

            if (data.GoldPerHour == 0)
            {
                currency = CurrencyType.Goods;
                reward = data.GoodsPerHour;
            }
            else
            {
                currency = CurrencyType.Coins;
                reward = data.GoldPerHour;
            }

            RewardModel rewardModel = new RewardModel(currency, reward, x, y);
            // Setup order is manager, initialize, map link, start. The model is subscribed only
            // after it is in the list.
            rewardModel.SetManager(Manager);
            rewardModel.Initialize();
            rewardModel.SetMapModel(this);
            rewardModel.Start();
            RewardModels.Add(rewardModel);

            rewardModel.Changed += HandleRewardChange;

            Debug.Log("Reward Model Created");
        }

        /// <summary>
        /// Sums the pending rewards of one currency, capped the same way LootReward caps them. For
        /// example, 2,600 pending against a 2,000 cap returns 2,000.
        /// </summary>
        public int GetRewardAmount(CurrencyType cType)
        {
            int amount = 0;
            for (int i = 0; i < RewardModels.Count; i++)
            {
                if (RewardModels[i].Currency == cType)
                    amount += RewardModels[i].Amount;
            }

            CurrencyModel currency = Player.GetCurrency(cType);
            int absolute = (currency.Max * GameEconomyData.MaxWagonLootPercentage) / 100;
            if (amount > absolute)
                return absolute;

            return amount;
        }

        public int GetPonyExpressLevel()
        {
            return PonyExpressLevel;
        }

        /// <summary>
        /// Builds a fresh 35 by 35 map. Home sits at (17, 17), with two tutorial farms at (17, 16)
        /// and (16, 16), and Empty tiles fill the rest of the surrounding 3 by 3 square.
        /// </summary>
        public void InitMap()
        {
            CurrentTrackingId = 0;

            PonyExpressLevel = 0;

            SpawnedDiamondsAmount = 0;

            SizeX = 35;
            SizeY = 35;
            Range = 1;
            RevealGroupId = 0;

            CenterX = (SizeX - 1) / 2;
            CenterY = (SizeY - 1) / 2;

            UsedSpawnPoints = new List<int>();

            MapTiles = new List<MapTile>();
            MapTiles.Add(new MapTile(MapTileType.Home, 0, 0, CenterX, CenterY, this, GetDistanceFromCenter(CenterX, CenterY)));

            MapTile tutorialTile = new MapTile(MapTileType.Farm, 2, 0, CenterX, CenterY - 1, this, GetDistanceFromCenter(CenterX, CenterY - 1));
            MapTiles.Add(tutorialTile);

            tutorialTile.SetMissionId(GetTutorialMissionId(tutorialTile, "2F_RT_Routines"), GetNextTrackingId());
            tutorialTile.RaidRewardGold = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.Farm, tutorialTile.Level).GoldReward;
            tutorialTile.RaidRewardGoods = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.Farm, tutorialTile.Level).GoodsReward;
            tutorialTile.RaidRewardSteel = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.Farm, tutorialTile.Level).SteelReward;
            tutorialTile.RaidRewardTime = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.Farm, tutorialTile.Level).DrawTimeReward;
            // Each tutorial tile uses up the nearest unused spawn point, so SetRevealableTiles
            // cannot hand that point out again.
            GetSpawnPoint();

            MapTile tutorialTile2 = new MapTile(MapTileType.Farm, 1, 0, CenterX - 1, CenterY - 1, this, GetDistanceFromCenter(CenterX - 1, CenterY - 1));
            MapTiles.Add(tutorialTile2);

            tutorialTile2.SetMissionId(GetTutorialMissionId(tutorialTile2, "1F_RT_Abandoned"), GetNextTrackingId());
            tutorialTile2.RaidRewardGold = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.Farm, tutorialTile2.Level).GoldReward;
            tutorialTile2.RaidRewardGoods = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.Farm, tutorialTile2.Level).GoodsReward;
            tutorialTile2.RaidRewardSteel = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.Farm, tutorialTile2.Level).SteelReward;
            tutorialTile2.RaidRewardTime = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.Farm, tutorialTile2.Level).DrawTimeReward;
            GetSpawnPoint();

            MapTiles.Add(new MapTile(MapTileType.Empty, 0, 0, CenterX + 1, CenterY - 1, this, GetDistanceFromCenter(CenterX + 1, CenterY - 1)));
            MapTiles.Add(new MapTile(MapTileType.Empty, 0, 0, CenterX - 1, CenterY, this, GetDistanceFromCenter(CenterX - 1, CenterY)));
            MapTiles.Add(new MapTile(MapTileType.Empty, 0, 0, CenterX + 1, CenterY, this, GetDistanceFromCenter(CenterX + 1, CenterY)));
            MapTiles.Add(new MapTile(MapTileType.Empty, 0, 0, CenterX - 1, CenterY + 1, this, GetDistanceFromCenter(CenterX - 1, CenterY + 1)));
            MapTiles.Add(new MapTile(MapTileType.Empty, 0, 0, CenterX, CenterY + 1, this, GetDistanceFromCenter(CenterX, CenterY + 1)));
            MapTiles.Add(new MapTile(MapTileType.Empty, 0, 0, CenterX + 1, CenterY + 1, this, GetDistanceFromCenter(CenterX + 1, CenterY + 1)));


            // The grid must exist before SetRevealableTiles, because CalculateClouds writes into
            // MapTileArray. AvailableTiles must also exist before it is filled.
            GenerateTileArray();

            AvailableTiles = new List<MapTile>();

            SetRevealableTiles(0);
            SetRevealableTiles(1);

            // Done last because it uses Random and the current PonyExpressLevel, which is 0 here.
            ResetSpawnTimers();
        }

        /// <summary>
        /// Returns the unused spawn point with the smallest Distance and marks it used, or returns
        /// null when all are used. Ties keep the earliest point in the data list. Because calling
        /// it consumes the point, it should not be used just to look.
        /// </summary>
        public MapSpawnPoint GetSpawnPoint()
        {
            float minDistance = float.MaxValue;
            MapSpawnPoint closest = null;
            for (int i = 0; i < GameEconomyData.MapData.MapSpawnPoints.Count; i++)
            {
                MapSpawnPoint spawnPoint = GameEconomyData.MapData.MapSpawnPoints[i];
                if (!UsedSpawnPoints.Contains(spawnPoint.Id))
                {
                    if (spawnPoint.Distance < minDistance)
                    {
                        minDistance = spawnPoint.Distance;
                        closest = spawnPoint;
                    }
                }
            }

            if (closest != null)
            {
                UsedSpawnPoints.Add(closest.Id);
                return closest;
            }
            else
            {                
                return null;
            }
        }

        /// <summary>
        /// Generates a level's hidden content from the nearest free spawn points. It creates farms,
        /// then prospectors, saloons, opponents and dead-or-alive tiles, each with its own reveal
        /// group. A level without data is a no-op.
        /// </summary>
        public void SetRevealableTiles(int ponyLevel)
        {
            MapData mapData = GameEconomyData.MapData;
            MapLevelData data = mapData.GetMapLevelData(ponyLevel);
            if (data == null) return;

            List<MapTile> newTiles = new List<MapTile>();

            for (int i = 0; i < data.FarmTotal; i++)
            {
                MapSpawnPoint point = GetSpawnPoint();
                // When points run out, this loop stops. Each later loop then also stops on its
                // first attempt.
                if (point == null)
                {
                    Debug.Log("No spawn points available!");
                    break;
                }

                RevealGroupId++;
                MapTile farm = new MapTile(MapTileType.Farm, 0, RevealGroupId, point.X, point.Y, this, point.Distance, ponyLevel);
                AvailableTiles.Add(farm);
                newTiles.Add(farm);
            }

            for (int i = 0; i < data.ProspectorTotal; i++)
            {
                MapSpawnPoint point = GetSpawnPoint();
                if (point == null)
                {
                    Debug.Log("No spawn points available!");
                    break;
                }

                RevealGroupId++;
                MapTile prospector = new MapTile(MapTileType.Prospector, 0, RevealGroupId, point.X, point.Y, this, point.Distance, ponyLevel);
                AvailableTiles.Add(prospector);
                newTiles.Add(prospector);
            }

            for (int i = 0; i < data.SaloonTotal; i++)
            {
                MapSpawnPoint point = GetSpawnPoint();
                if (point == null)
                {
                    Debug.Log("No spawn points available!");
                    break;
                }

                RevealGroupId++;
                MapTile saloon = new MapTile(MapTileType.Saloon, 0, RevealGroupId, point.X, point.Y, this, point.Distance, ponyLevel);
                AvailableTiles.Add(saloon);
                newTiles.Add(saloon);
            }

            for (int i = 0; i < data.PlayerOpponent; i++)
            {
                MapSpawnPoint point = GetSpawnPoint();
                if (point == null)
                {
                    Debug.Log("No spawn points available!");
                    break;
                }

                RevealGroupId++;
                MapTile playerOpponent = new MapTile(MapTileType.PlayerOpponent, 0, RevealGroupId, point.X, point.Y, this, point.Distance, ponyLevel);
                AvailableTiles.Add(playerOpponent);
                newTiles.Add(playerOpponent);
            }

            for (int i = 0; i < data.DeadOrAlive; i++)
            {
                MapSpawnPoint point = GetSpawnPoint();
                if (point == null)
                {
                    Debug.Log("No spawn points available!");
                    break;
                }

                RevealGroupId++;
                MapTile deadOrAlive = new MapTile(MapTileType.DeadOrAlive, 0, RevealGroupId, point.X, point.Y, this, point.Distance, ponyLevel);
                AvailableTiles.Add(deadOrAlive);
                newTiles.Add(deadOrAlive);
            }

            CalculateClouds(newTiles);
        }

        /// <summary>
        /// For each new tile, turns the grid cell at its point into an Unrevealed tile that carries
        /// the same group and level. It then extends clouds toward the center.
        /// </summary>
        public void CalculateClouds(List<MapTile> tiles)
        {
            for (int i = 0; i < tiles.Count; i++)
            {
                MapTile tile = tiles[i];
                MapTile clouded = MapTileArray[tile.GetX(), tile.GetY()];

                clouded.SetTile(MapTileType.Unrevealed, 0, tile.RevealGroupId, tile.LocX, tile.LocY, this, tile.Distance, tile.PonyExpressLevel);

                MapTiles.Add(clouded);
                clouded.MarkRevealable(clouded.RevealGroupId);
            }

            // Sorting processes nearer tiles first, so their clouds are laid before those of
            // farther tiles.
            tiles.Sort((a, b) => a.Distance.CompareTo(b.Distance));

            for (int i = 0; i < tiles.Count; i++)
            {
                MapTile tile = tiles[i];
                // This walks toward the center in waves. Each wave converts the Empty neighbours
                // of the previous wave's tiles, and the walk stops when a wave converts nothing.
                List<MapTile> freeTiles = FindFreeBetweenMiddle(tile);

                do
                {
                    List<MapTile> innerTiles = new List<MapTile>();

                    for (int j = 0; j < freeTiles.Count; j++)
                    {
                        MapTile childTile = freeTiles[j];

                        innerTiles.AddRange(FindFreeBetweenMiddle(childTile));
                    }

                    freeTiles.Clear();
                    freeTiles.AddRange(innerTiles);
                }
                while (freeTiles.Count != 0);
            }
        }

        /// <summary>
        /// Returns true if any tile of the group has a neighbour other than Empty or Unrevealed;
        /// None tiles count. Coordinates are clamped at the edges, so an edge tile checks itself in
        /// place of a missing neighbour.
        /// </summary>
        public bool IsConnected(int revealGroupId)
        {
            for (int i = 0; i < MapTiles.Count; i++)
            {
                MapTile mapTile = MapTiles[i];
                if (mapTile.RevealGroupId == revealGroupId)
                {
                    MapTileType tile = GetTile(Math.Min(SizeX - 1, mapTile.GetX() + 1), mapTile.GetY()).TileType;
                    if (tile != MapTileType.Empty && tile != MapTileType.Unrevealed)
                        return true;

                    tile = GetTile(mapTile.GetX(), Math.Min(SizeY - 1, mapTile.GetY() + 1)).TileType;
                    if (tile != MapTileType.Empty && tile != MapTileType.Unrevealed)
                        return true;

                    tile = GetTile(mapTile.GetX(), Math.Max(0, mapTile.GetY() - 1)).TileType;
                    if (tile != MapTileType.Empty && tile != MapTileType.Unrevealed)
                        return true;

                    tile = GetTile(Math.Max(0, mapTile.GetX() - 1), mapTile.GetY()).TileType;
                    if (tile != MapTileType.Empty && tile != MapTileType.Unrevealed)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Offers only the neighbours one step closer to the center. For example, with center (17,
        /// 17), a tile at (20, 19) tries (20, 18) and (19, 19), a tile on the axis at (20, 17)
        /// tries only (19, 17), and the center itself yields nothing.
        /// </summary>
        public List<MapTile> FindFreeBetweenMiddle(MapTile tile)
        {
            List<MapTile> freeTiles = new List<MapTile>();

            if (tile.GetX() > CenterX && tile.GetY() > CenterY)
            {
                TryAddTile(tile.GetX(), tile.GetY() - 1, freeTiles, tile.RevealGroupId, tile.PonyExpressLevel);
                TryAddTile(tile.GetX() - 1, tile.GetY(), freeTiles, tile.RevealGroupId, tile.PonyExpressLevel);
            }
            if (tile.GetX() > CenterX && tile.GetY() == CenterY)
            {
                TryAddTile(tile.GetX() - 1, tile.GetY(), freeTiles, tile.RevealGroupId, tile.PonyExpressLevel);
            }
            if (tile.GetX() == CenterX && tile.GetY() > CenterY)
            {
                TryAddTile(tile.GetX(), tile.GetY() - 1, freeTiles, tile.RevealGroupId, tile.PonyExpressLevel);
            }

            if (tile.GetX() < CenterX && tile.GetY() < CenterY)
            {
                TryAddTile(tile.GetX(), tile.GetY() + 1, freeTiles, tile.RevealGroupId, tile.PonyExpressLevel);
                TryAddTile(tile.GetX() + 1, tile.GetY(), freeTiles, tile.RevealGroupId, tile.PonyExpressLevel);
            }
            if (tile.GetX() < CenterX && tile.GetY() == CenterY)
            {
                TryAddTile(tile.GetX() + 1, tile.GetY(), freeTiles, tile.RevealGroupId, tile.PonyExpressLevel);
            }
            if (tile.GetX() == CenterX && tile.GetY() < CenterY)
            {
                TryAddTile(tile.GetX(), tile.GetY() + 1, freeTiles, tile.RevealGroupId, tile.PonyExpressLevel);
            }

            if (tile.GetX() > CenterX && tile.GetY() < CenterY)
            {
                TryAddTile(tile.GetX(), tile.GetY() + 1, freeTiles, tile.RevealGroupId, tile.PonyExpressLevel);
                TryAddTile(tile.GetX() - 1, tile.GetY(), freeTiles, tile.RevealGroupId, tile.PonyExpressLevel);
            }
            if (tile.GetX() < CenterX && tile.GetY() > CenterY)
            {
                TryAddTile(tile.GetX(), tile.GetY() - 1, freeTiles, tile.RevealGroupId, tile.PonyExpressLevel);
                TryAddTile(tile.GetX() + 1, tile.GetY(), freeTiles, tile.RevealGroupId, tile.PonyExpressLevel);
            }

            return freeTiles;
        }

        /// <summary>
        /// Converts the grid tile at (x, y) into an Unrevealed member of the group, but only when
        /// it is in bounds and currently Empty. The grid's own object is reused, so grid and
        /// MapTiles point at the same instance.
        /// </summary>
        public void TryAddTile(int x, int y, List<MapTile> freeTiles, int revealGroupId, int ponyLevel)
        {
            if (x < 0 || x >= SizeX || y < 0 || y >= SizeY) return;

            if (GetTile(x, y).TileType == MapTileType.Empty)
            {
                MapTile tile = MapTileArray[x, y];
                tile.SetTile(MapTileType.Unrevealed, 0, revealGroupId, x, y, this, GetTile(x, y).Distance, ponyLevel);
                MapTiles.Add(tile);
                tile.MarkRevealable(revealGroupId);
                freeTiles.Add(tile);
            }
        }
        
        /// <summary>
        /// Runs after loading or initializing. It rebuilds runtime structures that are not saved
        /// and reconnects the reward models.
        /// </summary>
        public override void Start()
        {
            // May be null after loading, so it is created here before Tick or the respawns add to
            // it.
            if (RespawnedTiles == null)
                RespawnedTiles = new List<int>();

            // The grid must be rebuilt before CreateRailroad, which marks railroad tiles through
            // GetTile.
            GenerateTileArray();

            CreateRailroad();

            for (int i = 0; i < RewardModels.Count; i++)
            {
                RewardModel reward = RewardModels[i];
                reward.SetMapModel(this);
                // Visiting maps never forward reward changes.
                if (Manager.VisitMode == VisitMode.None)
                    reward.Changed += HandleRewardChange;                
            }

            BuildingModel townhall = Player.Town.GetBuilding(BuildingType.PonyExpress);
            // Once the pony express building is at its data's maximum level, every spawn point
            // still left is turned into content at once.
            if (townhall != null && townhall.Level == townhall.Data.MaxLevel)
            {
                PonyExpressLevel = townhall.Level;
                OpenRemainingMap();
            }

            base.Start();
        }

        /// <summary>
        /// Walks the level rows with running totals of farms, prospectors and opponents. It returns
        /// the first level where the total exceeds count, or the last level. For example, totals of
        /// 3, 4 and 5 with count 6 give 3 and then 7, which is above 6, so it returns level 1.
        /// </summary>
        private int GetCalculatedPonyLevel(int count)
        {
            int fieldCount = 0;
            int rockCount = 0;
            int opponentCount = 0;

            for (int i = 0; i < GameEconomyData.MapData.MapLevelData.Count; i++)
            {
                MapLevelData data = GameEconomyData.MapData.MapLevelData[i];

                fieldCount += data.FarmTotal;
                rockCount += data.ProspectorTotal;
                opponentCount += data.PlayerOpponent;

                if (fieldCount + rockCount + opponentCount > count)
                    return i;
            }

            return GameEconomyData.MapData.MapLevelData.Count - 1;
        }

        /// <summary>
        /// Places content on every remaining spawn point. It continues each level's quota from how
        /// many hostile or owned tiles and pending contents already exist.
        /// </summary>
        public void OpenRemainingMap()
        {
            List<MapTile> newTiles = new List<MapTile>();

            int opened = 0;
            for (int i = 0; i < MapTiles.Count; i++)
            {
                MapTile tile = MapTiles[i];
                if (tile.TileType == MapTileType.Farm
                    || tile.TileType == MapTileType.OwnFarm
                    || tile.TileType == MapTileType.Prospector
                    || tile.TileType == MapTileType.OwnProspector
                    || tile.TileType == MapTileType.PlayerOpponent)
                    opened++;
            }

            // Hidden content not yet revealed counts as opened, so it is not generated a second
            // time.
            opened += AvailableTiles.Count;

            MapSpawnPoint point = GetSpawnPoint();

            int currentLevel = GetCalculatedPonyLevel(opened);
            int farmIndex = 0;
            int prospectorIndex = 0;
            int opponentIndex = 0;
            MapLevelData data = GameEconomyData.MapData.GetMapLevelData(currentLevel);

            while (point != null)
            {
                RevealGroupId++;

                MapTile mapTile = null;

                // Fills the current level's quota of farms, then prospectors, then opponents. Once
                // the quota is full, mapTile stays null and no tile is added for this point.
                if (farmIndex < data.FarmTotal)
                {
                    mapTile = new MapTile(MapTileType.Farm, 0, RevealGroupId, point.X, point.Y, this, point.Distance, currentLevel);
                    farmIndex++;
                }
                else if (prospectorIndex < data.ProspectorTotal)
                {
                    mapTile = new MapTile(MapTileType.Prospector, 0, RevealGroupId, point.X, point.Y, this, point.Distance, currentLevel);
                    prospectorIndex++;
                }
                else if (opponentIndex < data.PlayerOpponent)
                {
                    mapTile = new MapTile(MapTileType.PlayerOpponent, 0, RevealGroupId, point.X, point.Y, this, point.Distance, currentLevel);
                    opponentIndex++;
                }

                if (mapTile != null)
                {
                    AvailableTiles.Add(mapTile);
                    newTiles.Add(mapTile);
                }

                point = GetSpawnPoint();
                // The counter rises for every point consumed, even when the quota was full and no
                // tile was made. The running total therefore eventually moves to the next level,
                // whose quotas start again from zero.
                opened++;

                if (currentLevel < GetCalculatedPonyLevel(opened))
                {
                    currentLevel = GetCalculatedPonyLevel(opened);
                    farmIndex = 0;
                    prospectorIndex = 0;
                    opponentIndex = 0;
                    data = GameEconomyData.MapData.GetMapLevelData(currentLevel);
                }
            }

            if (newTiles.Count > 0)
            {
                Debug.LogWarning("Opened missing tiles count: " + newTiles.Count);
                CalculateClouds(newTiles);
            }            
        }

        /// <summary>
        /// Rebuilds the grid from MapTiles. It relinks each tile to this model and recomputes its
        /// distance, then fills empty cells with None tiles. If two tiles share coordinates, the
        /// later one in the list occupies the cell.
        /// </summary>
        public void GenerateTileArray()
        {
            CenterX = (SizeX - 1) / 2;
            CenterY = (SizeY - 1) / 2;

            MapTileArray = new MapTile[SizeX, SizeY];
            for (int i = 0; i < MapTiles.Count; i++)
            {
                MapTile tile = MapTiles[i];
                int locX = tile.GetX();
                int locY = tile.GetY();

                tile.SetModel(this);

                tile.Distance = GetDistanceFromCenter(locX, locY);
                MapTileArray[locX, locY] = tile;
            }

            for (int i = 0; i < SizeX; i++)
            {
                for (int j = 0; j < SizeY; j++)
                {
                    if (MapTileArray[i, j] == null)
                        MapTileArray[i, j] = new MapTile(MapTileType.None, 0, 0, i, j, this, GetDistanceFromCenter(i, j));
                }
            }
        }

        /// <summary>
        /// Builds the railroad tree from map data, but only once the town's rail station is
        /// upgraded. The first node is the root and is opened along with its tile, and node
        /// coordinates are floored to tile indices. "railroad" is raised even when there is no node
        /// data.
        /// </summary>
        public void CreateRailroad()
        {
            if (!Player.Town.IsRailStationUpgraded()) return;

            List<RailroadNode> nodeData = Manager.GameEconomyData.MapData.RailroadNodes;

            if (nodeData != null && nodeData.Count > 0)
            {

                RailroadTreeNode head = new RailroadTreeNode(new RailroadNode(nodeData[0]));
                head.Value.Opened = true;
                MapTile headTile = GetTile((int)Math.Floor(head.Value.X), (int)Math.Floor(head.Value.Y));
                headTile.Opened = true;

                AddChildNodes(head, nodeData.GetRange(1, nodeData.Count - 1));

                Railroad = new Railroad(head);
            }

            NotifyChange("railroad");
        }

        /// <summary>
        /// Marks the node's tile as railroad or raid site and takes the node's Opened flag from the
        /// tile, since the tiles carry the saved state. Only entries from the child's own position
        /// onward are searched for its children, so a child's children must come after it in the
        /// list.
        /// </summary>
        private void AddChildNodes(RailroadTreeNode node, List<RailroadNode> points)
        {
            MapTile nodeTile = GetTile((int)Math.Floor(node.Value.X), (int)Math.Floor(node.Value.Y));
            nodeTile.RailroadType = node.Value.RaidSite ? MapRailroadType.RaidSite : MapRailroadType.Railroad;
            node.Value.Opened = nodeTile.Opened;

            for (int i = 0; i < points?.Count; i++)
            {
                if (points[i].Parent == node.Value.Id)
                {
                    RailroadTreeNode child = node.AddChild(new RailroadNode(points[i]));
                    AddChildNodes(child, points.GetRange(i, points.Count - i));
                }
            }
        }

        /// <summary>
        /// A direct grid lookup that, unlike GetTile, ignores revenge mode.
        /// </summary>
        public MapTile GetMapTile(int x, int y)
        {
            return MapTileArray[x, y];
        }

        /// <summary>
        /// Removes and returns the type of the pending content at (x, y), or returns Empty when
        /// there is none. If several entries match, the last one wins and only it is removed.
        /// </summary>
        public MapTileType GetAvailableTile(int x, int y)
        {
            MapTileType tile = MapTileType.Empty;
            MapTile toRemove = null;
            for (int i = 0; i < AvailableTiles.Count; i++)
            {
                MapTile mapTile = AvailableTiles[i];
                if (mapTile.GetX() == x && mapTile.GetY() == y)
                {
                    tile = mapTile.TileType;
                    toRemove = mapTile;
                }
            }

            if (toRemove != null)
                AvailableTiles.Remove(toRemove);

            return tile;
        }

        /// <summary>
        /// Builds an off-map tile at (-1, -1) for a revenge raid. Its MissionId holds the revenge
        /// index as text, and its rewards are what the defender lost in the original attack.
        /// </summary>
        public void CreateRevengeTile(RaidResultData revengeData, int revengeIndex)
        {            
            RevengeTile = new MapTile();
            RevengeTile.MissionId = revengeIndex.ToString();
            RevengeTile.LocX = -1;
            RevengeTile.LocY = -1;
            RevengeTile.TileType = MapTileType.PlayerOpponent;
            RevengeTile.Level = revengeData.AttackerLevel;
            RevengeTile.PlayerOpponent = new PlayerInfo();
            RevengeTile.PlayerOpponent.Name = revengeData.AttackerName;
            RevengeTile.PlayerOpponent.Level = revengeData.AttackerLevel;
            RevengeTile.PlayerOpponent.Score = revengeData.AttackerScore;
            RevengeTile.PlayerOpponent.HashedId = revengeData.AttackerHashedId;
            RevengeTile.RaidRewardGold = revengeData.DefenderLostCoins;
            RevengeTile.RaidRewardGoods = revengeData.DefenderLostGoods;
            RevengeTile.RaidRewardSteel = revengeData.DefenderLostSteel;
            RevengeTile.SetModel(this);
        }
        
        /// <summary>
        /// Pays the attack cost and makes the tile the current target. It refuses a raid site in
        /// its last call and refuses when the player has too little of the tile's currency.
        /// </summary>
        public DrillModelResult Attack(int x, int y)
        {
            MapTile mapTile = GetTile(x, y);

            if (mapTile.RailroadType == MapRailroadType.RaidSite && mapTile.IsLastCallOnRaidSite())
                return DrillModelResult.CooldowndInProgress;

            CurrencyModel attackCurrency = Player.GetCurrency(mapTile.GetAttackCurrency());
            int attackCost = mapTile.GetAttackCost();

            if (attackCurrency.Value < attackCost)
                return DrillModelResult.NotEnoughCurrency;

            Debug.Log("Attacking tile: " + mapTile.TileType.ToString() + ", is card mission=" + mapTile.CardMission);

            attackCurrency.Subtract(attackCost);

            SetAttackTarget(mapTile);

            NotifyChange("attack", mapTile);

            return DrillModelResult.OK;
        }

        /// <summary>
        /// Pays the reveal cost once for a whole group, then uncovers every tile in it. Only
        /// Unrevealed tiles with a nonzero group qualify. The cost comes from the tile's own pony
        /// express level, not the current one.
        /// </summary>
        public DrillModelResult Reveal(int x, int y, out List<MapTile> revealedTiles)
        {
            MapTile mapTile = GetTile(x, y);

            if (mapTile.TileType != MapTileType.Unrevealed || mapTile.RevealGroupId == 0)
            {
                revealedTiles = new List<MapTile>(0);
                return DrillModelResult.InvalidType;
            }

            CurrencyModel model = Player.GetCurrency(CurrencyType.Coins);
            int cost = Manager.GameEconomyData.MapData.GetMapLevelData(mapTile.PonyExpressLevel).RevealCostGold;

            if (model.Value < cost)
            {
                revealedTiles = new List<MapTile>(0);
                return DrillModelResult.NotEnoughCurrency;
            }


            model.Subtract(cost);
            
            List<MapTile> tiles = GetTiles(mapTile.RevealGroupId);

            for (int i = 0; tiles != null && i < tiles.Count; i++)
            {
                // PonyComing is flagged on every tile of the group before their types change.
                tiles[i].PonyComing = true;
            }

            Reveal(tiles);

            revealedTiles = tiles;

            List<int> possibleTiles = new List<int>();
            // Only the clicked tile, not the whole group, is offered as a card-mission candidate.
            possibleTiles.Add(GetIndexForTile(mapTile));

            CheckAndRespawnCardMissions(possibleTiles);

            CheckRailroadVisibility(revealedTiles);

            Player.Blackboard.IncreaseCounter("Counter.RevealeMap", 1);

            return DrillModelResult.OK;
        }

        /// <summary>
        /// Re-applies each revealed tile's type so its change handling runs again.
        /// </summary>
        private void CheckRailroadVisibility(List<MapTile> revealedTiles)
        {
            for (int i = 0; revealedTiles?.Count > 0 && i < revealedTiles.Count; i++)
            {
                MapTile tile = revealedTiles[i];
                tile.SetTileType(tile.TileType);
            }
        }

        /// <summary>
        /// Scans the whole grid, which is 1,225 cells at 35 by 35, because group members are not
        /// indexed.
        /// </summary>
        private List<MapTile> GetTiles(int revealGroupId)
        {
            List<MapTile> tiles = new List<MapTile>(16);

            for (int i = 0; i < SizeX; i++)
            {
                for (int j = 0; j < SizeY; j++)
                {
                    if (MapTileArray[i, j].RevealGroupId == revealGroupId)
                        tiles.Add(MapTileArray[i, j]);
                }
            }

            return tiles;
        }

        /// <summary>
        /// Clears each tile's group, then swaps in its pending content. Path tiles with no pending
        /// content become Empty, and one "reveal" notification is raised per tile.
        /// </summary>
        private void Reveal(List<MapTile> tiles)
        {
            for (int i = 0; i < tiles.Count; i++)
            {
                MapTile tile = tiles[i];
                tile.SetRevealGroupId(0);

                MapTileType type = GetAvailableTile(tile.GetX(), tile.GetY());

                if (type == MapTileType.PlayerOpponent)
                {
                    int level;
                    // Same split as in RespawnOpponent: 1 picks LowerEnemy, 2 picks HigherEnemy,
                    // and anything else picks EqualEnemy.
                    int r2 = (int)(4f * Random.Next());
                    switch (r2)
                    {
                        case 1:
                            level = Manager.GameEconomyData.GetPLayerLevelData(Player.Level).LowerEnemy;
                            break;
                        case 2:
                            level = Manager.GameEconomyData.GetPLayerLevelData(Player.Level).HigherEnemy;
                            break;
                        default:
                            level = Manager.GameEconomyData.GetPLayerLevelData(Player.Level).EqualEnemy;
                            break;
                    }

                    tile.SetLevel(level);
                }
                else if (type == MapTileType.Farm || type == MapTileType.Prospector)
                {
                    // While the tutorial is running, the tile two steps left of the center, (15,
                    // 17), gets a fixed tutorial mission with level-1 prospector rewards, whatever
                    // its generated type.
                    if (Player.GetTutorialStep() >= 0 && tile.GetX() == CenterX - 2 && tile.GetY() == CenterY)
                    {
                        MapMissionData missionPropsData = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.Prospector, 1);
                        tile.SetMissionId(GetTutorialMissionId(tile, "1P_RT_Riverside"), GetNextTrackingId());
                        tile.RaidRewardGold = missionPropsData.GoldReward;
                        tile.RaidRewardGoods = missionPropsData.GoodsReward;
                        tile.RaidRewardSteel = missionPropsData.SteelReward;
                        tile.RaidRewardTime = missionPropsData.DrawTimeReward;
                    }
                    else
                    {
                        tile.SetMissionId(GetMissionId(tile, Player.Level, type), GetNextTrackingId());
                        MapMissionData missionData = Manager.GameEconomyData.MapData.GetMapMissionData(type, tile.Level);
                        tile.RaidRewardGold = missionData.GoldReward;
                        tile.RaidRewardGoods = missionData.GoodsReward;
                        tile.RaidRewardSteel = missionData.SteelReward;
                        tile.RaidRewardTime = missionData.DrawTimeReward;
                    }
                }

                tile.SetTileType(type);

                NotifyChange("reveal");
            }
        }
        
        /// <summary>
        /// Returns the nearest Empty tile on the square ring at Range around the center, widening
        /// the ring until one is found. The center is returned directly when it is Empty.
        /// </summary>
        public MapTile FindClosestToCenter()
        {
            double distance = double.MaxValue;
            MapTile closest = MapTileArray[CenterX, CenterY];

            while (closest.TileType != MapTileType.Empty)
            {
                distance = double.MaxValue;
                
                // The top and bottom rows are scanned in full. The side columns below skip their
                // corners, which the rows already covered.
                for (int i = CenterX - Range; i <= CenterX + Range; i++)
                {
                    if (distance > MapTileArray[i, CenterY - Range].Distance)
                    {
                        if (MapTileArray[i, CenterY - Range].TileType == MapTileType.Empty)
                        {
                            distance = MapTileArray[i, CenterY - Range].Distance;
                            closest = MapTileArray[i, CenterY - Range];
                        }
                    }
                }

                for (int i = CenterX - Range; i <= CenterX + Range; i++)
                {
                    if (distance > MapTileArray[i, CenterY + Range].Distance)
                    {
                        if (MapTileArray[i, CenterY + Range].TileType == MapTileType.Empty)
                        {
                            distance = MapTileArray[i, CenterY + Range].Distance;
                            closest = MapTileArray[i, CenterY + Range];
                        }
                    }
                }

                for (int i = CenterY - Range + 1; i < CenterY + Range; i++)
                {
                    if (distance > MapTileArray[CenterX - Range, i].Distance)
                    {
                        if (MapTileArray[CenterX - Range, i].TileType == MapTileType.Empty)
                        {
                            distance = MapTileArray[CenterX - Range, i].Distance;
                            closest = MapTileArray[CenterX - Range, i];
                        }
                    }
                }

                for (int i = CenterY - Range + 1; i < CenterY + Range; i++)
                {
                    if (distance > MapTileArray[CenterX + Range, i].Distance)
                    {
                        if (MapTileArray[CenterX + Range, i].TileType == MapTileType.Empty)
                        {
                            distance = MapTileArray[CenterX + Range, i].Distance;
                            closest = MapTileArray[CenterX + Range, i];
                        }
                    }
                }

                if (closest.TileType != MapTileType.Empty)
                {
                    Range++;

                    // With SizeX 35, reaching Range 17 gives a width of 35, which is more than 34.
                    // Range drops back to 16 and the search returns null.
                    if ((Range * 2 + 1) > (SizeX - 1))
                    {
                        Range--;
                        Debug.Log("No free tiles left");
                        return null;
                    }
                }
            }

            return MapTileArray[closest.GetX(), closest.GetY()];
        }

        /// <summary>
        /// Euclidean distance from the center. For example, (20, 21) with center (17, 17) gives
        /// sqrt(9 + 16) = 5.
        /// </summary>
        public float GetDistanceFromCenter(int x, int y)
        {
            int a = (x - CenterX);
            int b = (y - CenterY);
            float c = (float)System.Math.Sqrt(a * a + b * b);

            return c;
        }

        public override bool IsValid()
        {
            return true;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Random must exist before InitMap, whose ResetSpawnTimers call draws from it.
            Random = new ModelRandom(Manager.GetRandomSeed());

            InitMap();

            RewardModels = new ModelList<RewardModel>();
            RewardModels.SetManager(Manager);
            RewardModels.Initialize();
        }

        /// <summary>
        /// While the player is revenging, every coordinate resolves to RevengeTile.
        /// </summary>
        public MapTile GetTile(int x, int y)
        {
            if (Player != null && Player.IsRevenging)
            {
                return RevengeTile;
            }
            else
            {
                return MapTileArray[x, y];
            }
        }

        public int GetIndexForTile(MapTile tile)
        {
            // Packs y into the high 16 bits and x into the low 16 bits. For example, (20, 17)
            // becomes 17 × 65,536 + 20 = 1,114,132. GetTileForIndex splits it back the same way.
            return tile.GetY() << 16 | tile.GetX();
        }

        public MapTile GetTileForIndex(int index)
        {
            return GetTile(index & 0xFFFF, index >> 16);
        }

        /// <summary>
        /// Picks a random mission of the given type whose level lies between the LowerEnemy and
        /// HigherEnemy levels for the given player level. If none fits, it picks from all missions
        /// of the type. The tile's level is set to the chosen mission's level as a side effect.
        /// </summary>
        public string GetMissionId(MapTile tile, int level, MapTileType type)
        {            
            int lowerLevel = Manager.GameEconomyData.GetPLayerLevelData(level).LowerEnemy;
            int higherLevel = Manager.GameEconomyData.GetPLayerLevelData(level).HigherEnemy;

            List<PVEMission> possibleMissions = new List<PVEMission>();

            List<PVEMission> missions = GameEconomyData.PVEMissionData;

            for (int i = 0; i < missions.Count; i++)
            {
                PVEMission mission = missions[i];

                if (mission.Type == type)
                {
                    if (mission.Level >= lowerLevel && mission.Level <= higherLevel)
                        possibleMissions.Add(mission);
                }
            }

            Debug.Log("Found " + possibleMissions.Count + " possible missions");

            if (possibleMissions.Count == 0)
            {
                for (int i = 0; i < missions.Count; i++)
                {
                    if (missions[i].Type == type)
                        possibleMissions.Add(missions[i]);
                }
            }

            PVEMission chosenMission = Random.GetRandomElement(possibleMissions);

            Debug.Log("Chose level " + chosenMission.Level);

            tile.SetLevel(chosenMission.Level);

            return chosenMission.Id;
        }

        /// <summary>
        /// Finds the mission whose FileName is the id plus ".txt". If none matches, the level and
        /// Id of a new PVEMission are used.
        /// </summary>
        public string GetTutorialMissionId(MapTile tile, string missionId)
        {            
            string missionFile = missionId + ".txt";
            PVEMission mission = new PVEMission();

            List<PVEMission> missions = GameEconomyData.PVEMissionData;
            for (int i = 0; i < missions.Count; i++)
            {
                PVEMission pveMission = missions[i];
                if (pveMission.FileName == missionFile)
                {
                    mission = pveMission;
                    break;
                }
            }

            tile.SetLevel(mission.Level);

            return mission.Id;
        }

        /// <summary>
        /// Puts every raid site back to state 1, with a newly chosen mission and modules.
        /// </summary>
        public void ResetRaidSites()
        {
            Debug.Log("Resetting raid sites");
            List<MapTile> raidSites = GetTileByTypes(MapTileType.RaidSite);
            for (int i = 0; i < raidSites.Count; i++)
            {
                SetupRaidSite(raidSites[i], 1);
            }
        }

        /// <summary>
        /// Recomputes reward numbers for the current player level, keeping each site's mission,
        /// modules and state.
        /// </summary>
        public void UpdateRaidSites()
        {
            List<MapTile> raidSites = GetTileByTypes(MapTileType.RaidSite);
            for (int i = 0; i < raidSites.Count; i++)
            {
                UpdateRaidSite(raidSites[i]);
            }
        }

        /// <summary>
        /// Configures a railroad raid site for the given state. It needs Railroad, and it logs an
        /// error and changes nothing when no node exists at the tile. The event type comes from the
        /// latest posse event at the player's own timestamp, or at their posse's timestamp when
        /// they are in one.
        /// </summary>
        public void SetupRaidSite(MapTile tile, int raidState)
        {
            RailroadTreeNode node = Railroad.FindByCoordinates(tile.GetX(), tile.GetY());
            if (node == null)
            {
                Debug.LogError("Can't find railroad node at " + tile.GetX() + ", " + tile.GetY());
                return;
            }

            int townHallLevel = Player.Level;
            LivestockType rewardType = node.Value.RewardType;
            if (rewardType == LivestockType.None)
            {
                Debug.LogError("Railroad node at " + tile.GetX() + ", " + tile.GetY() + " has reward type None.");
            }
            
            long eventTime = Player.GetPosseModelActuallyIn() == null ? Player.TimeStamp : Player.GetPosseModelActuallyIn().TimeStamp;

            RaidSiteType eventType = GameEconomyData.PosseEventData.GetLatestEvent(eventTime).RaidSiteType;            
            RaidSiteRewardLevelData rewardData = GameEconomyData.GetRaidSiteRewardData(eventType).GetLevelData(townHallLevel, rewardType);
            RaidSiteDifficultyData difficultyData = GameEconomyData.GetRaidSiteData(eventType).GetDifficultyData(raidState);

            int bonusLevel = difficultyData.ModuleBase;
            int moduleLevel = Math.Max(townHallLevel + difficultyData.ModuleDifficultyOffset, 1);

            List<PVEMission> possibleMissions = new List<PVEMission>();
            List<PVEMission> missions = GameEconomyData.PVEMissionData;

            for (int i = 0; i < missions.Count; i++)
            {
                PVEMission mission = missions[i];
                // Base missions must match the event type and have a level equal to the
                // difficulty's ModuleBase.
                if (mission.Type == MapTileType.RaidSite && mission.RaidSiteType == eventType && mission.Level == bonusLevel)
                {
                    possibleMissions.Add(mission);
                }
            }

            Debug.Log("Found " + possibleMissions.Count + " possible raid site bases");

            PVEMission chosenMission = Random.GetRandomElement(possibleMissions);

            tile.SetMissionId(chosenMission.Id, GetNextTrackingId());

            List<RaidSiteModuleData> possibleModules = new List<RaidSiteModuleData>();
            List<RaidSiteModuleData> allModules = GameEconomyData.RaidSiteModuleData;

            tile.RaidSiteInfo = new RaidSiteInfo();
            tile.RaidSiteInfo.ModuleIds = new List<string>();
            tile.RaidSiteInfo.RaidSiteType = eventType;

            // Each module slot of the chosen base is filled separately. A candidate must match
            // type and grid size. CattleBattle modules must also match moduleLevel, and other
            // event types need difficulty data defined for the player's level.
            for (int i = 0; i < chosenMission.RaidSiteModuleObjects.Count; i++)
            {
                possibleModules.Clear();
                RaidSiteModuleObject moduleObject = chosenMission.RaidSiteModuleObjects[i];

                for (int j = 0; j < allModules.Count; j++)
                {
                    RaidSiteModuleData module = allModules[j];
                    if (module.RaidSiteType == eventType && module.Type == moduleObject.Type && module.GridSize.x == moduleObject.Size.x && module.GridSize.y == moduleObject.Size.y)
                    {
                        if (eventType == RaidSiteType.CattleBattle && module.Level != moduleLevel)
                            continue;

                        if (eventType != RaidSiteType.CattleBattle && !GameEconomyData.GetModuleDifficulty(eventType).IsDefinedFor(Player.Level, module.ModuleId))
                            continue;

                        possibleModules.Add(module);
                    }
                }

                Debug.Log("Found " + possibleModules.Count + " possible raid site modules");
                // If no candidate fits, the slot falls back to any module of the same event type
                // and slot type, ignoring size and level.
                if (possibleModules.Count == 0)
                {
                    Debug.LogError("No suitable module found for " + chosenMission.Name);
                    for (int j = 0; j < allModules.Count; j++)
                    {
                        RaidSiteModuleData module = allModules[j];
                        if (module.RaidSiteType == eventType && module.Type == moduleObject.Type)
                        {
                            possibleModules.Add(module);
                        }
                    }
                }

                RaidSiteModuleData chosenModule = Random.GetRandomElement(possibleModules, true);
                tile.RaidSiteInfo.ModuleIds.Add(chosenModule.Id);
            }

            tile.RaidRewardGold = 0;
            tile.RaidRewardGoods = 0;
            tile.RaidRewardSteel = 0;
            tile.RaidRewardTime = rewardData.DrawTimeReward;
            // For example, player level 10, offset 2 and RaidState 3 give Level 10 + 2 + 3 − 1 =
            // 14 and DisplayLevel 12. The modules above were chosen at max(12, 1) = 12.
            tile.Level = townHallLevel + difficultyData.ModuleDifficultyOffset + difficultyData.RaidState - 1;
            tile.DisplayLevel = townHallLevel + difficultyData.RaidState - 1;

            tile.RaidSiteInfo.WantedPointsReward = rewardData.WantedPoints;
            tile.RaidSiteInfo.AttackCost = rewardData.AttackCost;
            tile.RaidSiteInfo.RewardType = rewardType;
            // Cows use CowReward and every other type uses HorseReward, scaled by the difficulty's
            // modifier. The cooldown is given in seconds and stored in milliseconds.
            tile.RaidSiteInfo.RewardAmount = (rewardType == LivestockType.Cow ? rewardData.CowReward : rewardData.HorseReward) * difficultyData.RewardModifier;
            tile.RaidSiteInfo.RaidState = raidState;
            tile.RaidSiteInfo.Cooldown = rewardData.Cooldown * 1000;
          
            tile.SetTileType(MapTileType.RaidSite);
        }

        /// <summary>
        /// Recomputes reward fields with the same formulas as SetupRaidSite, but leaves level,
        /// modules, mission and state untouched.
        /// </summary>
        public void UpdateRaidSite(MapTile tile)
        {
            int townHallLevel = Player.Level;
            RaidSiteType eventType = tile.RaidSiteInfo.RaidSiteType;
            LivestockType rewardType = tile.RaidSiteInfo.RewardType;
            RaidSiteRewardLevelData rewardData = GameEconomyData.GetRaidSiteRewardData(eventType).GetLevelData(townHallLevel, rewardType);
            RaidSiteDifficultyData difficultyData = GameEconomyData.GetRaidSiteData(eventType).GetDifficultyData(tile.RaidSiteInfo.RaidState);

            tile.RaidRewardTime = rewardData.DrawTimeReward;
            tile.RaidSiteInfo.WantedPointsReward = rewardData.WantedPoints;
            tile.RaidSiteInfo.AttackCost = rewardData.AttackCost;
            tile.RaidSiteInfo.RewardAmount = (rewardType == LivestockType.Cow ? rewardData.CowReward : rewardData.HorseReward) * difficultyData.RewardModifier;
            tile.RaidSiteInfo.Cooldown = rewardData.Cooldown * 1000;
        }

        /// <summary>
        /// Builds the ids the client needs to load a raid. An opponent yields its hashed id. Any
        /// other tile yields its mission id, assigned on the spot if missing, followed by the raid
        /// site's module ids.
        /// </summary>
        public List<string> GetVisitIds(int x, int y)
        {
            List<string> result = new List<string>();

            MapTile tile = GetTile(x, y);

            if (tile.TileType == MapTileType.PlayerOpponent)
            {                
                result.Add(tile.PlayerOpponent.HashedId);
            }
            else
            {
                if (tile.MissionId == null)
                {
                    Debug.LogWarning("Mission id not defined for " + x + ", " + y);
                    tile.SetMissionId(GetMissionId(tile, Player.Level, tile.TileType), GetNextTrackingId());
                    tile.RaidRewardGold = Manager.GameEconomyData.MapData.GetMapMissionData(tile.TileType, tile.Level).GoldReward;
                    tile.RaidRewardGoods = Manager.GameEconomyData.MapData.GetMapMissionData(tile.TileType, tile.Level).GoodsReward;
                    tile.RaidRewardSteel = Manager.GameEconomyData.MapData.GetMapMissionData(tile.TileType, tile.Level).SteelReward;
                    tile.RaidRewardTime = Manager.GameEconomyData.MapData.GetMapMissionData(tile.TileType, tile.Level).DrawTimeReward;
                }
                result.Add(tile.MissionId);

                if (tile.TileType == MapTileType.RaidSite)
                {
                    // Until events are introduced, the first level-0 module of the site's type is
                    // returned in place of the site's own modules.
                    if (!Player.Tutorial.EventsIntroduced)
                    {
                        List<RaidSiteModuleData> allModules = GameEconomyData.RaidSiteModuleData;
                        for (int i = 0; i < allModules.Count; i++)
                        {
                            RaidSiteModuleData module = allModules[i];
                            if (module.Level == 0 && module.RaidSiteType == tile.RaidSiteInfo.RaidSiteType)
                            {
                                result.Add(allModules[i].Id);
                                return result;
                            }
                        }
                    }

                    for (int i = 0; i < tile.RaidSiteInfo.ModuleIds.Count; i++)
                    {
                        result.Add(tile.RaidSiteInfo.ModuleIds[i]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Matches positions to players by index. A count mismatch returns false with nothing
        /// changed, and positions that are not opponent tiles are skipped with a warning.
        /// </summary>
        public bool SetPlayerOpponents(List<GridPosition> positions, List<IPlayerModel> players)
        {
            if (positions.Count != players.Count)
            {
                Debug.LogError("MapModel.SetPlayerOpponents count mismatch");
                return false;
            }

            for (int i = 0; i < positions.Count; i++)
            {
                GridPosition position = positions[i];
                MapTile tile = GetTile((int)position.x, (int)position.y);
                
                if (tile.TileType == MapTileType.PlayerOpponent)
                {
                    PlayerInfo info = new PlayerInfo();
                    info.Name = players[i].Name;
                    info.Score = players[i].Score;
                    info.Level = players[i].Level;
                    info.HashedId = players[i].HashedId;

                   
                    tile.SetPlayerOpponent(info, GetNextTrackingId());

                    // Loot is rolled from the opponent's level, not from the tile's stored level.
                    CalculateAndSetRaidReward(tile, info.Level);
                }
                else
                {
                    Debug.LogWarning("MapModel.SetPlayerOpponents trying to set invalid tile " + tile.TileType);
                }
            }

            NotifyChange("pvp", positions);

            return true;
        }

        /// <summary>
        /// Clears the opponent so SetPlayerOpponents can assign a new one. It returns OK even when
        /// the tile is not an opponent.
        /// </summary>
        public DrillModelResult GetNewOpponent(int x, int y)
        {
            MapTile tile = GetTile(x, y);

            if (tile.TileType == MapTileType.PlayerOpponent)
            {
                tile.SetPlayerOpponent(null, 0);
            }
            else
            {
                Debug.LogError("MapModel.GetNewOpponent trying to set invalid tile " + tile.TileType);
            }

            return DrillModelResult.OK;
        }

        /// <summary>
        /// Refreshes opponent tiles by hashed id. When ids repeat, the first tile in MapTiles wins,
        /// and entries for unknown ids are ignored. "pvp" is raised whenever the input is
        /// non-empty, and only null or empty input returns false.
        /// </summary>
        public bool UpdateOpponentInfo(List<PlayerInfo> opponentInfo)
        {
            if (opponentInfo?.Count > 0)
            {
                Dictionary<string, MapTile> opponentTiles = new Dictionary<string, MapTile>();

                for (int i = 0; MapTiles?.Count > 0 && i < MapTiles.Count; i++)
                {
                    PlayerInfo info = MapTiles[i].PlayerOpponent;
                    if (info != null && !String.IsNullOrEmpty(info.HashedId) && !opponentTiles.ContainsKey(info.HashedId))
                    {
                        opponentTiles.Add(info.HashedId, MapTiles[i]);
                    }
                }

                for (int i = 0; opponentInfo?.Count > 0 && i < opponentInfo.Count; i++)
                {
                    string hashedId = opponentInfo[i].HashedId;
                    if (opponentTiles.ContainsKey(hashedId))
                    {
                        opponentTiles[hashedId].UpdateOpponent(opponentInfo[i], Player.LifeTime);
                    }
                }

                NotifyChange("pvp");
                return true;
            }

            return false;
        }


        /// <summary>
        /// Connects a railroad tile. The steel cost is looked up from its distance to the root. The
        /// tile and its tree node are both opened, so AddChildNodes restores the node's state from
        /// the tile on the next load.
        /// </summary>
        public DrillModelResult ConnectRailroad(int x, int y)
        {
            if (Railroad.CanConnectRailroad(x, y))
            {
                CurrencyModel cm = Player.GetCurrency(CurrencyType.Steel);
                GameEconomyData data = Manager.GameEconomyData;
                int cost = Railroad.GetDistanceFromRoot(x, y);
                int railroadCost = data.RailroadCostData.GetCostData(cost).CostSteel;

                if (cm.Value < railroadCost)
                    return DrillModelResult.NotEnoughCurrency;

                cm.Subtract(railroadCost);

                MapTile tile = GetMapTile(x, y);
                tile.Opened = true;
                RailroadTreeNode node = Railroad.FindByCoordinates(x, y);
                node.Value.Opened = true;

                if (tile.RailroadType == MapRailroadType.RaidSite)
                {
                    SetupRaidSite(tile, 1);
                    Player.RaidSitesOpened++;
                    // The raid site is stamped one full cooldown in the past, the same floor
                    // BoostRaidCooldown clamps to.
                    tile.ChangeTimeStamp = Player.LifeTime - tile.RaidSiteInfo.Cooldown;
                }
                else
                {
                    tile.SetTileType(tile.TileType); //Trigger change for the tile to toggle the border
                }

                Player.Blackboard.IncreaseCounter("Counter.ConnectRailroad", 1);

                return DrillModelResult.OK;
            }

            return DrillModelResult.InvalidPosition;
        }

        /// <summary>
        /// Walks the railroad tree depth first from the given node. A null Children list makes the
        /// loop condition false, so leaf nodes end the recursion.
        /// </summary>
        public void ClearDiamondBags(RailroadTreeNode node)
        {
            ClearRailroadNode(node);

            for (int i = 0; i < node.Children?.Count; i++)
            {
                RailroadTreeNode child = node.Children[i];
                ClearDiamondBags(child);
            }
        }

        /// <summary>
        /// Removes a diamond bag on the node's tile without crediting the player.
        /// </summary>
        private void ClearRailroadNode(RailroadTreeNode node)
        {
            MapTile tile = GetTile((int)Math.Floor(node.Value.X), (int)Math.Floor(node.Value.Y));
            if (tile != null && tile.TileType == MapTileType.Diamond)
            {
                tile.DiamondAmount = 0;
                tile.SetTileType(MapTileType.Empty);
            }
        }

        /// <summary>
        /// Scales gold and goods by separate random multipliers between LootMultiplierMin and
        /// LootMultiplierMax. For example, min 0.8 and max 1.2 with Next() 0.5 give 1.0, so 1,000
        /// gold stays 1,000. Steel and draw time are not scaled.
        /// </summary>
        protected void CalculateAndSetRaidReward(MapTile mapTile, int playerLevel)
        {
            MapMissionData mapMissionData = Manager.GameEconomyData.MapData.GetMapMissionData(MapTileType.PlayerOpponent, playerLevel);

            float r1 = Manager.GameEconomyData.LootMultiplierMin + Random.Next() * (Manager.GameEconomyData.LootMultiplierMax - Manager.GameEconomyData.LootMultiplierMin);
            float r2 = Manager.GameEconomyData.LootMultiplierMin + Random.Next() * (Manager.GameEconomyData.LootMultiplierMax - Manager.GameEconomyData.LootMultiplierMin);

            int coins = (int)(mapMissionData.GoldReward * r1);
            int goods = (int)(mapMissionData.GoodsReward * r2);
            
            mapTile.RaidRewardGold = coins;
            mapTile.RaidRewardGoods = goods;
            mapTile.RaidRewardSteel = mapMissionData.SteelReward; 
            mapTile.RaidRewardTime = mapMissionData.DrawTimeReward;
        }

        /// <summary>
        /// Pre-increments, so consecutive calls return consecutive ids starting one above the saved
        /// value.
        /// </summary>
        public int GetNextTrackingId()
        {
            CurrentTrackingId++;
            return CurrentTrackingId;
        }

        /// <summary>
        /// Returns the first tile in MapTiles order whose raid site still has cooldown left, or
        /// null.
        /// </summary>
        public MapTile GetRaidSiteOnCooldown()
        {
            for (int i = 0; i < MapTiles.Count; i++)
            {
                MapTile tile = MapTiles[i];
                if (tile.RaidSiteInfo != null && tile.GetRaidSiteCoolDownLeft() > 0)
                {
                    return tile;
                }
            }
            return null;
        }

        /// <summary>
        /// Shortens the cooldown of each raid site whose boost card matches. It returns NotBuilding
        /// when no tile was boosted.
        /// </summary>
        public DrillModelResult BoostRaidCooldown(long time, CardName name)
        {
            bool boosted = false;
            for (int i = 0; i < MapTiles.Count; i++)
            {
                MapTile tile = MapTiles[i];
                if (tile.RaidSiteInfo != null && tile.GetRaidSiteCoolDownLeft() > 0)
                {
                    CardName boost = CardEffects.GetBoostCardForRaidSiteType(tile.RaidSiteInfo.RaidSiteType);
                    if (boost == name)
                    {
                        // The stamp moves earlier by time but never below LifeTime minus Cooldown.
                        // For example, LifeTime 10,000,000, Cooldown 3,600,000 and stamp 9,000,000
                        // become 8,000,000 after a 1,000,000 boost. A 3,000,000 boost clamps to
                        // 6,400,000.
                        if (tile.ChangeTimeStamp - time < Player.LifeTime - tile.RaidSiteInfo.Cooldown)
                        {
                            tile.ChangeTimeStamp = Player.LifeTime - tile.RaidSiteInfo.Cooldown;
                        }
                        else
                        {
                            tile.ChangeTimeStamp -= time;
                        }
                        boosted = true;
                    }
                }
            }

            if (boosted)
            {
                return DrillModelResult.OK;
            }
            else
            {
                return DrillModelResult.NotBuilding;
            }
        }
    }
}
