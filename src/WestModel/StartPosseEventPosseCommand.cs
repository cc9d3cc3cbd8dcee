/*
 * Applies a group command that switches a posse to a named event. When the name differs from the
 * posse's latest event and one was running, the ending event is first reported with its points,
 * reached milestone tier and the share of Normal members who scored. StartPosseEvent then switches
 * the posse, and a non-zero code makes the command return null. Only the sending player's own
 * client, with a server service, reports the started event and saves the group model.
 */
using System.Collections.Generic;
using BaseModel;

namespace WestModel
{
    public class StartPosseEventPosseCommand : GroupCommandBase
    {
        public string EventName { get; set; }

        public StartPosseEventPosseCommand()
        {
        }

        public override GroupCommandBase Execute(ModelManager manager)
        {
            PosseModel posse = manager.GetGroupModel(GroupId) as PosseModel;

            DrillModelManager manager2 = manager as DrillModelManager;
            // Compared before StartPosseEvent runs, so the later started report still knows
            // whether the name changed.
            bool eventChanged = posse.LatestPosseEventName != EventName;

            // An empty latest name means no earlier event, so no ended report is sent for it.
            if (eventChanged && manager2.Analytics != null && !string.IsNullOrEmpty(posse.LatestPosseEventName))
            {
                PlayerModel player = manager2.Player;
                Dictionary<string, string> eventParameters = new Dictionary<string, string>();
                eventParameters.Add("player_xp_level", player.Level.ToString());
                eventParameters.Add("wanted_score", player.Score.ToString());
                eventParameters.Add("posse_event_id", posse.LatestPosseEventName);
                eventParameters.Add("posse_id", player.GetPosseId());
                int points = posse.GetPosseEventPoints(posse.LatestPosseEventName);
                eventParameters.Add("points", points.ToString());

                int tierReached = manager2.GameEconomyData.PosseEventRewardData.GetObjectiveTierByPoints(posse.LatestPosseEventName,
                    points);
                eventParameters.Add("milestones_completed", tierReached.ToString());

                int normalMembers = 0;
                int partipatedMembers = 0;

                if (posse.PosseMembers != null)
                {
                    for (int i = 0; i < posse.PosseMembers.Count; i++)
                    {
                        // Only members in the Normal state count; each counts as participating if
                        // it has more than zero points in the latest event.
                        if (posse.PosseMembers[i].State == PosseMemberState.Normal)
                        {
                            normalMembers++;
                            partipatedMembers += posse.PosseMembers[i].LatestPosseEventPoints > 0 ? 1 : 0;
                        }
                    }

                    if (normalMembers > 0)
                    {
                        // Integer division rounds down: 3 of 7 members gives 300 / 7 = 42. With no
                        // Normal members the parameter is left out, which avoids dividing by zero.
                        eventParameters.Add("participated_players_percentage",
                            (partipatedMembers * 100 / normalMembers).ToString());
                    }
                }

                manager2.Analytics.CreateEvent("posse_event_ended", eventParameters);
            }

            int errorCode = posse.StartPosseEvent(EventName);

            if (errorCode != 0)
            {
                manager2.Debug.LogWarning("StartPosseEventPosseCommand player " + SenderId + " event " + EventName + " failed " + errorCode);
                // A non-zero code stops here, so neither the started report nor the save happens.
                return null;
            }

            // Restricted to the client whose player sent the command, so other clients running it
            // only update their local posse.
            if (errorCode == 0 && SenderId == manager2.Player.HashedId && manager2.ServerService != null)
            {
                if (eventChanged && manager2.Analytics != null)
                {
                    PlayerModel player = manager2.Player;
                    Dictionary<string, string> eventParameters = new Dictionary<string, string>();
                    eventParameters.Add("player_xp_level", player.Level.ToString());
                    eventParameters.Add("wanted_score", player.Score.ToString());
                    eventParameters.Add("posse_event_id", posse.LatestPosseEventName);
                    eventParameters.Add("posse_id", player.GetPosseId());
                    eventParameters.Add("member_count", posse.GetMemberAmount(false).ToString());
                    eventParameters.Add("average_player_level", posse.GetAveragePlayerLevel().ToString());
                    eventParameters.Add("top_player_level", posse.GetTopPlayerLevel().ToString());
                    manager2.Analytics.CreateEvent("posse_event_started", eventParameters);
                }

                manager2.ServerService.SaveGroupModel(posse.Id);
            }

            return this;
        }
    }
}
