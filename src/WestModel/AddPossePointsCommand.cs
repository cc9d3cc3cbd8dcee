/*
 * Adds the sender's points to the posse's current event. For the local player it then saves the
 * posse, posts the posse's event total to the event leaderboard and reports contribution
 * analytics. The objective tier is read from the economy data both before and after AddPoints, so
 * a tier change can be detected and reported as a milestone. A posse with no current event name,
 * or an AddPoints result other than 0, logs a warning and returns null instead of the command.
 */
namespace WestModel
{
  using BaseModel;
  using System.Collections.Generic;

  public class AddPossePointsCommand : GroupCommandBase
  {
    public string Notification
    {
      get; set;
    }

    public long ModificationTime
    {
      get; set;
    }

    public int Points
    {
      get; set;
    }

    public override GroupCommandBase Execute(ModelManager manager)
    {
      PosseModel posse = (PosseModel)manager.GetGroupModel(this.GroupId);
      DrillModelManager dmm = (DrillModelManager)manager;

      if (this.ModificationTime == 0)
      {
        this.ModificationTime = this.Time;
      }

      // The event name must be set before PosseEventPoints is indexed by it below.
      if (string.IsNullOrEmpty(posse.LatestPosseEventName))
      {
        dmm.Debug.LogWarning("AddPossePointsCommand posse event not started for player " + this.SenderId + " in posse " + posse.Id);
        return null;
      }

      // previousTier is taken before AddPoints changes the total. For example, if the lookup maps
      // 90 points to tier 1 and 110 to tier 2, adding 20 to 90 makes previousTier and currentTier
      // differ, and the milestone event fires.
      int previousTier = dmm.GameEconomyData.PosseEventRewardData.GetObjectiveTierByPoints(posse.LatestPosseEventName, posse.PosseEventPoints[posse.LatestPosseEventName]);

      int result = posse.AddPoints(this.Points, this.SenderId, this.ModificationTime, this.Notification);

      if (result != 0)
      {
        dmm.Debug.LogWarning("AddPossePointsCommand player " + this.SenderId + " failed " + result);
        return null;
      }

      int currentTier = dmm.GameEconomyData.PosseEventRewardData.GetObjectiveTierByPoints(posse.LatestPosseEventName, posse.PosseEventPoints[posse.LatestPosseEventName]);

      // result is always 0 at this point because nonzero results returned earlier, so the branch
      // depends only on the sender being the local player and on a server service existing.
      if (result == 0 && SenderId == dmm.Player.HashedId && dmm.ServerService != null)
      {
        dmm.ServerService.SaveGroupModel(posse.Id);

        // The leaderboard entry is keyed by posse id, scored with the posse's total for the
        // current event, and carries the posse name serialized into Details. It is saved only if
        // the economy data knows the event.
        PosseLeaderboardEntry pleaderboardEntry = new PosseLeaderboardEntry();
        pleaderboardEntry.Name = posse.Name;

        LeaderboardEntry leaderboardEntry = new LeaderboardEntry();
        leaderboardEntry.Id = posse.Id;
        leaderboardEntry.Score = posse.GetPosseEventPoints(posse.LatestPosseEventName);
        leaderboardEntry.Details = dmm.GetMessageSerializer().SerializeObject(pleaderboardEntry);

        PosseEventInfo eventInfo = dmm.GameEconomyData.PosseEventData.GetEventByName(posse.LatestPosseEventName);

        if (eventInfo != null)
        {
          dmm.ServerService.SaveLeaderboardEntry(eventInfo.GetLeaderboardId(), leaderboardEntry);
        }

        // send contribution analytics 
        if (dmm.Analytics != null)
        {
          PosseMemberInfo member = posse.GetMember(this.SenderId);
          {
            PlayerModel player = dmm.Player;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("player_xp_level", player.Level.ToString());
            parameters.Add("wanted_score", player.Score.ToString());
            parameters.Add("posse_event_id", posse.LatestPosseEventName);
            parameters.Add("posse_id", player.GetPosseId());
            // points is the member's own LatestPosseEventPoints, not the amount added by this
            // command.
            parameters.Add("points", member.LatestPosseEventPoints.ToString());

            dmm.Analytics.CreateEvent("posse_event_contribution", parameters);

            if (previousTier != currentTier)
            {
              // The dictionary is cleared and refilled with the milestone fields, including the
              // new tier as milestones.
              parameters.Clear();
              parameters.Add("player_xp_level", player.Level.ToString());
              parameters.Add("wanted_score", player.Score.ToString());
              parameters.Add("posse_event_id", posse.LatestPosseEventName);
              parameters.Add("posse_id", player.GetPosseId());
              parameters.Add("milestones", currentTier.ToString());
              parameters.Add("member_count", posse.GetMemberAmount(false).ToString());
              parameters.Add("average_player_level", posse.GetAveragePlayerLevel().ToString());
              parameters.Add("top_player_level", posse.GetTopPlayerLevel().ToString());

              // Only members in Normal state are counted. The percentage uses integer division, so
              // 2 contributors out of 3 normal members gives 200 / 3 = 66. With no normal members
              // the field is left out, which avoids dividing by zero.
              int normalMemberCount = 0;
              int contributedMemberCount = 0;

              if (posse.PosseMembers != null)
              {
                for (int i = 0; i < posse.PosseMembers.Count; i++)
                {
                  if (posse.PosseMembers[i].State == PosseMemberState.Normal)
                  {
                    normalMemberCount++;
                    contributedMemberCount += posse.PosseMembers[i].LatestPosseEventPoints > 0 ? 1 : 0;
                  }
                }

                if (normalMemberCount > 0)
                {
                  parameters.Add("participated_players_percentage", (contributedMemberCount * 100 / normalMemberCount).ToString());
                }
              }

              dmm.Analytics.CreateEvent("posse_event_milestone_reached", parameters);
            }
          }
        }

      }

      return this;
    }
  }
}
