/*
 * Holds one serializable map tile: its type, level, position, reveal group, pony level, opponent
 * or mission data and raid rewards. The core fields use one-letter JSON names. The constructors
 * and SetTile fill the core fields. SetTileType passes the old type, the new type and the floored
 * grid coordinates to a single registered handler, while SetTileTypeNoNotify skips it. Cost,
 * cooldown, opponent and last-call methods reach through the MapModel back-reference to player and
 * economy data. MapModel is JSON-ignored and stays null after deserialization, so SetModel must
 * run before those methods.
 */
using Newtonsoft.Json;
using System;

namespace WestModel
{
    public class MapTile
    {
        public delegate void TileTypeChange(MapTileType type, MapTileType old, int x, int y);

        /// <summary>
        /// Only one handler is held, and SetTileTypeChangeHandler replaces any earlier one instead
        /// of adding to it.
        /// </summary>
        private TileTypeChange tileTypeChange;

        /// <summary>
        /// Leaves every field at its default and MapModel null.
        /// </summary>
        public MapTile()
        {
        }

        /// <summary>
        /// Resets pony level, diamonds, card mission and railroad type. DisplayLevel, TrackingId,
        /// the timestamps and the raid fields keep their defaults.
        /// </summary>
        public MapTile(MapTileType type, int level, int revealGroupId, float locX, float locY, MapModel mapModel, float distance)
        {
            TileType = type;
            Level = level;
            LocX = locX;
            LocY = locY;
            MapModel = mapModel;
            RevealGroupId = revealGroupId;
            Distance = distance;
            PonyExpressLevel = 0;
            DiamondAmount = 0;
            CardMission = false;
            RailroadType = MapRailroadType.None;
        }

        /// <summary>
        /// Chains to the constructor above, then overwrites the zero PonyExpressLevel it set.
        /// </summary>
        public MapTile(MapTileType type, int level, int revealGroupId, float locX, float locY, MapModel mapModel, float distance, int ponyLevel)
              : this(type, level, revealGroupId, locX, locY, mapModel, distance)
        {
            PonyExpressLevel = ponyLevel;
        }

        /// <summary>
        /// The one-letter names keep tile JSON short. Renaming them stops data written under the
        /// old names from loading into these properties.
        /// </summary>
        [JsonProperty(PropertyName = "t")]
        public MapTileType TileType { get; set; }

        [JsonProperty(PropertyName = "l")]
        public int Level { get; set; }

        [JsonProperty(PropertyName = "dl")]
        public int DisplayLevel { get; set; }

        [JsonProperty(PropertyName = "p")]
        public int PonyExpressLevel { get; set; }

        [JsonProperty(PropertyName = "x")]
        public float LocX { get; set; }

        [JsonProperty(PropertyName = "y")]
        public float LocY { get; set; }

        [JsonProperty(PropertyName = "r")]
        public int RevealGroupId { get; set; }

        [JsonProperty(PropertyName = "a")]
        public int TrackingId { get; set; }

        public int DiamondAmount { get; set; }

        /// <summary>
        /// Not serialized, so after loading it reads 0 until a constructor or SetTile sets it.
        /// </summary>
        [JsonIgnore]
        public float Distance { get; set; }

        public BaseModel.PlayerInfo PlayerOpponent { get; set; }

        public long ChangeTimeStamp { get; set; }

        public long RefreshTimeStamp { get; set; }

        public string MissionId { get; set; }

        public int RaidRewardGold { get; set; }

        public int RaidRewardGoods { get; set; }

        public int RaidRewardSteel { get; set; }

        public int RaidRewardTime { get; set; }

        public bool CardMission { get; set; }

        public MapRailroadType RailroadType { get; set; }

        public bool Opened { get; set; }

        public RaidSiteInfo RaidSiteInfo { get; set; }

        [JsonIgnore]
        public bool PonyComing { get; set; }

        public int GetAttackCost()
        {
            var manager = MapModel.Manager;
            // Branches on RailroadType, not TileType. A raid-site railroad costs the site's own
            // AttackCost once the events tutorial is done and 0 before it, so RaidSiteInfo must be
            // set in that case. Any other tile costs the per-level attack cost for the player's
            // current level.
            return RailroadType == MapRailroadType.RaidSite ? (manager.Player.Tutorial.EventsIntroduced ? RaidSiteInfo.AttackCost : 0) : manager.GameEconomyData.GetPLayerLevelData(manager.Player.Level).AttackCost;
        }

        /// <summary>
        /// Matches GetAttackCost: raid sites are paid in Steel, everything else in Coins.
        /// </summary>
        public CurrencyType GetAttackCurrency()
        {
            return RailroadType == MapRailroadType.RaidSite ? CurrencyType.Steel : CurrencyType.Coins;
        }

        [JsonIgnore]
        public MapModel MapModel { get; protected set; }

