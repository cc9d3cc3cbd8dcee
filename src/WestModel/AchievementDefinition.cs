namespace WestModel
{
    /// <summary>
    /// One achievement from the economy data. Type names the Achievement subclass that tracks it.
    /// </summary>
    public class AchievementDefinition
    {
        public string Id { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// The target as text; most achievements parse it as an integer.
        /// </summary>
        public string Params { get; set; }
        /// <summary>
        /// "&lt;RewardName&gt;=&lt;amount&gt;", e.g. "Diamonds=10".
        /// </summary>
        public string Rewards { get; set; }
        public string TitleLocalizationKey { get; set; }
        public string DescriptionLocalizationKey { get; set; }
    }
}
