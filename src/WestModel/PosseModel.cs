/*
 * Holds one posse's state (members with roles and states, a capped chat log, an inbox of join
 * requests and invites, and per-event point tallies) and applies the actions that change it. Most
 * action methods look people up through GetMember, check the caller's role and state, change the
 * shared lists, log a notification through AddChatMessage and report through NotifyChange,
 * returning 0 on success and a negative code on failure. People move from PendingRequest or
 * PendingInvite to Normal through the accept methods, to Banned through BanPosseMember, and out of
 * the list through LeavePosse. CreatePosse builds the collections that most action methods read
 * without null checks, so they must be set before those methods run; the query methods near the
 * end tolerate a null member list.
 */
using System;
using System.Collections.Generic;
using BaseModel;
using AppUtils;

namespace WestModel
{
    /// <summary>
    /// Maps PosseName and PossePoints onto the base Name and Score; the rest of the state lives in
    /// the public collections below, which callers can also replace through their setters.
    /// </summary>
    public class PosseModel : GroupModelBase
    {
        public PosseModel (string id) : base(id) { }

        public PosseModel () : base() { }

        public string PosseName {

            get { return Name; }

            set { Name = value; }

        }

        /// <summary>
        /// AddPoints raises this total alongside the event tallies, so the base Score grows with
        /// every credited point.
        /// </summary>
        public int PossePoints {

            get { return Score; }

            set { Score = value; }

        }

        /// <summary>
        /// Upper bound used by HasSpace, compared against Normal members only, so pending and
        /// banned entries do not take a slot.
        /// </summary>
        public int MaxMembers { get; set; }

        /// <summary>
        /// Minimum level JoinPosse demands of a joiner; CreatePosse holds it to 10 through 60 and
        /// ModifyPosse to 10 through the number of PlayerLevelData entries.
        /// </summary>
        public int MinLevelRequired { get; set; }
        /// <summary>
        /// Picks the branch JoinPosse takes (Open, Invite or Request); CreatePosse and ModifyPosse
        /// both refuse None.
        /// </summary>
        public PosseJoinType JoinType { get; set; }

        /// <summary>
        /// Every person with an entry, whatever the state: Normal, pending or Banned. Lookups scan
        /// in order and stop at the first id match, and JoinPosse refuses an id that is already
        /// listed.
        /// </summary>
        public List<PosseMemberInfo> PosseMembers { get; set; }

        /// <summary>
        /// Holds both player messages and the notifications the action methods add; AddChatMessage
        /// keeps it at 50 entries.
        /// </summary>
        public List<ChatMessage> ChatMessages { get; set; }

        /// <summary>
        /// Join requests, invites and leader messages from AddInboxChat; nothing caps its size.
        /// </summary>
        public List<InboxMessage> InboxMessages { get; set; }

        /// <summary>
        /// Points per event name, started at 0 by StartPosseEvent and raised by AddPoints. A name
        /// stays here after a later event begins, which is what lets StartPosseEvent refuse to
        /// restart it.
        /// </summary>
        public Dictionary<String, int> PosseEventPoints { get; set; }
        /// <summary>
        /// The event AddPoints credits; null or empty makes AddPoints return -2.
        /// </summary>
        public String LatestPosseEventName { get; set; }

        /// <summary>
        /// Counts only Normal members through GetMemberAmount(false); the setter discards its
        /// value, so the count always follows PosseMembers.
        /// </summary>
        public int NumMembers { 

            get { return GetMemberAmount(false); } 

            set {  } 

        }

        public long TimeStamp {

            get {

                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToUniversalTime();
                // Whole seconds from the Unix epoch to Created, times 1000, plus LifeTime. The
                // cast drops the fraction before the multiply: Created 12.9 s past the epoch with
                // LifeTime 250 gives 12 * 1000 + 250 = 12250.
                return (long)((Created.ToUniversalTime() - epoch).TotalSeconds) * 1000 + LifeTime;
            }
        }
        
        /// <summary>
        /// Same arithmetic as TimeStamp but adds the caller's time in place of LifeTime; the
        /// accept, join and create methods store the result as JoinTimeStamp. With Created 100.7 s
        /// past the epoch and time 5, it returns 100005.
        /// </summary>
        public long GetJoinTimeStamp (long time) {
            
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToUniversalTime();
            return (long)((Created.ToUniversalTime() - epoch).TotalSeconds) * 1000 + time;
        }

        /// <summary>
        /// Drops the oldest entry at index 0 when 50 are present, so the 51st add leaves entries 2
        /// through 51. ChatMessages must already be set, as CreatePosse does, or reading Count
        /// throws.
        /// </summary>
        public void AddChatMessage (ChatMessage msg) {
                     
            if (ChatMessages.Count >= 50) {

                ChatMessages.RemoveAt(0);

            }

            ChatMessages.Add(msg);
        }
        
