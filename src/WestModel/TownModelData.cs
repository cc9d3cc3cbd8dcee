namespace WestModel
{
    #region Construct Town Area

    /// <summary>
    /// Area where is town can be built.
    /// </summary>
    public class TownAreaData
    {
        /// <summary>
        /// The parameterless constructors in these data classes let Newtonsoft.Json create the
        /// objects during deserialization.
        /// </summary>
        public TownAreaData() { }

        /// <summary>
        /// Start point in grid coordinates.
        /// </summary>
        public GridPosition Position { get; set; }

        /// <summary>
        /// Area size in job site size.
        /// </summary>
        public GridSize Size { get; set; }

        /// <summary>
        /// Research grid value used for search to
        /// identify proper area to give back when
        /// adding designed area again.
        /// </summary>
        public int Index { get; set; }
    }

    #endregion

    public class DeploymentArea
    {
        public DeploymentArea() { }

        public GridPosition Position { get; set; }

        public GridSize Size { get; set; }

        public float BorderWidth { get; set; }

        public float BorderHeight { get; set; }

        public bool FirstDeploymentArea { get; set; }
    }

    public class BlockerObject
    {
        public BlockerObject() { }

        public GridPosition Position { get; set; }

        public GridSize Size { get; set; }
    }

    public class RaidSiteModuleObject
    {
        public RaidSiteModuleObject() { }

        public GridPosition Position { get; set; }

        public GridSize Size { get; set; }

        public RaidSiteModuleType Type { get; set; }
    }

    public class CustomObject
    {
        public CustomObject() { }

        public float PX { get; set; }
        public float PY { get; set; }
        public float PZ { get; set; }

        /** Rotation of the object as a quaternion */
        public float RX { get; set; }
        public float RY { get; set; }
        public float RZ { get; set; }
        public float RW { get; set; }

        public float SX { get; set; }
        public float SY { get; set; }
        public float SZ { get; set; }
        public string GameObjectName { get; set; }
    }

    public class SpawnPoint
    {
        public SpawnPoint() { }

        public GridPosition Position { get; set; }
		public float Radius { get; set; }
        public int CharacterAmount { get; set; }
        public CharacterType CharacterType { get; set; }
        public int CharacterLevel { get; set; }
        public WaypointMode WaypointMode { get; set; }
        /// <summary>
        /// Left null after deserialization when the JSON has no Waypoints.
        /// </summary>
        public System.Collections.Generic.List<GridPosition> Waypoints { get; set; }

        /// <summary>
        /// Not read from or written to JSON, so after loading it stays null until assigned.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string ModuleId { get; set; }
    }



    /// <summary>
    /// Class to hold information about notifications that should be shown
    /// to player. We can't iterate over list during notify so we need to
    /// go over notifications later.
    /// </summary>
    public class NotificationQueueItem
    {
        /// <summary>
        /// Items are collected during change notification and handled afterwards, because the
        /// notified list cannot be modified while it is iterated.
        /// </summary>
        public NotificationQueueItem() { }

        public int ModelId { get; set; }
        public string LocalizationKey { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Stored as a string, unlike the numeric levels used elsewhere.
        /// </summary>
        public string Level { get; set; }
    }

    /// <summary>
    /// This class is intended to allow us to save activevattle data
    /// and send it back.
    /// </summary>
    public class ActiveBattleAbility
    {
        public ActiveBattleAbility() { }

        /// <summary>
        /// Type of ability we want to use.
        /// </summary>
        public BattleAbilityType AbilityType { get; set; }
        /// <summary>
        /// Location of targets.
        /// </summary>
        public GridPosition Target { get; set; }
        /// <summary>
        /// On update this is set to actual time when started.
        /// This can be then long delayed in case of start down
        /// bug appears.
        /// </summary>
        public long ActivationTime { get; set; }
        /// <summary>
        /// How long this ability lasts.
        /// </summary>
        public int Duration { get; set; }
    }
}