        /// <summary>
        /// Reinitializes a tile in place. Unlike the constructor it leaves RailroadType, the
        /// opponent and mission data untouched, and it fires no change handler.
        /// </summary>
        public void SetTile(MapTileType type, int level, int revealGroupId, float locX, float locY, MapModel mapModel, float distance, int ponyLevel)
        {
            TileType = type;
            Level = level;
            LocX = locX;
            LocY = locY;
            MapModel = mapModel;
            RevealGroupId = revealGroupId;
            Distance = distance;
            PonyExpressLevel = ponyLevel;
            DiamondAmount = 0;
            CardMission = false;
        }

        public void SetDiamondAmount(int amount)
        {
            DiamondAmount = amount;
        }

        public int GetX()
        {
            // Floors rather than truncates, so LocX -0.5 maps to column -1, not 0.
            return (int)Math.Floor(LocX);
        }

        public int GetY()
        {
            return (int)Math.Floor(LocY);
        }

        public void SetModel(MapModel mapModel)
        {
            MapModel = mapModel;
        }

        public void SetTileTypeChangeHandler(TileTypeChange handler)
        {
            tileTypeChange = handler;
        }

        public void SetTileType(MapTileType type)
        {
            // The old type is captured before assignment so the handler receives both values.
            MapTileType old = TileType;
            TileType = type;
            if (tileTypeChange != null)
            {
                tileTypeChange(type, old, GetX(), GetY());
            }
        }

        public void SetTileTypeNoNotify(MapTileType type)
        {
            TileType = type;
        }

        public void SetLevel(int level)
        {
            Level = level;
        }

        public void SetRevealGroupId(int group)
        {
            RevealGroupId = group;
        }

        public void MarkRevealable(int revealGroupId)
        {
            // The group is assigned before the type change, so the handler runs with the new group
            // already on the tile.
            RevealGroupId = revealGroupId;
            SetTileType(MapTileType.Unrevealed);
        }

        public void SetPlayerOpponent(BaseModel.PlayerInfo playerInfo, int trackingId)
        {
            PlayerOpponent = playerInfo;
            // Both timestamps start at the player's current LifeTime. A trackingId of zero or less
            // keeps the existing TrackingId.
            ChangeTimeStamp = MapModel.Player.LifeTime;
            RefreshTimeStamp = MapModel.Player.LifeTime;
            if (trackingId > 0)
            {
                TrackingId = trackingId;
            }
        }

        public void SetMissionId(string missionId, int trackingId)
        {
            MissionId = missionId;
            if (trackingId > 0)
            {
                TrackingId = trackingId;
            }
        }

        public void UpdateOpponent(BaseModel.PlayerInfo opponentInfo, long lastUpdated)
        {
            // Copies only level and score into the existing PlayerOpponent, which must be
            // non-null. ChangeTimeStamp stays, and only RefreshTimeStamp moves.
            PlayerOpponent.Level = opponentInfo.Level;
            PlayerOpponent.Score = opponentInfo.Score;
            RefreshTimeStamp = lastUpdated;
        }

        public bool IsPVE()
        {
            return TileType == MapTileType.Farm || TileType == MapTileType.Prospector;
        }

        public bool IsPVP()
        {
            return TileType == MapTileType.PlayerOpponent;
        }

        public long GetRaidSiteCoolDownLeft()
        {
            // Checks TileType, unlike the cost methods that check RailroadType. Example:
            // ChangeTimeStamp 1000, Cooldown 500, LifeTime 1200 gives 300 left; at LifeTime 1600
            // the result clamps to 0.
            if (TileType == MapTileType.RaidSite && RaidSiteInfo != null)
            {
                return Math.Max(0, ChangeTimeStamp + RaidSiteInfo.Cooldown - MapModel.Player.LifeTime);
            }

            return 0;
        }

        public bool IsLastCallOnRaidSite()
        {
            var player = MapModel.Player;
            var gem = MapModel.Manager.GameEconomyData;
            // The posse model the player is in supplies the clock when there is one; otherwise the
            // player's own TimeStamp is used.
            long currentPlayerTime = player.GetPosseModelActuallyIn() == null ? player.TimeStamp : player.GetPosseModelActuallyIn().TimeStamp;
            long startTime = gem.PosseEventData.GetNextEvent(currentPlayerTime).StartTime;
            
            // The setting is multiplied by 1000 against the timestamps. Example:
            // RaidSiteAttackLastCall 60 gives 60000, and a start 50000 away returns true. The
            // result is false until the events tutorial is done.
            return player.Tutorial.EventsIntroduced && startTime - currentPlayerTime < gem.RaidSiteAttackLastCall * 1000;
        }

        public long GetLastCallRemaining()
        {
            var player = MapModel.Player;
            var gem = MapModel.Manager.GameEconomyData;
            // Uses the same clock choice as IsLastCallOnRaidSite.
            long currentPlayerTime = player.GetPosseModelActuallyIn() == null ? player.TimeStamp : player.GetPosseModelActuallyIn().TimeStamp;
            long startTime = gem.PosseEventData.GetNextEvent(currentPlayerTime).StartTime;

            // Returns the raw gap with no tutorial check.
            return startTime - currentPlayerTime;
        }
    }
}