        /// <summary>
        /// Counts chat messages newer than lastRead that someone else wrote and that are not system
        /// notifications. Only a Normal member gets a count; unknown, pending and banned ids get 0.
        /// The comparison is strict, so a message sent exactly at lastRead counts as read.
        /// </summary>
        public int GetUnreadChatAmount (string id, long lastRead) {
            
            int amount = 0;
            
            PosseMemberInfo member = GetMember(id);
            
            if (member == null || member.State != PosseMemberState.Normal) {
                
                return 0;
            }
            
            for (int i = 0; i < ChatMessages.Count; i++ ) {
                
                if (ChatMessages[i].SendTime > lastRead && ChatMessages[i].SenderId != id && ChatMessages[i].IsNotification == false) {
                    
                    amount++;
                }
            }
            
            return amount;
        }
        
        
        /// <summary>
        /// Counts inbox messages newer than lastRead, not sent by id, that this member is allowed
        /// to see. Normal and PendingInvite members are counted and everyone else gets 0.
        /// </summary>
        public int GetUnreadInboxAmount (string id, long lastRead) {
            
            int amount = 0;
            
            PosseMemberInfo member = GetMember(id);
            
            if (member == null || (member.State != PosseMemberState.Normal && member.State != PosseMemberState.PendingInvite)) {
                
                return 0;
            }
            
            for (int i = 0; i < InboxMessages.Count; i++ ) {
                
                InboxMessage msg = InboxMessages[i];
                
                // Join requests are shown only to Leader, CoLeader and Deputy, the same roles
                // AcceptRequestToJoin lets answer them.
                if (msg.type == InboxMessageType.Request && member.Role != PosseMemberRole.Leader && member.Role != PosseMemberRole.CoLeader && member.Role != PosseMemberRole.Deputy) {
                    
                    continue;
                }
                
                // An invite counts only for the person it was addressed to.
                if (msg.type == InboxMessageType.Invite && msg.TargetId != id) {
                    
                    continue;
                }
                
                if (member.State != PosseMemberState.Normal && member.State != PosseMemberState.PendingInvite) {
                    
                    continue;
                }
                
                // Someone still holding an invite sees only messages aimed at them, so entries
                // whose TargetId is another id or unset are skipped.
                if (member.State == PosseMemberState.PendingInvite && msg.TargetId != id) {
                    
                    continue;
                }
                
                if (InboxMessages[i].SendTime > lastRead && InboxMessages[i].SenderId != id) {
                    
                    amount++;
                }
            }
            
            return amount;
        }
        
        /// <summary>
        /// Only the Leader role passes; IsPosseLeader gives false for CoLeader and for ids not in
        /// the list.
        /// </summary>
        public bool CanModify (string hid) {
            
            return IsPosseLeader(hid);
        }
        
        /// <summary>
        /// Latest SendTime in the inbox, or 0 when the list is null or empty; SendTime values at or
        /// below 0 never replace the starting 0.
        /// </summary>
        public long GetLastInboxTime () {
            
            long timestamp = 0;
            
            for (int i = 0; i < (InboxMessages == null ? 0 : InboxMessages.Count); i++) {
                                
                if (InboxMessages[i].SendTime > timestamp) {
                    
                    timestamp = InboxMessages[i].SendTime;                  
                    
                }
            }
            
            return timestamp;
        }
        
        /// <summary>
        /// Same scan as GetLastInboxTime, over the chat log, giving 0 for a null or empty log.
        /// </summary>
        public long GetLastChatTime () {
            
            long timestamp = 0;
            
            for (int i = 0; i < (ChatMessages == null ? 0 : ChatMessages.Count); i++) {
                                
                if (ChatMessages[i].SendTime > timestamp) {
                    
                    timestamp = ChatMessages[i].SendTime;                   
                    
                }
            }

            return timestamp;
        }
        
        /// <summary>
        /// Sets the member's chat and inbox read markers to the same ModificationTime. Returns -1
        /// for an id not in the list.
        /// </summary>
        public int SetRead (String senderId, long ModificationTime) {
            
            PosseMemberInfo member = GetMember(senderId);
            
            if (member == null) {
                
                NotifyChange("ErrorSetRead", senderId);
                return -1;
                
            }
            
            member.LastReadChat = ModificationTime;
            member.LastReadInbbox = ModificationTime;
            NotifyChange("MarkedAsRead", senderId);
            return 0;
        }
        
        /// <summary>
        /// Checks in order that the sender is Leader or CoLeader, the join type is not None, the
        /// description has 3 to 350 characters, and the level is in range. The first failure
        /// notifies ErrorModify and returns -1 with nothing changed. On success a notification is
        /// logged before the new settings are stored. The description must be non-null because its
        /// Length is read.
        /// </summary>
        public int ModifyPosse (
            DrillModelManager manager,
            String senderId, 
            String description, 
            PosseJoinType joinType, 
            int maxMembers, 
            String posseName, 
            int levelRequired, 
            String notificationMessage, 
            long ModificationTime) {
            
            PosseMemberInfo leader = GetMember(senderId);
            
            if (leader == null) {
                
                NotifyChange("ErrorModify", senderId);
                return -1;
                
            } 
            
            if (leader.Role != PosseMemberRole.Leader && leader.Role != PosseMemberRole.CoLeader) {
                
                NotifyChange("ErrorModify", senderId);
                return -1;
            }
            
            if (joinType == PosseJoinType.None) {
                
                NotifyChange("ErrorModify", senderId);
                return -1;
            }
            
            if (description.Length < 3 || description.Length > 350) {
                
                NotifyChange("ErrorModify", senderId);                
                return -1;
            }
            
            // The upper bound comes from the economy data: with 60 level entries, 60 passes and 61
            // fails.
            if (levelRequired < 10 || levelRequired > manager.GameEconomyData.PlayerLevelData.Count) {
                
                NotifyChange("ErrorModify", senderId);
                return -1;
            }
            
            ChatMessage notification = new ChatMessage();
            notification.IsNotification = true;
            notification.Message = notificationMessage;
            notification.PosseId = Id;
            
            PosseMemberInfo member = GetMember(senderId);
            
            notification.Role = member.Role;
            notification.SenderId = member.MemberId;
            notification.SenderName = member.Name;
            notification.SendTime = ModificationTime;
            
            AddChatMessage(notification);

            NotifyChange("ChatMessage", member.MemberId);
            
            Description = description;
            JoinType = joinType;
            MaxMembers = maxMembers;
            MinLevelRequired = levelRequired;
            
            NotifyChange("PosseModification", senderId);
            return 0;
        }
        
