/*
 * Plain data records: one for a posse member's identity, role, state, event points, read marks and
 * join time, and one for a leaderboard row.
 */
namespace WestModel
{
    public class PosseMemberInfo
    {
        public PosseMemberInfo() { }

        /// <summary>
        /// Copies level, hashed id and name from the player; role, states, points and timestamps
        /// keep their defaults.
        /// </summary>
        public PosseMemberInfo(PlayerModel playerModel)
        {
            Level = playerModel.Level;
            MemberId = playerModel.HashedId;
            Name = playerModel.Name;
        }

        public string MemberId { get; set; }

        public string Name { get; set; }

        public int Level { get; set; }

        public PosseMemberRole Role { get; set; }

        public PosseMemberState State { get; set; }

        public PosseMemberState PreviousState { get; set; }

        public int LatestPosseEventPoints{ get; set; }

        public long LastReadChat { get; set; }

        public long LastReadInbbox { get; set; }

        /// <summary>
        /// PosseEventModel.EndEvent compares this with the event's start time to decide whether the
        /// member gets rewards.
        /// </summary>
        public long JoinTimeStamp { get; set; }
    }

    public class PosseLeaderboardEntry
    {
        public string Id;
        public long Score;
        public string Name;
    }
}
