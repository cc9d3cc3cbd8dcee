/*
 * Shows one posse's details in the posse management panel and turns presses on it into posse
 * commands. SetValues fills the labels, builds one PosseMemberLine per non-banned member, and
 * picks what the shared leave/join button offers from the player's relation to the shown posse;
 * RefreshLines then stacks the member lines vertically. Presses on that button, on the edit button
 * and on each member line's edit, visit and reject buttons build a command and run it through the
 * model manager's ExecuteCommand. When the result is not OK, they post a notification and reopen
 * the info view if the management panel is still open.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The public fields are assigned from outside this class and are never set here; PosseInfo and
/// memberLines are the only state this class writes.
/// </summary>
public class PosseInfoView : PosseWindow
{
    public UILabel PosseName;
    public UILabel PosseMembers;
    public UILabel JoinType;
    public UILabel JoinLevel;
    public UILabel Description;
    public GUIEventTarget ClickableLeaveJoin;
    public UILabel LeaveJoin;
    public GUIEventTarget ClickableEdit;
    public GameObject PosseMemberLinePrefab;
    /// <summary>
    /// Only x and z are used for every member line; y is where the first line sits and where
    /// RefreshLines starts stacking.
    /// </summary>
    public Vector3 MemberStartPosition;
    /// <summary>
    /// Added to the running y after each non-extended line in RefreshLines, and used alone for the
    /// first placement in CreateMemberLine.
    /// </summary>
    public float MemberYOffSet;
    /// <summary>
    /// Added to the running y instead of MemberYOffSet after a line whose IsExtended is true.
    /// </summary>
    public float MemberExtendedYOffSet;
    /// <summary>
    /// Sprite name given to Button for leave, disband, reject-invite and cancel-request actions;
    /// GreenButton is used for join and request-to-join.
    /// </summary>
    public string RedButton;
    public string GreenButton;
    public UISprite Button;

    /// <summary>
    /// The posse last passed to SetValues; join, request and edit actions target its Id, and every
    /// member line receives it.
    /// </summary>
    public WestModel.PosseModel PosseInfo { get; protected set; }

    /// <summary>
    /// Lines in creation order, which is the posse's member order with banned members skipped;
    /// RefreshLines stacks them in this order.
    /// </summary>
    private List<PosseMemberLine> memberLines;

    /// <summary>
    /// Binds the two header buttons once; the buttons on each member line are bound separately in
    /// CreateMemberLine.
    /// </summary>
    public void Start()
    {
        ClickableLeaveJoin.SetEventHandler(OnClickLeaveJoin);
        ClickableEdit.SetEventHandler(OnClickEdit);
    }

    /// <summary>
    /// Returns without doing anything if any link from TownManager down to posseManagement is
    /// missing. Otherwise it reopens the info view for the player's own posse, or the search view
    /// when the player has none, so the shown posse after a refresh need not be the one PosseInfo
    /// held.
    /// </summary>
    public override void Refresh()
    {
        if (TownManager.instance == null || TownManager.instance.townView == null || TownManager.instance.townView.hud == null || TownManager.instance.townView.hud.posseManagement == null)
        {
            return;
        }

        if (GameManager.instance.playerModel.GetPosseModelMaybeIn() != null)
        {
            TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(GameManager.instance.playerModel.GetPosseModelMaybeIn());
        }
        else
        {
            TownManager.instance.townView.hud.posseManagement.OpenPosseSearch();
        }        
    }

    /// <summary>
    /// PosseInfo is stored first because CreateMemberLine passes it to each line. The button setup
    /// below reads both the shown posse and the player's own posse, so the same posse can show
    /// different buttons to different players.
    /// </summary>
    public void SetValues(WestModel.PosseModel posseInfo)
    {
        PosseInfo = posseInfo;

        PosseName.text = posseInfo.PosseName;
        // The first argument is GetMemberAmount(false) and the second is MaxMembers, filled into
        // the localized member-count text.
        PosseMembers.text = LocalizationManager.GetText("LOC_POSSE_MEMBER_INFO", posseInfo.GetMemberAmount(false).ToString(), posseInfo.MaxMembers.ToString());
        JoinType.text = LocalizationManager.GetText("LOC_POSSE_JOIN_TYPE_INFO", GameManager.instance.GetPosseJoinType(posseInfo.JoinType));
        JoinLevel.text = LocalizationManager.GetText("LOC_POSSE_LEVEL_INFO", posseInfo.MinLevelRequired.ToString());
        Description.text = LocalizationManager.GetText("LOC_POSSE_DESCRIPTION_INFO", posseInfo.Description);

        // A fresh list per call, so CreateMemberLine's placement index and RefreshLines both start
        // again from MemberStartPosition.
        memberLines = new List<PosseMemberLine>();
        if (posseInfo.PosseMembers != null)
        {
            // Display valid members
            for (int i = 0; i < posseInfo.PosseMembers.Count; ++i)
            {
                // Banned members get no line and take no vertical space in the stack.
                if (posseInfo.PosseMembers[i].State == WestModel.PosseMemberState.Banned)
                {
                    continue;
                }
                CreateMemberLine(posseInfo.PosseMembers[i]);
            }
        }
        // The branches below are tested in order and the first match wins. A player with no posse
        // viewing a full Open posse fails the join branch on HasSpace, is not of the Request type,
        // and has no own posse for the initiate branch, so the final branch hides both buttons.
        var playerId = GameManager.instance.playerModel.HashedId;
        var playerPosse = GameManager.instance.playerModel.GetPosseModelMaybeIn();
        // Leaders and co-leaders of the shown posse are the only players who get the edit button.
        if (posseInfo != null && playerPosse != null && posseInfo.Id == playerPosse.Id
            && (posseInfo.IsPosseLeader(playerId) || posseInfo.GetRoleInPosse(playerId) == WestModel.PosseMemberRole.CoLeader))
        {
            ClickableLeaveJoin.gameObject.SetActive(true);
            // Disband is offered only when the leader is the sole active member. A co-leader
            // always sees Leave, even when alone, because IsPosseLeader is part of the test.
            if(posseInfo.GetActiveMembers() == 1 && posseInfo.IsPosseLeader(playerId))
            {
                LeaveJoin.text = LocalizationManager.GetText("LOC_POSSE_DISBAND");
            }
            else
            {
                LeaveJoin.text = LocalizationManager.GetText("LOC_POSSE_LEAVE");
            }
            Button.spriteName = RedButton;
            ClickableEdit.gameObject.SetActive(true);
        }
        else if (posseInfo != null && playerPosse != null && posseInfo.Id == playerPosse.Id && posseInfo.IsPosseMember(playerId))
        {
            ClickableLeaveJoin.gameObject.SetActive(true);
            LeaveJoin.text = LocalizationManager.GetText("LOC_POSSE_LEAVE");
            Button.spriteName = RedButton;
            ClickableEdit.gameObject.SetActive(false);
        }
        else if (posseInfo.JoinType == WestModel.PosseJoinType.Open && playerPosse == null && posseInfo.HasSpace())
        {
            ClickableLeaveJoin.gameObject.SetActive(true);
            LeaveJoin.text = LocalizationManager.GetText("LOC_POSSE_JOIN");
            Button.spriteName = GreenButton;
            ClickableEdit.gameObject.SetActive(false);
        }
        else if (posseInfo.JoinType == WestModel.PosseJoinType.Request && playerPosse == null)
        {
            ClickableLeaveJoin.gameObject.SetActive(true);
            LeaveJoin.text = LocalizationManager.GetText("LOC_POSSE_REQUEST_TO_JOIN");
            Button.spriteName = GreenButton;
            ClickableEdit.gameObject.SetActive(false);
        }
        else if (posseInfo != null && playerPosse != null && posseInfo.Id == playerPosse.Id && playerPosse.IsPosseInitiate(playerId))
        {
            ClickableLeaveJoin.gameObject.SetActive(true);
            var member = posseInfo.GetMember(GameManager.instance.playerModel.HashedId);
            // The label and sprite change only for these two states.
            if (member.State == WestModel.PosseMemberState.PendingInvite)
            {
                LeaveJoin.text = LocalizationManager.GetText("LOC_POSSE_REJECT_INVITE");
                Button.spriteName = RedButton;
            }
            else if (member.State == WestModel.PosseMemberState.PendingRequest)
            {
                LeaveJoin.text = LocalizationManager.GetText("LOC_POSSE_CANCEL_REQUEST");
                Button.spriteName = RedButton;
            }
            ClickableEdit.gameObject.SetActive(false);
        }
        else
        {
            ClickableLeaveJoin.gameObject.SetActive(false);
            ClickableEdit.gameObject.SetActive(false);
        }

        // Moves the newly created lines from their provisional spots to their stacked positions.
        RefreshLines();
    }

    /// <summary>
    /// The first three branches look at the player's own posse, not PosseInfo. Only when the player
    /// is not its leader, member or initiate does the shown posse's JoinType decide between joining
    /// and requesting.
    /// </summary>
    protected void OnClickLeaveJoin(GUIEventTarget target, string eventType)
    {
        Debug.Log("OnClickLeaveJoin");
        var playerId = GameManager.instance.playerModel.HashedId;
        var posse = GameManager.instance.playerModel.GetPosseModelMaybeIn();

        if (posse != null && posse.IsPosseLeader(playerId))
        {
            // Is leader
            string disbandMessage = LocalizationManager.GetText("LOC_DISBAND_POSSE_MESSAGE");
            // The event warning text replaces the normal message when the latest posse event's
            // start and end strictly enclose the posse's TimeStamp.
            WestModel.PosseEventInfo curEvent = PosseEvent.GetLatestPosseEvent();
            if (curEvent != null && curEvent.StartTime < posse.TimeStamp && curEvent.EndTime > posse.TimeStamp)
            {
                disbandMessage = LocalizationManager.GetText("LOC_POSSE_EVENT_DISBAND_WARNING");
            }

            var hud = TownManager.instance.townView.hud;

            hud.confirmation.SetContent(LocalizationManager.GetText("LOC_DISBAND_POSSE_TITLE"), disbandMessage, LocalizationManager.GetText("LOC_OK"), LocalizationManager.GetText("LOC_CANCEL"));

            // The first listener holds the disband work; the second is empty, so that button only
            // dismisses the dialog.
            hud.confirmation.SetListeners(
                (t, e) =>
                {
                    
                    // Checked only once the first listener runs, against the posse captured when
                    // the button was pressed. With more than one active member, nothing is sent
                    // and the leader is told to promote someone first.
                    if (posse.GetActiveMembers() == 1)
                    {
                        PosseManagement.ShowLoadScreen(LoadScreenType.Disband);
                        PosseManagement.ShowLoadScreen(LoadScreenType.Leave);
                        // Disbanding is sent as a LeavePosseCommand of type LeaderLeave, with the
                        // disbanded key for both the leaver and the rest of the posse.
                        var leaveFirstCommand = new WestModel.LeavePosseCommand();
                        leaveFirstCommand.SenderId = GameManager.instance.playerModel.HashedId;
                        leaveFirstCommand.GroupId = posse.Id;
                        leaveFirstCommand.LeaverId = GameManager.instance.playerModel.HashedId;
                        leaveFirstCommand.Notification = "LOC_POSSE_DISBANDED";
                        leaveFirstCommand.LeaverNotification = "LOC_POSSE_DISBANDED";
                        leaveFirstCommand.ModificationTime = 0;
                        leaveFirstCommand.LeaveType = WestModel.PosseLeaveType.LeaderLeave;
                        var leaveRequest = new WestModel.RequestGroupCommand();
                        // The command is serialized with MessageSerializer and tagged with its
                        // runtime type name, then wrapped in a RequestGroupCommand. Every leave,
                        // accept and cancel action in this class sends its command this way.
                        leaveRequest.Command = new BaseModel.JsonCommand() { Command = GameManager.MessageSerializer.SerializeObject(leaveFirstCommand), Type = leaveFirstCommand.GetType().ToString() };
                        // ExecuteCommand's return value is cast with as so GetModelResult can be
                        // read from it.
                        var leaveResponse = GameManager.instance.modelManager.ExecuteCommand(leaveRequest) as WestModel.DrillModelCommandRespond;
                        var leaveResult = leaveResponse.GetModelResult();
                        if (leaveResult != WestModel.DrillModelResult.OK)
                        {
                            // The value 4 is passed to SetNotification for every failure in this
                            // class.
                            TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_LEAVE", 4);
                            // Reopening only while the panel is open keeps a failed action from
                            // opening the panel after the player closed it.
                            if (TownManager.instance.townView.hud.posseManagement.isOpen)
                            {
                                TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(posse);
                            }
                        }
                    }
                    else
                    {
                        TownManager.instance.townView.hud.SetNotification("LOC_POSSE_PROMOTE_FIRST", 4);
                    }
                },
                (t, e) =>
                {

                });

            hud.confirmation.Open();            
        }
        else if (posse != null && posse.IsPosseMember(playerId))
        {
            var hud = TownManager.instance.townView.hud;
            string leaveMessage = LocalizationManager.GetText("LOC_LEAVE_POSSE_MESSAGE");
            WestModel.PosseEventInfo curEvent = PosseEvent.GetLatestPosseEvent();
            // Same strict event-window test as the leader path, made against the player's posse
            // TimeStamp.
            if (curEvent != null && curEvent.StartTime < posse.TimeStamp && curEvent.EndTime > posse.TimeStamp)
            {
                leaveMessage = LocalizationManager.GetText("LOC_POSSE_EVENT_LEAVE_WARNING");
            }
            hud.confirmation.SetContent(LocalizationManager.GetText("LOC_LEAVE_POSSE_TITLE"), leaveMessage, LocalizationManager.GetText("LOC_OK"), LocalizationManager.GetText("LOC_CANCEL"));

            hud.confirmation.SetListeners(
                (t, e) =>
                {
                    PosseManagement.ShowLoadScreen(LoadScreenType.Leave);
                    var leaveCommand = new WestModel.LeavePosseCommand();
                    leaveCommand.SenderId = GameManager.instance.playerModel.HashedId;
                    leaveCommand.GroupId = posse.Id;
                    leaveCommand.LeaverId = GameManager.instance.playerModel.HashedId;
                    leaveCommand.LeaverNotification = "LOC_POSSE_YOU_LEFT";
                    leaveCommand.Notification = "LOC_POSSE_LEFT";
                    leaveCommand.ModificationTime = 0;
                    // A normal leave uses different notification keys for the leaver and for the
                    // remaining members.
                    leaveCommand.LeaveType = WestModel.PosseLeaveType.MemberLeave;
                    var request = new WestModel.RequestGroupCommand();
                    request.Command = new BaseModel.JsonCommand() { Command = GameManager.MessageSerializer.SerializeObject(leaveCommand), Type = leaveCommand.GetType().ToString() };
                    var r2 = GameManager.instance.modelManager.ExecuteCommand(request) as WestModel.DrillModelCommandRespond;
                    var result = r2.GetModelResult();
                    if (result != WestModel.DrillModelResult.OK)
                    {
                        TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_LEAVE", 4);
                        if (TownManager.instance.townView.hud.posseManagement.isOpen)
                        {
                            TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(posse);
                        }
                    }
                },
                (t, e) =>
                {

                });

            hud.confirmation.Open();
        }
        else if (posse != null && posse.IsPosseInitiate(playerId))
        {
            var member = posse.GetMember(playerId);
            if (member.State == WestModel.PosseMemberState.PendingInvite)
            {
                PosseManagement.ShowLoadScreen(LoadScreenType.RejectInvite);
                var inviteCommand = new WestModel.LeavePosseCommand();
                inviteCommand.SenderId = GameManager.instance.playerModel.HashedId;
                inviteCommand.GroupId = posse.Id;
                inviteCommand.LeaverId = GameManager.instance.playerModel.HashedId;
                inviteCommand.Notification = "LOC_POSSE_YOU_REJECTED";
                inviteCommand.LeaverNotification = "LOC_POSSE_YOU_REJECTED";
                inviteCommand.ModificationTime = 0;
                // A pending invite is turned down as a RejectInvite leave.
                inviteCommand.LeaveType = WestModel.PosseLeaveType.RejectInvite;
                var rejectRequest = new WestModel.RequestGroupCommand();
                rejectRequest.Command = new BaseModel.JsonCommand() { Command = GameManager.MessageSerializer.SerializeObject(inviteCommand), Type = inviteCommand.GetType().ToString() };
                var rejectResponse = GameManager.instance.modelManager.ExecuteCommand(rejectRequest) as WestModel.DrillModelCommandRespond;
                var rejectResult = rejectResponse.GetModelResult();
                if (rejectResult != WestModel.DrillModelResult.OK)
                {
                    TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_LEAVE", 4);
                    if (TownManager.instance.townView.hud.posseManagement.isOpen)
                    {
                        TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(posse);
                    }
                }
                Debug.Log("Posse reject invite requested");
            }
            else if (member.State == WestModel.PosseMemberState.PendingRequest)
            {
                PosseManagement.ShowLoadScreen(LoadScreenType.CancelRequest);
                var rejectCommand = new WestModel.LeavePosseCommand();
                rejectCommand.SenderId = GameManager.instance.playerModel.HashedId;
                rejectCommand.GroupId = posse.Id;
                rejectCommand.LeaverId = GameManager.instance.playerModel.HashedId;
                rejectCommand.LeaverNotification = "LOC_POSSE_REQUEST_CANCELED";
                rejectCommand.Notification = "LOC_POSSE_REQUEST_CANCELED";
                rejectCommand.ModificationTime = 0;
                // A pending join request is withdrawn as a CancelRequest leave.
                rejectCommand.LeaveType = WestModel.PosseLeaveType.CancelRequest;
                var rejectRequest = new WestModel.RequestGroupCommand();
                rejectRequest.Command = new BaseModel.JsonCommand() { Command = GameManager.MessageSerializer.SerializeObject(rejectCommand), Type = rejectCommand.GetType().ToString() };
                var rejectResponse = GameManager.instance.modelManager.ExecuteCommand(rejectRequest) as WestModel.DrillModelCommandRespond;
                var rejectResult = rejectResponse.GetModelResult();
                if (rejectResult != WestModel.DrillModelResult.OK)
                {
                    TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_LEAVE", 4);
                    if (TownManager.instance.townView.hud.posseManagement.isOpen)
                    {
                        TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(posse);
                    }
                }
                Debug.Log("Posse cancel request requested");
            }
        }
        else if (PosseInfo.JoinType == WestModel.PosseJoinType.Open)
        {
            var player = GameManager.instance.playerModel;
            if (PosseInfo.GetMember(player.HashedId) != null && PosseInfo.GetMember(player.HashedId).State == WestModel.PosseMemberState.Banned)
            {
                TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_JOIN_BANNED", 4);
                return;
            }
            var hud = TownManager.instance.townView.hud;
            // The event is looked up by the player's TimeStamp. The warning is shown only if an
            // event is current and the player has been in a posse before; otherwise joining starts
            // at once.
            var eventInfo = GameManager.instance.gameEconomyData.PosseEventData.GetCurrentEvent(player.TimeStamp);
            if (eventInfo != null && player.HasBeenInPosse)
            {
                hud.confirmation.SetContent(LocalizationManager.GetText("LOC_POSSE_EVENT_JOIN_WARNING_TITLE"), LocalizationManager.GetText("LOC_POSSE_EVENT_JOIN_WARNING"), LocalizationManager.GetText("LOC_OK"), LocalizationManager.GetText("LOC_CANCEL"));

                hud.confirmation.SetListeners(
                    (t, e) =>
                    {
                        // Runs only from the dialog's first listener; the second listener does
                        // nothing, so the join is never sent from it.
                        JoinPosse(player, posse);
                    },
                    (t, e) =>
                    {

                    });

                hud.confirmation.Open();
            }
            else
            {
                JoinPosse(player, posse);
            }
        }
        else if (PosseInfo.JoinType == WestModel.PosseJoinType.Request)
        {
            var player = GameManager.instance.playerModel;
            if (PosseInfo.GetMember(player.HashedId) != null && PosseInfo.GetMember(player.HashedId).State == WestModel.PosseMemberState.Banned)
            {
                TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_JOIN_BANNED", 4);
                return;
            }
            var hud = TownManager.instance.townView.hud;
            // The event is found by the shown posse's LatestPosseEventName. The warning needs that
            // event's window to strictly enclose PosseInfo.TimeStamp and the player to have been
            // in a posse before.
            var eventInfo = GameManager.instance.gameEconomyData.PosseEventData.GetEventByName(PosseInfo.LatestPosseEventName);
            if (eventInfo != null && eventInfo.StartTime < PosseInfo.TimeStamp && eventInfo.EndTime > PosseInfo.TimeStamp && player.HasBeenInPosse)
            {
                hud.confirmation.SetContent(LocalizationManager.GetText("LOC_POSSE_EVENT_REQUEST_WARNING_TITLE"), LocalizationManager.GetText("LOC_POSSE_EVENT_REQUEST_WARNING"), LocalizationManager.GetText("LOC_OK"), LocalizationManager.GetText("LOC_CANCEL"));

                hud.confirmation.SetListeners(
                    (t, e) =>
                    {
                        RequestPosse(player, posse);
                    },
                    (t, e) =>
                    {

                    });

                hud.confirmation.Open();
            }
            else
            {
                RequestPosse(player, posse);
            }
        }
    }

    /// <summary>
    /// Sends the player's id, level and name as an AddMemberToPosseCommand against PosseInfo.Id.
    /// The command object is assigned straight to RequestJoinToGroupCommand.Command rather than
    /// serialized into a JsonCommand as the group commands are. JoinPosse differs only in load
    /// screen type, notification key and log text.
    /// </summary>
    protected void RequestPosse(WestModel.PlayerModel player, WestModel.PosseModel posse)
    {
        PosseManagement.ShowLoadScreen(LoadScreenType.Request);
        var request = new WestModel.AddMemberToPosseCommand();
        request.SenderId = player.HashedId;
        request.GroupId = PosseInfo.Id;
        request.JoinerId = player.HashedId;
        request.JoinerLevel = player.Level;
        request.JoinerName = player.Name;
        request.Notification = "LOC_POSSE_JOIN_REQUESTED_NOTIFICATION";
        request.ModificationTime = 0;
        var joinRequest = new WestModel.RequestJoinToGroupCommand();
        joinRequest.Command = request;
        var response = GameManager.instance.modelManager.ExecuteCommand(joinRequest) as WestModel.DrillModelCommandRespond;
        var result = response.GetModelResult();
        if (result != WestModel.DrillModelResult.OK)
        {
            TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_JOIN", 4);
            if (TownManager.instance.townView.hud.posseManagement.isOpen)
            {
                TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(PosseInfo);
            }
        }
        Debug.Log("Posse join request requested");
    }

    /// <summary>
    /// Builds the same join command as RequestPosse, but with the Join load screen and the join
    /// notification key.
    /// </summary>
    protected void JoinPosse(WestModel.PlayerModel player, WestModel.PosseModel posse)
    {
        PosseManagement.ShowLoadScreen(LoadScreenType.Join);
        var request = new WestModel.AddMemberToPosseCommand();
        request.SenderId = player.HashedId;
        request.GroupId = PosseInfo.Id;
        request.JoinerId = player.HashedId;
        request.JoinerLevel = player.Level;
        request.JoinerName = player.Name;
        request.Notification = "LOC_POSSE_JOIN_NOTIFICATION";
        request.ModificationTime = 0;
        var joinRequest = new WestModel.RequestJoinToGroupCommand();
        joinRequest.Command = request;
        var response = GameManager.instance.modelManager.ExecuteCommand(joinRequest) as WestModel.DrillModelCommandRespond;
        var result = response.GetModelResult();
        if (result != WestModel.DrillModelResult.OK)
        {
            TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_JOIN", 4);
            if (TownManager.instance.townView.hud.posseManagement.isOpen)
            {
                TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(PosseInfo);
            }
        }
        Debug.Log("Posse join requested");
    }

    /// <summary>
    /// Opens the edit screen for the posse this view shows; the button is active only for leaders
    /// and co-leaders of the player's own posse.
    /// </summary>
    protected void OnClickEdit(GUIEventTarget target, string eventType)
    {
        Debug.Log("OnClickEdit");
        PosseManagement.OpenPosseEdit(PosseInfo);
    }

    /// <summary>
    /// Each line is placed at the running y before its offset is added. With start y 200,
    /// MemberYOffSet -40 and MemberExtendedYOffSet -100, lines normal, extended, normal land at
    /// 200, 160 and 60.
    /// </summary>
    public void RefreshLines()
    {
        float y = MemberStartPosition.y;
        for (int i = 0; i < memberLines.Count; ++i)
        {
            PosseMemberLine line = memberLines[i];
            line.gameObject.transform.localPosition = new Vector3(MemberStartPosition.x, y, MemberStartPosition.z);
            // IsExtended is read at call time, so calling this again after a line changes its
            // extended state restacks every line below it.
            y += line.IsExtended ? MemberExtendedYOffSet : MemberYOffSet;
        }
    }

    /// <summary>
    /// Instantiates the prefab under this view's object, gives it member data and this view's
    /// handlers, and appends it to memberLines.
    /// </summary>
    private void CreateMemberLine(WestModel.PosseMemberInfo memberInfo)
    {
        var memberLine = Helpers.InstantiateToParent(PosseMemberLinePrefab, gameObject);
        // Provisional spacing by list index alone; the third line (Count 2) goes to start y plus
        // twice MemberYOffSet until RefreshLines replaces it.
        memberLine.transform.localPosition = new Vector3(MemberStartPosition.x, MemberStartPosition.y + memberLines.Count * MemberYOffSet, MemberStartPosition.z);
        var component = memberLine.GetComponent<PosseMemberLine>();
        component.SetContent(this, PosseInfo, memberInfo);
        // All lines share these handlers; each handler finds its line through the pressed button's
        // parent.
        component.ClickableEdit.SetEventHandler(OnClickMemberEdit);
        component.ClickableVisit.SetEventHandler(OnClickMemberVisit);
        component.ClickableReject.SetEventHandler(OnClickMemberReject);
        memberLines.Add(component);
    }

    protected void OnClickMemberEdit(GUIEventTarget target, string eventType)
    {
        // The button must be a direct child of the object that carries PosseMemberLine, or this
        // lookup fails.
        var line = target.gameObject.transform.parent.GetComponent<PosseMemberLine>();
        var memberInfo = line.MemberInfo;
        Debug.Log("OnClickMemberEdit " + memberInfo.MemberId);
        // Accepting a request acts on the player's own posse, not PosseInfo, and names the
        // requesting member by MemberId.
        if (memberInfo.State == WestModel.PosseMemberState.PendingRequest)
        {
            var posse = GameManager.instance.playerModel.GetPosseModelMaybeIn();
            PosseManagement.ShowLoadScreen(LoadScreenType.AcceptRequest);
            var acceptCommand = new WestModel.AcceptPosseRequestCommand();
            acceptCommand.SenderId = GameManager.instance.playerModel.HashedId;
            acceptCommand.GroupId = posse.Id;
            acceptCommand.MemberId = memberInfo.MemberId;
            acceptCommand.Notification = "LOC_POSSE_JOINED";
            acceptCommand.ModificationTime = 0;
            var acceptRequest = new WestModel.RequestGroupCommand();
            acceptRequest.Command = new BaseModel.JsonCommand() { Command = GameManager.MessageSerializer.SerializeObject(acceptCommand), Type = acceptCommand.GetType().ToString() };
            var response = GameManager.instance.modelManager.ExecuteCommand(acceptRequest) as WestModel.DrillModelCommandRespond;
            var result = response.GetModelResult();
            if (result != WestModel.DrillModelResult.OK)
            {
                TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_MODIFY", 4);
                if (TownManager.instance.townView.hud.posseManagement.isOpen)
                {
                    TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(posse);
                }
            }
            else
            {
                Debug.Log("Posse join request accept requested");
            }
        }
        else if (memberInfo.State == WestModel.PosseMemberState.PendingInvite)
        {
            var posse = GameManager.instance.playerModel.GetPosseModelMaybeIn();
            // When the pending invite is the player's own, edit means accept. The accept command
            // names the posse but no member, so the sender is the one accepted.
            if (memberInfo.MemberId == GameManager.instance.playerModel.HashedId)
            {
                var acceptCommand = new WestModel.AcceptPosseInviteCommand();
                acceptCommand.SenderId = GameManager.instance.playerModel.HashedId;
                acceptCommand.GroupId = posse.Id;
                acceptCommand.Notification = "LOC_POSSE_JOINED";
                acceptCommand.ModificationTime = 0;
                var acceptRequest = new WestModel.RequestGroupCommand();
                acceptRequest.Command = new BaseModel.JsonCommand() { Command = GameManager.MessageSerializer.SerializeObject(acceptCommand), Type = acceptCommand.GetType().ToString() };
                var response = GameManager.instance.modelManager.ExecuteCommand(acceptRequest) as WestModel.DrillModelCommandRespond;
                var result = response.GetModelResult();
                if (result != WestModel.DrillModelResult.OK)
                {
                    TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_MODIFY", 4);
                }
                else
                {
                    Debug.Log("Posse join invite accept requested");
                }
            }
            else
            {
                PosseManagement.ShowLoadScreen(LoadScreenType.CancelInvite);
                var cancelCommand = new WestModel.LeavePosseCommand();
                cancelCommand.SenderId = GameManager.instance.playerModel.HashedId;
                cancelCommand.GroupId = posse.Id;
                cancelCommand.LeaverId = memberInfo.MemberId;
                cancelCommand.LeaverNotification = "LOC_POSSE_CANCEL_INVITE";
                cancelCommand.Notification = "LOC_POSSE_CANCEL_INVITE";
                cancelCommand.ModificationTime = 0;
                cancelCommand.LeaveType = WestModel.PosseLeaveType.CancelInvite;
                var cancelRequest = new WestModel.RequestGroupCommand();
                cancelRequest.Command = new BaseModel.JsonCommand() { Command = GameManager.MessageSerializer.SerializeObject(cancelCommand), Type = cancelCommand.GetType().ToString() };
                var response = GameManager.instance.modelManager.ExecuteCommand(cancelRequest) as WestModel.DrillModelCommandRespond;
                var result = response.GetModelResult();
                if (result != WestModel.DrillModelResult.OK)
                {
                    TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_LEAVE", 4);
                    if (TownManager.instance.townView.hud.posseManagement.isOpen)
                    {
                        TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(posse);
                    }
                }
            }
            Debug.Log("Posse cancel invite requested");
        }
        else
        {
            // Members who are neither pending request nor pending invite open the per-member edit
            // screen.
            PosseManagement.OpenMemberEdit(memberInfo.MemberId);
        }
    }

    /// <summary>
    /// Turns down either the player's own invite or another member's join request, depending on the
    /// line pressed.
    /// </summary>
    protected void OnClickMemberReject(GUIEventTarget target, string eventType)
    {
        var posse = GameManager.instance.playerModel.GetPosseModelMaybeIn();
        var line = target.gameObject.transform.parent.GetComponent<PosseMemberLine>();
        var memberInfo = line.MemberInfo;
        Debug.Log("OnClickMemberReject " + memberInfo.MemberId);
        // Only the player's own line in PendingInvite state is treated as rejecting an invite.
        if (memberInfo.MemberId == GameManager.instance.playerModel.HashedId && memberInfo.State == WestModel.PosseMemberState.PendingInvite)
        {
            var playerId = GameManager.instance.playerModel.HashedId;
            var leave = new WestModel.LeavePosseCommand();
            leave.SenderId = GameManager.instance.playerModel.HashedId;
            leave.GroupId = posse.Id;
            leave.LeaverId = playerId;
            leave.Notification = "LOC_POSSE_YOU_REJECTED";
            leave.LeaverNotification = "LOC_POSSE_YOU_REJECTED";
            leave.ModificationTime = 0;
            leave.LeaveType = WestModel.PosseLeaveType.RejectInvite;
            var leaveRequest = new WestModel.RequestGroupCommand();
            leaveRequest.Command = new BaseModel.JsonCommand() { Command = GameManager.MessageSerializer.SerializeObject(leave), Type = leave.GetType().ToString() };
            var response = GameManager.instance.modelManager.ExecuteCommand(leaveRequest) as WestModel.DrillModelCommandRespond;
            var result = response.GetModelResult();
            if (result != WestModel.DrillModelResult.OK)
            {
                TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_LEAVE", 4);
                if (TownManager.instance.townView.hud.posseManagement.isOpen)
                {
                    TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(posse);
                }
            }
        }
        else
        {
            PosseManagement.ShowLoadScreen(LoadScreenType.RejectRequest);
            var cancelCommand1 = new WestModel.LeavePosseCommand();
            cancelCommand1.SenderId = GameManager.instance.playerModel.HashedId;
            cancelCommand1.GroupId = posse.Id;
            cancelCommand1.LeaverId = memberInfo.MemberId;
            cancelCommand1.LeaverNotification = "LOC_POSSE_REQUEST_REJECTED";
            cancelCommand1.Notification = "LOC_POSSE_REQUEST_REJECTED";
            cancelCommand1.ModificationTime = 0;
            cancelCommand1.LeaveType = WestModel.PosseLeaveType.RejectRequest;
            var cancelRequest1 = new WestModel.RequestGroupCommand();
            cancelRequest1.Command = new BaseModel.JsonCommand() { Command = GameManager.MessageSerializer.SerializeObject(cancelCommand1), Type = cancelCommand1.GetType().ToString() };
            var response1 = GameManager.instance.modelManager.ExecuteCommand(cancelRequest1) as WestModel.DrillModelCommandRespond;
            var result1 = response1.GetModelResult();
            if (result1 != WestModel.DrillModelResult.OK)
            {
                TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_LEAVE", 4);
                if (TownManager.instance.townView.hud.posseManagement.isOpen)
                {
                    TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(posse);
                }
            }
        }
        Debug.Log("Posse reject request requested");
    }

    protected void OnClickMemberVisit(GUIEventTarget target, string eventType)
    {
        // The member id comes from the line that owns the pressed button, found through its parent
        // as in the other line handlers.
        var playerId = target.gameObject.transform.parent.GetComponent<PosseMemberLine>().MemberInfo.MemberId;
        Debug.Log("OnClickMemberVisit " + playerId);
        GameManager.instance.LoadVisitModel(BaseModel.VisitMode.Visit, null, playerId);
        // The management panel is closed after the visit model load has been started.
        TownManager.instance.townView.hud.posseManagement.Close();
    }
}