        /// <summary>
        /// senderId is the officer answering and joinerId is the requester. The officer must be
        /// Leader, CoLeader or Deputy, the posse needs a free Normal slot, and the joiner must be
        /// PendingRequest. The joiner then turns Normal and gets a JoinTimeStamp, a join
        /// notification is logged in their name, and their request leaves the inbox.
        /// </summary>
        public int AcceptRequestToJoin (
            String senderId, 
            String joinerId, 
            String notificationMessage, 
            long ModificationTime) {
            
            PosseMemberInfo leader = GetMember(senderId);
            
            if (leader == null) {
                
                NotifyChange("ErrorJoin", senderId);
                return -1;
            } 
            
            if (leader.Role != PosseMemberRole.Leader 
                && leader.Role != PosseMemberRole.CoLeader 
                && leader.Role != PosseMemberRole.Deputy) {
                
                NotifyChange("ErrorJoin", senderId);
                return -1;
            }
            
            // Space is checked before the joiner is looked up, so a full posse reports
            // ErrorJoinNoSpace even for an unknown joiner.
            if (HasSpace() == false) {
                
                NotifyChange("ErrorJoinNoSpace", senderId);
                return -1;
            }
            
            PosseMemberInfo newMember = GetMember(joinerId);
            
            if (newMember == null) {
                
                NotifyChange("ErrorJoin", senderId);
                return -1;
            }
            
            if (newMember.State != PosseMemberState.PendingRequest) {
                
                NotifyChange("ErrorJoin", senderId);
                return -1;
            }
            
            if (newMember.State != PosseMemberState.Normal) {
                // Records PendingRequest as the state the joiner came from.
                newMember.PreviousState = newMember.State;
            }
            
            newMember.State = PosseMemberState.Normal;
            
            newMember.JoinTimeStamp = GetJoinTimeStamp(ModificationTime);
            
            NotifyChange("PosseJoinAccepted", senderId);
            
            ChatMessage notification = new ChatMessage();
            notification.IsNotification = true;
            notification.Message = notificationMessage;
            notification.PosseId = Id;
            notification.Role = newMember.Role;
            notification.SenderId = newMember.MemberId;
            notification.SenderName = newMember.Name;
            notification.SendTime = ModificationTime;
            
            AddChatMessage(notification);
            
            NotifyChange("ChatMessage", newMember.MemberId);
            
            // Clears the inbox entry JoinPosse created for this request, matched on the joiner as
            // SenderId.
            RemoveInboxNotification(joinerId, InboxMessageType.Request);
            
            NotifyChange("InboxMessage", senderId);
            return 0;
        }
        
        /// <summary>
        /// The sender must be a Normal member whose role passes HasPermission over the target's
        /// role, and may not ban themselves. A banned member stays in PosseMembers, so NumMembers
        /// stops counting them, IsPosseMember turns false, and a later JoinPosse for that id
        /// reports ErrorJoinBanned.
        /// </summary>
        public int BanPosseMember (String senderId, String bannedId, String notificationMessage, long ModificationTime) {
            
            PosseMemberInfo sender = GetMember(senderId);
            
            if (sender == null) {
                
                NotifyChange("ErrorBan", senderId);
                return -1;
                
            }
            
            if (sender.State != PosseMemberState.Normal) {
                
                NotifyChange("ErrorBan", senderId);
                return -1;
            }
            
            PosseMemberInfo banned = GetMember(bannedId);
            
            if (banned == null) {
                
                NotifyChange("ErrorBan", senderId);
                return -1;
            } 
            
            // sender == banned compares references; both come from GetMember on the same list, so
            // the same id yields the same object.
            if (!HasPermission(sender.Role, banned.Role) || sender == banned) {         
             
                NotifyChange("ErrorBan", senderId);
                return -1;
            }
            
            // PreviousState is kept only on the first ban, so a second ban does not overwrite the
            // earlier state with Banned.
            if (banned.State != PosseMemberState.Banned) {
                banned.PreviousState = banned.State;
            }
            
            banned.State = PosseMemberState.Banned;
            
            NotifyChange("PosseBanned", senderId);
            
            ChatMessage notification = new ChatMessage();
            notification.IsNotification = true;
            notification.Message = notificationMessage;
            notification.PosseId = Id;
            
            var sendingMember = GetMember(senderId);
            
            notification.Role = banned.Role;
            notification.SenderId = banned.MemberId;
            notification.SenderName = banned.Name;
            notification.SendTime = ModificationTime;
            
            AddChatMessage(notification);
            
            NotifyChange("ChatMessage", sendingMember.MemberId);
            return 0;
        }
        
        
        
