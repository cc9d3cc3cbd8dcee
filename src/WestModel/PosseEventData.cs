/*
 * Holds timed posse events with names, start and end stamps, objective text and raid site type.
 * The time lookups walk Events in list order, and GetLatestEvent relies on events being sorted by
 * StartTime.
 */
using System;
using System.Collections.Generic;

namespace WestModel
{
    public class PosseEventData
    {
        public List<PosseEventInfo> Events { get; set; }
        
        public PosseEventData()
        {
            Events = new List<PosseEventInfo>();
        }

        public PosseEventInfo GetEventByName(string name)
        {
            for (int i = 0; i < Events.Count; ++i)
            {
                if (Events[i].Name == name)
                {
                    return Events[i];
                }
            }
            return null;
        }

        public PosseEventInfo GetCurrentEvent(long timeStamp)
        {
            for (int i = 0; i < Events.Count; ++i)
            {
                // Both bounds are inclusive.
                if (Events[i].StartTime <= timeStamp && timeStamp <= Events[i].EndTime)
                {
                    return Events[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the event just before the first one that starts after the time: starts of 100,
        /// 200 and 300 with time 250 give the 200 event. Throws if no later event exists, including
        /// when the list has fewer than two events.
        /// </summary>
        public PosseEventInfo GetLatestEvent(long currentTimeStamp)
        {
            for (int i = 1; i < Events.Count; ++i)
            {
                if (currentTimeStamp < Events[i].StartTime)
                {
                    return Events[i - 1];
                }
            }
            throw new Exception("No latest event");
        }

        public PosseEventInfo GetNextEvent(long timeStamp)
        {
            for (int i = 0; i < Events.Count; ++i)
            {
                if (Events[i].StartTime > timeStamp)
                {
                    return Events[i];
                }
            }

            return null;
        }

    }

    public class PosseEventInfo
    {
        public string Name;
        public long StartTime;
        public long EndTime;
        public string Objective;
        public RaidSiteType RaidSiteType;

        /// <summary>
        /// Lower-cases the name, removes spaces and adds a prefix, so "Gold Rush" becomes
        /// "posse-event-goldrush".
        /// </summary>
        public string GetLeaderboardId()
        {
            return "posse-event-" + Name.ToLower().Replace(" ", string.Empty);
        }
    }
}