        /// <summary>
        /// A message matches when it is a request sent by targetId or an invite addressed to
        /// targetId. The first match in list order is removed and the scan stops, so each call
        /// removes at most one message, and with no match the inbox is left as it was.
        /// </summary>
        public void RemoveInboxNotification (string targetId, InboxMessageType type) {
            
            int notificationDelete = -1;
            
            for (int i = 0; i < InboxMessages.Count; i++) {
                
                InboxMessage notification = InboxMessages[i];
                
                if (notification.type == InboxMessageType.Request && notification.SenderId == targetId ||
                    (notification.type == InboxMessageType.Invite && notification.TargetId == targetId)) {
                    
                    notificationDelete = i;
                    break;
                    
                }
            }
            
            if (notificationDelete != -1) {
                
                InboxMessages.RemoveAt(notificationDelete);
            }
        }
        
        /// <summary>
        /// senderId is the invitee answering their own invite. The posse needs a free slot and the
        /// member must be PendingInvite, checked in that order. Success makes them Normal with a
        /// JoinTimeStamp, logs a notification, and removes the invite addressed to them.
        /// </summary>
        public int AcceptInviteToJoin (String senderId, String notificationMessage, long ModificationTime) {
            
            PosseMemberInfo member = GetMember(senderId);
            
            if (member == null) {
                
                NotifyChange("ErrorJoinAccept", senderId);
                return -1;
                
            }
            
            if (HasSpace() == false) {
                
                NotifyChange("ErrorJoinNoSpace", senderId);
                return -1;
            }
            
            if (member.State != PosseMemberState.PendingInvite) {
                
                NotifyChange("ErrorJoinAccept", senderId);
                return -1;
            }
            
            if (member.State != PosseMemberState.Normal) {
                member.PreviousState = member.State;
            }
            
            member.State = PosseMemberState.Normal;
            
            member.JoinTimeStamp = GetJoinTimeStamp(ModificationTime);
            
            NotifyChange("PosseInviteAccepted", senderId);
            
            ChatMessage notification = new ChatMessage();
            notification.IsNotification = true;
            notification.Message = notificationMessage;
            notification.PosseId = Id;
            notification.Role = member.Role;
            notification.SenderId = member.MemberId;
            notification.SenderName = member.Name;
            notification.SendTime = ModificationTime;
            
            AddChatMessage(notification);
            
            NotifyChange("ChatMessage", member.MemberId);
            
            RemoveInboxNotification(senderId, InboxMessageType.Invite);

            NotifyChange("InboxMessage", senderId);
            return 0;
        }
        
        /// <summary>
        /// The sender must pass HasPermission over both the member's current role and the role
        /// being given, so in the order HasPermission uses, the sender must rank at or above both.
        /// Giving Leader to someone else moves the sender to CoLeader, handing over the lead. When
        /// the member already holds the role, it returns 0 without a notification.
        /// </summary>
        public int ModifyPosseMember (String senderId, PosseMemberRole role, String memberId, String notificationMessage, long ModificationTime) {
            
            PosseMemberInfo sender = GetMember(senderId);
            
            if (sender == null) {
                
                NotifyChange("ErrorModifyMember", senderId);
                return -1;
            }
            
            PosseMemberInfo member = GetMember(memberId);
            
            if (member == null) {
                
                NotifyChange("ErrorModifyMember", senderId);
                return -1;
            }
            
            if (!HasPermission(sender.Role, member.Role)) {
                
                NotifyChange("ErrorModifyMember", senderId);
                return -1;
            }
            
            if (!HasPermission(sender.Role, role)) {
                
                NotifyChange("ErrorModifyMember", senderId);
                return -1;
            }
            
            if (role == PosseMemberRole.Leader && member != sender) {
                
                sender.Role = PosseMemberRole.CoLeader;
            }
            
            if (member.Role == role) {
                
                NotifyChange("PosseMemberModification", senderId);
                return 0;
            }
            
            member.Role = role;
            
            ChatMessage notification = new ChatMessage();
            notification.IsNotification = true;
            notification.Message = notificationMessage;
            notification.PosseId = Id;
            // sender.Role is read after any hand-over above, so a leader who passes on the lead
            // appears here as CoLeader; MessageValue carries the changed member's name.
            notification.Role = sender.Role;
            notification.SenderId = sender.MemberId;
            notification.SenderName = sender.Name;
            notification.MessageValue = member.Name;
            notification.SendTime = ModificationTime;
            
            AddChatMessage(notification);
            
            NotifyChange("ChatMessage", senderId);
            
            NotifyChange("PosseMemberModification", senderId);
            return 0;
        }
        
        /// <summary>
        /// Updates the stored level of the entry with senderId, whatever its state, and logs a
        /// notification whose MessageValue is the new level as text.
        /// </summary>
        public int ModifyPosseMemberLevel (String senderId, int level, String notificationMessage, long ModificationTime) {
            
            PosseMemberInfo member = GetMember(senderId);
            
            if (member == null) {
                
                NotifyChange("ErrorModifyMember", senderId);
                return -1;
            }
            
            member.Level = level;
            
            ChatMessage notification = new ChatMessage();
            notification.IsNotification = true;
            notification.Message = notificationMessage;
            notification.PosseId = Id;
            notification.Role = member.Role;
            notification.SenderId = member.MemberId;
            notification.SenderName = member.Name;
            notification.MessageValue = member.Level.ToString();
            notification.SendTime = ModificationTime;
            
            AddChatMessage(notification);
            
            NotifyChange("ChatMessage", senderId);
            
            NotifyChange("PosseMemberLevel", senderId);
            return 0;
        }

        /// <summary>
        /// If eventName matches the latest event, nothing resets and PosseEventStarted is still
        /// reported with 0. A new name that was used before returns -1 without notifying. Otherwise
        /// the name becomes latest, its tally starts at 0, and every member's
        /// LatestPosseEventPoints goes back to 0. For events A, B, then A again, the third call
        /// returns -1.
        /// </summary>
        public int StartPosseEvent (string eventName) {

            if (LatestPosseEventName != eventName) {

                if (PosseEventPoints.ContainsKey (eventName)) {

                    return -1;
                }

                LatestPosseEventName = eventName;
                PosseEventPoints.Add (LatestPosseEventName, 0);

                for (int i = 0; i < PosseMembers.Count; i++) {

                    PosseMembers [i].LatestPosseEventPoints = 0;
                }
            }

            NotifyChange ("PosseEventStarted", null);

            return 0;
        }

        /// <summary>
        /// Returns -1 for an unknown id and -2 when no event is running, with nothing changed in
        /// either case. Otherwise points go to the member's current-event total, the event's tally
        /// and PossePoints, and a notification carries the amount as text. The dictionary must hold
        /// LatestPosseEventName as a key, which StartPosseEvent ensures. Only PossePoints is
        /// reported through NotifyChange.
        /// </summary>
        public int AddPoints (int points, string hashId, long ModificationTime, string notificationMessage) {

            PosseMemberInfo member = GetMember (hashId);

            if (member == null) {

                return -1;
            }

            if (string.IsNullOrEmpty(LatestPosseEventName)) {

                return -2;
            }

            member.LatestPosseEventPoints += points;
            PosseEventPoints[LatestPosseEventName] += points;

            
            ChatMessage notification = new ChatMessage();
            notification.IsNotification = true;
            notification.Message = notificationMessage;
            notification.MessageValue = points.ToString();
            notification.PosseId = Id;
            notification.Role = member.Role;
            notification.SenderId = member.MemberId;
            notification.SenderName = member.Name;
            notification.SendTime = ModificationTime;
            
            AddChatMessage(notification);
            
            PossePoints += points;

            NotifyChange("PossePoints", hashId);
            
            return 0;
        }
        
        /// <summary>
        /// Only a Normal member may post, and the 50-entry cap of AddChatMessage applies.
        /// </summary>
        public int AddChat (String senderId, ChatMessage message) {
            
            PosseMemberInfo sender = GetMember(senderId);
            
            if (sender == null || sender.State != PosseMemberState.Normal) {
                
                NotifyChange("ErrorChat", senderId);
                return -1;
                
            }
            
            AddChatMessage(message);
            NotifyChange("ChatMessage", senderId);
            return 0;
        }
        

        /// <summary>
        /// Only a Normal Leader or CoLeader may add to the inbox.
        /// </summary>
        public int AddInboxChat (String senderId, InboxMessage message) {

            PosseMemberInfo sender = GetMember (senderId);

            if (sender == null || sender.State != PosseMemberState.Normal) {

                NotifyChange ("ErrorInbox", senderId);
                return -1;

            }

            if (sender.Role != PosseMemberRole.Leader && sender.Role != PosseMemberRole.CoLeader) {

                NotifyChange ("ErrorInbox", senderId);
                return -1;

            }

            InboxMessages.Add(message);
            NotifyChange("InboxMessage", senderId);
            
            return 0;
        }
        
        /// <summary>
        /// senderId is who acts and leaverId is who goes; they are the same for a voluntary leave.
        /// A leader may leave alone only while GetActiveMembers is 1, and that count includes
        /// pending entries, so an open invite also blocks it. Removing someone else needs
        /// HasPermission over their role, except for entries with role None, which HasPermission
        /// always refuses.
        /// </summary>
        public int LeavePosse (String senderId, String leaverId, String notificationMessage, long ModificationTime ) {
            
            PosseMemberInfo sender = GetMember(senderId);
            
            if (sender == null) {
                
                NotifyChange("ErrorLeave", senderId);
                return -1;
            }
            
            PosseMemberInfo leaver = GetMember(leaverId);
            
            if (leaver == null) {
                
                NotifyChange("ErrorLeave", senderId);
                return -1;
            }
            
            if (sender.MemberId == leaver.MemberId) {
                
                if (sender.Role == PosseMemberRole.Leader && GetActiveMembers() != 1) {
                    
                    NotifyChange("ErrorLeave", senderId);
                    return -1;
                }
            }
            else if (leaver.Role != PosseMemberRole.None && !HasPermission(sender.Role, leaver.Role)) {
                
                NotifyChange("ErrorLeave", senderId);
                return -1;
            }
            
            // A pending invitee leaves along with their invite, and a fixed rejection notification
            // is logged only when they decline it themselves. A pending requester leaves along
            // with their request and no chat entry. Anyone else, Normal or Banned, gets the
            // caller's notification message.
            if (leaver.State == PosseMemberState.PendingInvite) {
                
                RemoveInboxNotification(leaver.MemberId, InboxMessageType.Invite);
                NotifyChange("InboxMessage", senderId);
                
                if (leaver.MemberId == senderId) {
                    
                    ChatMessage notification = new ChatMessage();
                    notification.IsNotification = true;
                    notification.Message = "LOC_POSSE_INVITE_REJECTED";
                    notification.PosseId = Id;
                    notification.Role = leaver.Role;
                    notification.SenderId = leaver.MemberId;
                    notification.SenderName = leaver.Name;
                    notification.SendTime = ModificationTime;
                    
                    AddChatMessage(notification);
                    
                    NotifyChange("ChatMessage", leaver.MemberId);
                }
                
            } 
            else if (leaver.State == PosseMemberState.PendingRequest) {
                
                RemoveInboxNotification(leaver.MemberId, InboxMessageType.Request);
                NotifyChange("InboxMessage", senderId);
                
            } 
            else {
                
                ChatMessage notification = new ChatMessage();
                notification.IsNotification = true;
                notification.Message = notificationMessage;
                notification.PosseId = Id;
                
                notification.Role = leaver.Role;
                notification.SenderId = leaver.MemberId;
                notification.SenderName = leaver.Name;
                notification.SendTime = ModificationTime;
                
                AddChatMessage(notification);
                
                NotifyChange("ChatMessage", leaver.MemberId);
            }
            
            // Deletes the first entry with the leaver's id; GetMember found the leaver above, so
            // an entry is there to remove.
            int memberDelete = -1;
            
            for (int i = 0; i < PosseMembers.Count; i++) {
                
                if (PosseMembers[i].MemberId == leaver.MemberId) {
                    
                    memberDelete = i;
                    break;
                }
            }
            
            if (memberDelete != -1) {
                
                PosseMembers.RemoveAt(memberDelete);
            }
            
            NotifyChange("PosseMemberLeft", senderId);
            return 0;
        }
        
        /// <summary>
        /// senderId is who acts and joinerId is who joins. An id already listed, in any state, is
        /// refused, with ErrorJoinBanned for a banned one. The join type then picks the new state:
        /// Open makes a self-join Normal and an officer's add a PendingInvite; Invite makes a
        /// PendingInvite and needs a listed sender who is not a plain Member; Request takes only a
        /// self-join, as PendingRequest.
        /// </summary>
        public int JoinPosse (String senderId, String joinerId, String joinerName, int joinerLevel, String notificationMessage, long ModificationTime) {
            
            PosseMemberInfo existingMember = GetMember(joinerId);
            
            PosseMemberInfo sender = GetMember(senderId);
            
            PosseMemberState state = PosseMemberState.None;
            
            if (existingMember != null) {
                
                if (existingMember.State == PosseMemberState.Banned) {
                    
                    NotifyChange("ErrorJoinBanned", senderId);
                    return -1;
                }
                
                NotifyChange("ErrorJoin", senderId);
                return -1;
            }
            
            if (JoinType == PosseJoinType.Open) {
                
                if (senderId != joinerId) {
                    
                    if (sender == null || sender.Role == PosseMemberRole.Member) {
                        
                        NotifyChange("ErrorJoin", senderId);
                        return -1;
                    }
                    
                    state = PosseMemberState.PendingInvite;
                }
                
                else {
                    
                    state = PosseMemberState.Normal;
                }
            }
            
            else if (JoinType == PosseJoinType.Invite) {
                
                // A self-invite fails here: the joiner is not listed, so with the same id the
                // sender is null too.
                if (sender == null || sender.Role == PosseMemberRole.Member) {
                    
                    NotifyChange("ErrorJoin", senderId);
                    return -1;
                }
                
                state = PosseMemberState.PendingInvite;
            }
            
            else if (JoinType == PosseJoinType.Request) {
                
                if (senderId != joinerId) {
                    
                    NotifyChange("ErrorJoin", senderId);
                    return -1;
                }
                
                state = PosseMemberState.PendingRequest;
            }
            
            // Level and space are checked after the join type, so a join-type error is reported
            // first. A self-join below the level reports ErrorJoinLevel; an invite reports
            // ErrorJoinLevelInvite with the sender and joiner ids as a pair.
            if (joinerLevel < MinLevelRequired) {
                
                if (joinerId == senderId) {

                    NotifyChange("ErrorJoinLevel", senderId);
                    
                }
                
                else {
                    
                    NotifyChange("ErrorJoinLevelInvite", new KeyValuePair<string, string>(senderId, joinerId));
                }
                return -1;
            }
            
            // Space counts Normal members only, so pending invites and requests can exceed
            // MaxMembers while they wait; the accept methods check space again.
            if (HasSpace() == false) {
                
                NotifyChange("ErrorJoinNoSpace", senderId);
                return -1;
            }
            
            PosseMemberInfo newMember = new PosseMemberInfo();
            newMember.LastReadChat = ModificationTime;
            newMember.LastReadInbbox = 0;
            newMember.Level = joinerLevel;
            newMember.MemberId = joinerId;
            newMember.Name = joinerName;
            newMember.Role = PosseMemberRole.Member;
            newMember.State = state;
            
            // Only a Normal joiner gets a JoinTimeStamp now; pending ones get it when an accept
            // method turns them Normal.
            if (newMember.State == PosseMemberState.Normal) {
                
                newMember.JoinTimeStamp = GetJoinTimeStamp(ModificationTime);
            }
            
            PosseMembers.Add(newMember);
            
            if (newMember.State == PosseMemberState.Normal) {
                
                ChatMessage notification = new ChatMessage();
                notification.IsNotification = true;
                notification.Message = notificationMessage;
                notification.PosseId = Id;
                
                notification.Role = newMember.Role;
                notification.SenderId = newMember.MemberId;
                notification.SenderName = newMember.Name;
                notification.SendTime = ModificationTime;
                
                AddChatMessage(notification);
                
                NotifyChange("ChatMessage", newMember.MemberId);
                
                NotifyChange("PosseMemberJoined", senderId);
            }
            
            // Each pending state leaves one inbox message that RemoveInboxNotification later
            // matches: a request keyed by the joiner as SenderId, an invite keyed by the joiner as
            // TargetId.
            if (newMember.State == PosseMemberState.PendingRequest) {
                
                InboxMessage request = new InboxMessage();
                request.Message = "LOC_POSSE_JOIN_REQUESTED_NOTIFICATION";
                request.PosseId = Id;
                request.Role = PosseMemberRole.None;
                request.SenderId = newMember.MemberId;
                request.SenderLevel = newMember.Level;
                request.SenderName = newMember.Name;
                request.SendTime = ModificationTime;
                request.type = InboxMessageType.Request;
                
                InboxMessages.Add(request);
                NotifyChange("InboxMessage", newMember.MemberId);
                NotifyChange("PosseMemberRequested", senderId);
                
            }
            
            else if (newMember.State == PosseMemberState.PendingInvite) {
                
                InboxMessage request = new InboxMessage();
                request.Message = "LOC_POSSE_JOIN_INVITE_NOTIFICATION";
                request.PosseId = Id;
                
                request.Role = sender.Role;
                request.SenderId = sender.MemberId;
                request.SenderLevel = sender.Level;
                request.SenderName = sender.Name;
                request.TargetId = newMember.MemberId;
                request.TargerName = PosseName;
                // SendTime is one past ModificationTime, so the invite is strictly later than
                // anything logged at ModificationTime and counts as unread against a lastRead
                // equal to it.
                request.SendTime = ModificationTime + 1;
                request.type = InboxMessageType.Invite;
                
                InboxMessages.Add(request);
                NotifyChange("InboxMessage", newMember.MemberId);
                NotifyChange("PosseMemberInvited", senderId);
            }
            
            return 0;
        }
        
        /// <summary>
        /// The leader entry must carry senderId and the Leader role; the description needs 3 to 350
        /// characters, the name 3 to 13, and the level 10 to 60. Any failure notifies ErrorCreate
        /// and returns -1 before anything changes. Success replaces the chat, inbox, event and
        /// member collections with new ones, so any earlier state is dropped.
        /// </summary>
        public int CreatePosse (
            String senderId,
            String description, 
            PosseJoinType joinType, 
            int maxMembers, 
            String posseName, 
            PosseMemberInfo leader, 
            int levelRequired, 
            String notificationMessage, 
            long ModificationTime) {
            
            if (joinType == PosseJoinType.None) {
                
                NotifyChange("ErrorCreate", senderId);
                return -1;
            }
            
            if (leader.MemberId != senderId) {
                
                NotifyChange("ErrorCreate", senderId);
                return -1;
            }
            
            if (leader.Role != PosseMemberRole.Leader) {
                
                NotifyChange("ErrorCreate", senderId);
                return -1;
            }
            
            if (description.Length < 3 || description.Length > 350) {
                
                NotifyChange("ErrorCreate", senderId);
                return -1;
            }
            
            if (posseName.Length > 13 || posseName.Length < 3) {
                
                NotifyChange("ErrorCreate", senderId);
                return -1;
            }
            
            if (levelRequired < 10 || levelRequired > 60) {
                
                NotifyChange("ErrorCreate", senderId);
                return -1;
            }

            // The chat log must exist before the notification below is added, because
            // AddChatMessage reads its Count.
            ChatMessages = new List<ChatMessage>();
            InboxMessages = new List<InboxMessage>();
            PosseEventPoints = new Dictionary<String, int>();
            
            ChatMessage notification = new ChatMessage();
            notification.IsNotification = true;
            notification.Message = notificationMessage;
            notification.PosseId = Id;
            
            notification.Role = leader.Role;
            notification.SenderId = leader.MemberId;
            notification.SenderName = leader.Name;
            notification.SendTime = ModificationTime;
            
            AddChatMessage(notification);

            NotifyChange("ChatMessage", leader.MemberId);
            
            Description = description;
            JoinType = joinType;
            MaxMembers = maxMembers;
            PosseName = posseName;
            MinLevelRequired = levelRequired;
            // The member list is created after the notification is logged, and the leader becomes
            // its only entry.
            PosseMembers = new List<PosseMemberInfo>();
            
            leader.JoinTimeStamp = GetJoinTimeStamp(ModificationTime);
            PosseMembers.Add(leader);

            NotifyChange("PosseCreated", senderId);
            
            return 0;
        }
        
        /// <summary>
        /// Finds the first entry with memberId and reports whether it holds the Leader role, in any
        /// state; a null list or an unknown id gives false.
        /// </summary>
        public bool IsPosseLeader (string memberId) {
            
            if (PosseMembers == null) {
                
                return false;
                
            }
            
            for (int i = 0; i < PosseMembers.Count; i++) {
                
                if (PosseMembers[i].MemberId == memberId) {
                    
                    if (PosseMembers[i].Role == PosseMemberRole.Leader) {
                        
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Counts every entry except Banned ones, so pending invites and requests are included;
        /// LeavePosse uses this to decide whether a leader is alone.
        /// </summary>
        public int GetActiveMembers () {
            
            if (PosseMembers == null) {
                
                return 0;
            }
            
            int amount = 0;
            
            for (int i = 0; i < PosseMembers.Count; i++) {
                
                if (PosseMembers[i].State != PosseMemberState.Banned) {
                    
                    amount++;
                }
            }
            
            return amount;
        }
        
        /// <summary>
        /// Role of the first matching entry in any state, or None for an unknown id or a null list.
        /// </summary>
        public PosseMemberRole GetRoleInPosse (string memberId) {
            
            if (PosseMembers == null) {
                
                return PosseMemberRole.None;
            }
            
            for (int i = 0; i < PosseMembers.Count; i++) {
                
                if (PosseMembers[i].MemberId == memberId) {
                    
                    return PosseMembers[i].Role;
                }
            }
            
            return PosseMemberRole.None;
        }
        
        /// <summary>
        /// Compares the Normal count with MaxMembers. With MaxMembers 5, four Normal members and
        /// three pending ones, there is still space.
        /// </summary>
        public bool HasSpace () {
            
            if (PosseMembers == null) {
                
                return false;
            }
            
            return NumMembers < MaxMembers;
        }
        
        public bool IsPosseMember (string memberId) {
            
            if (PosseMembers == null) {
                
                return false;
            }
            
            for (int i = 0; i < PosseMembers.Count; i++) {
                
                if (PosseMembers[i].MemberId == memberId && PosseMembers[i].State == PosseMemberState.Normal) {
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// True for a listed id in any state other than Normal, which includes both pending states
        /// and Banned.
        /// </summary>
        public bool IsPosseInitiate (string memberId) {
            
            if (PosseMembers == null) {
                
                return false;
                
            }
            
            for (int i = 0; i < PosseMembers.Count; i++) {
                
                if (PosseMembers[i].MemberId == memberId && PosseMembers[i].State != PosseMemberState.Normal) {
                    
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// With includePending set, the raw entry count is returned, which also counts Banned
        /// entries; otherwise only Normal ones are counted.
        /// </summary>
        public int GetMemberAmount (bool includePending = false) {
            
            if (PosseMembers == null) {
                
                return 0;
            }
            
            if (includePending) {
                
                return PosseMembers.Count;
            }
            
            int amount = 0;
            
            for (int i = 0; i < PosseMembers.Count; i++) {
                
                if (PosseMembers[i].State == PosseMemberState.Normal) {
                    
                    amount++;
                }
            }
            
            return amount;
        }
        
        /// <summary>
        /// Returns the first entry with the id, whatever its state; every action method looks
        /// people up through it, and a null list gives null.
        /// </summary>
        public PosseMemberInfo GetMember(String id) {
            
            if (PosseMembers == null) {
                
                return null;
            }
            
            for (int i = 0; i < PosseMembers.Count; i++) {
                
                if (PosseMembers[i].MemberId == id) {
                    
                    return PosseMembers[i];
                }
            }
            
            return null;
        }

        /// <summary>
        /// TryGetValue leaves points at 0 for an unknown event name, so an event that never started
        /// reads as 0; the dictionary itself must be non-null.
        /// </summary>
        public int GetPosseEventPoints (String eventName) {

            int points = 0;
            PosseEventPoints.TryGetValue (eventName, out points);
            return points;
        }
        
        /// <summary>
        /// Averages Normal members with integer division, so levels 10 and 11 give 21 / 2 = 10;
        /// with no Normal members it returns 0 instead of dividing by zero.
        /// </summary>
        public int GetAveragePlayerLevel () {
            
            if (PosseMembers == null) {
                
                return 0;
            }
            
            int averageLvl = 0;
            int count = 0;
            
            for (int i = 0; i < PosseMembers.Count; i++) {
                
                if (PosseMembers[i].State == PosseMemberState.Normal) {
                    
                    count++;
                    averageLvl += PosseMembers[i].Level;
                }
            }
            
            return count > 0 ? averageLvl / count : 0;
        }

        /// <summary>
        /// Highest level among Normal members, starting from 0, so a posse with no Normal members
        /// gives 0.
        /// </summary>
        public int GetTopPlayerLevel () {
            
            if (PosseMembers == null) {
                
                return 0;
            }
            
            int topLvl = 0;
            
            for (int i = 0; i < PosseMembers.Count; i++) {
                
                if (PosseMembers[i].State == PosseMemberState.Normal) {
                    
                    topLvl = Math.Max (PosseMembers[i].Level, topLvl);
                    
                }
            }
            
            return topLvl;
        }

        /// <summary>
        /// Compares roles by their underlying enum values: the modifier passes when its value is
        /// less than or equal to the target's. Equal roles pass, so a role may act on its peers,
        /// and the result depends on the order in which PosseMemberRole declares its values.
        /// </summary>
        public bool HasPermission (PosseMemberRole modifierRole, PosseMemberRole targetRole) {
            
            // A plain member modifies nobody, and nobody modifies the none role
            if (modifierRole == PosseMemberRole.None || modifierRole == PosseMemberRole.Member || targetRole == PosseMemberRole.None) {
                
                return false;
                
            }
            
            return modifierRole.CompareTo(targetRole) <= 0;
        }
    }
    
}
