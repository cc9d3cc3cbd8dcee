/*
 * Edits one posse member's role from the management HUD and sends ban, kick or role-change
 * requests. SetContent stores the member and copies its stored role into currentRole, which is the
 * pending selection. The decrease and increase handlers step that selection through Leader,
 * CoLeader, Deputy and Member, checking it against the local player's own role, and only refresh
 * the labels. Save sends the selection through ModifyMember, asking for confirmation first when a
 * leader picks Leader. Each request wraps a serialized posse command in a RequestGroupCommand and
 * reads its result straight away; on failure the HUD shows a notification and reopens the posse
 * info view.
 */
using UnityEngine;
using System;
using WestModel;

public class PosseMemberEdit : PosseWindow
{
    public UILabel Level;
    public UILabel MemberName;
    public UILabel Role;
    public UILabel RoleDescription;

    public GUIEventTarget ClickableDecreaseRole;
    public GUIEventTarget ClickableIncreaseRole;
    public GUIEventTarget ClickableKick;
    public GUIEventTarget ClickableBan;
    public GUIEventTarget ClickableSave;

    /// <summary>
    /// Role chosen in this window but not yet saved; memberInfo.Role keeps the stored role so
    /// ModifyMember can compare the two.
    /// </summary>
    WestModel.PosseMemberRole currentRole;

    /// <summary>
    /// Member being edited, set by SetContent and read by Refresh and by every click handler.
    /// </summary>
    WestModel.PosseMemberInfo memberInfo;

    /// <summary>
    /// Re-reads the member from the current posse and rebuilds the window, which also resets
    /// currentRole to the stored role and drops any unsaved selection. SetContent must have run
    /// first, because the member is looked up by memberInfo.MemberId. When the player is in no
    /// posse, nothing happens.
    /// </summary>
    public override void Refresh()
    {
        WestModel.PosseModel posse = GameManager.instance.playerModel.GetPosseModelMaybeIn();

        if (posse != null)
        {
            WestModel.PosseMemberInfo memberInfoTmp = posse.GetMember(memberInfo.MemberId);
            // A null lookup means the member is no longer listed, so the window falls back to the
            // posse info view instead of showing stale data.
            if (memberInfoTmp == null)
            {
                //member is no longer in the posse
                TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(posse);
                return;
            }

            SetContent(memberInfoTmp);

        }

    }

    // Use this for initialization
    public void Start()
    {
        // Every button is wired once here, and each handler reads memberInfo, so SetContent must
        // run before a click can arrive.
        ClickableDecreaseRole.SetEventHandler(OnClickDecreaseRole, null);
        ClickableIncreaseRole.SetEventHandler(OnClickIncreaseRole, null);
        ClickableBan.SetEventHandler(OnClickBan, null);
        ClickableSave.SetEventHandler(OnClickSave, null);
        ClickableKick.SetEventHandler(OnClickKick, null);
    }

    /// <summary>
    /// Stores the member, seeds currentRole from its stored role and hides the buttons the local
    /// player may not use. Buttons are only deactivated here and never reactivated, so a button
    /// hidden by one call stays hidden for later calls on the same window.
    /// </summary>
    public void SetContent(WestModel.PosseMemberInfo memberInfo)
    {
        this.memberInfo = memberInfo;

        currentRole = memberInfo.Role;

        MemberName.text = memberInfo.Name;
        Level.text = memberInfo.Level.ToString();

        string playerId = GameManager.instance.playerModel.HashedId;

        // On one's own entry, ban and kick are hidden. A leader viewing themselves also loses
        // Save, matching the role handlers, which block a leader from demoting themselves.
        if (playerId == memberInfo.MemberId)
        {
            //current player
            ClickableBan.gameObject.SetActive(false);
            ClickableKick.gameObject.SetActive(false);

            if (GameManager.instance.playerModel.GetPosseModelMaybeIn().IsPosseLeader(playerId))
            {
                ClickableSave.gameObject.SetActive(false);
            }
        }

        // The local player's role, not the edited member's, decides whether role editing is
        // offered at all.
        WestModel.PosseMemberRole role = GameManager.instance.playerModel.GetPosseModelMaybeIn().GetRoleInPosse(playerId);

        if (role == WestModel.PosseMemberRole.None || role == WestModel.PosseMemberRole.Member)
        {
            //local player is a member, no change
            ClickableSave.gameObject.SetActive(false);
            ClickableDecreaseRole.gameObject.SetActive(false);
            ClickableIncreaseRole.gameObject.SetActive(false);
        }

        RefreshLabels();
    }

    public void RefreshLabels()
    {
        // The labels follow the pending currentRole, so after each click they show the unsaved
        // selection.
        Role.text = GameManager.instance.GetPosseMemberRole(currentRole);
        RoleDescription.text = GameManager.instance.GetPosseMemberRoleDesc(currentRole);
    }

    /// <summary>
    /// Steps currentRole one rank down: Leader to CoLeader to Deputy to Member, then from Member it
    /// wraps to Leader, which only a local Leader may pick. Nothing is sent here; the change waits
    /// for Save. A role outside these four, such as None, falls through unchanged and only the
    /// labels refresh.
    /// </summary>
    protected void OnClickDecreaseRole(GUIEventTarget target, string eventType)
    {
        Debug.Log("OnClickDecreaseRole");

        string playerId = GameManager.instance.playerModel.HashedId;

        // Role of the local player, used for the permission checks below.
        WestModel.PosseMemberRole role = GameManager.instance.playerModel.GetPosseModelMaybeIn().GetRoleInPosse(playerId);

        if (currentRole == WestModel.PosseMemberRole.Leader)
        {
            // Example: the local Leader opens their own entry and clicks decrease; currentRole
            // stays Leader and LOC_POSSE_LEADER_DEMOTE is shown for four seconds.
            if (role == WestModel.PosseMemberRole.Leader && memberInfo.MemberId == playerId)
            {
                TownManager.instance.townView.hud.SetNotification("LOC_POSSE_LEADER_DEMOTE", 4f);
                return;
            }
            else
            {
                currentRole = WestModel.PosseMemberRole.CoLeader;
            }


        }
        else if (currentRole == WestModel.PosseMemberRole.CoLeader)
        {
            currentRole = WestModel.PosseMemberRole.Deputy;
        }
        else if (currentRole == WestModel.PosseMemberRole.Deputy)
        {
            currentRole = WestModel.PosseMemberRole.Member;
        }
        else if (currentRole == WestModel.PosseMemberRole.Member)
        {
            // Wrapping from Member to Leader is reserved for a local Leader; any other role gets
            // LOC_POSSE_LEADER_ONLY and the selection stays Member.
            if (role != WestModel.PosseMemberRole.Leader)
            {
                TownManager.instance.townView.hud.SetNotification("LOC_POSSE_LEADER_ONLY", 4f);
                return;
            }
            else
            {
                currentRole = WestModel.PosseMemberRole.Leader;
            }
        }

        RefreshLabels();
    }

    /// <summary>
    /// Steps currentRole one rank up: Member to Deputy to CoLeader to Leader, then wraps Leader
    /// back to Member. Like the decrease handler, it only changes the pending selection and the
    /// labels.
    /// </summary>
    protected void OnClickIncreaseRole(GUIEventTarget target, string eventType)
    {
        Debug.Log("OnClickIncreaseRole");

        string playerId = GameManager.instance.playerModel.HashedId;

        WestModel.PosseMemberRole role = GameManager.instance.playerModel.GetPosseModelMaybeIn().GetRoleInPosse(playerId);


        if (currentRole == WestModel.PosseMemberRole.Member)
        {
            currentRole = WestModel.PosseMemberRole.Deputy;
        }
        else if (currentRole == WestModel.PosseMemberRole.Deputy)
        {
            // Only a Leader or CoLeader may raise someone to CoLeader; for any other local role
            // the selection wraps back to Member. Example: a local Deputy clicks increase on a
            // Deputy entry and sees Member.
            if (role == WestModel.PosseMemberRole.Leader || role == WestModel.PosseMemberRole.CoLeader)
            {
                currentRole = WestModel.PosseMemberRole.CoLeader;
            }
            else
            {
                currentRole = WestModel.PosseMemberRole.Member;
            }
        }
        else if (currentRole == WestModel.PosseMemberRole.CoLeader)
        {
            // Promotion to Leader is kept for the current Leader; anyone else gets a notification
            // and the selection stays CoLeader.
            if (role != WestModel.PosseMemberRole.Leader)
            {
                TownManager.instance.townView.hud.SetNotification("LOC_POSSE_LEADER_ONLY", 4f);
                return;
            }
            else
            {
                currentRole = WestModel.PosseMemberRole.Leader;
            }
        }
        else if (currentRole == WestModel.PosseMemberRole.Leader)
        {
            // Wrapping a Leader down to Member uses the same self-demotion block as the decrease
            // handler.
            if (role == WestModel.PosseMemberRole.Leader && memberInfo.MemberId == playerId)
            {
                TownManager.instance.townView.hud.SetNotification("LOC_POSSE_LEADER_DEMOTE", 4f);
                return;
            }
            else
            {
                currentRole = WestModel.PosseMemberRole.Member;
            }
        }

        RefreshLabels();
    }

    /// <summary>
    /// Bans the member in two requests. A BanPosseMemberCommand goes first, and only if it returns
    /// OK does a removal request follow, carrying a LeftPosseCommand with LeaveType Ban. Banning
    /// oneself is ignored.
    /// </summary>
    protected void OnClickBan(GUIEventTarget target, string eventType)
    {
        Debug.Log("OnClickBan");

        if (GameManager.instance.playerModel.HashedId == memberInfo.MemberId)
        {
            //can't ban self
            return;
        }
        
        WestModel.PosseModel posse = GameManager.instance.playerModel.GetPosseModelMaybeIn();


        // The load screen is shown before the request, and nothing in this handler hides it again.
        PosseManagement.ShowLoadScreen(LoadScreenType.ModifyMember);

        WestModel.BanPosseMemberCommand command = new WestModel.BanPosseMemberCommand();
        command.SenderId = GameManager.instance.playerModel.HashedId;
        command.GroupId = posse.Id;
        command.MemberId = memberInfo.MemberId;
        // Both notification fields carry localization keys rather than display text.
        command.LeaverNotification = "LOC_POSSE_BANNED_NOTIFICATION";
        command.Notification = "LOC_POSSE_BANNED_MEMBER";
        command.ModificationTime = 0;

        WestModel.RequestGroupCommand cmd = new WestModel.RequestGroupCommand();
        // The inner command is serialized to text and paired with its full runtime type name in a
        // JsonCommand; every request in this class is built this way.
        BaseModel.JsonCommand cmdjc = new BaseModel.JsonCommand
                                                      {
                                                          Command = GameManager.MessageSerializer.SerializeObject(command),
                                                          Type = command.GetType().ToString()
                                                      };
        cmd.Command = cmdjc;

        
        // The response is cast to DrillModelCommandRespond and its result is read at once, so
        // ExecuteCommand is expected to return that type here.
        WestModel.DrillModelCommandRespond result = GameManager.instance.modelManager.ExecuteCommand(cmd) as WestModel.DrillModelCommandRespond;

        WestModel.DrillModelResult res = result.GetModelResult();

        if (res != WestModel.DrillModelResult.OK)
        {
            TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_BAN", 4f);

            // The posse info view is reopened only while the management window is still open.
            if (TownManager.instance.townView.hud.posseManagement.isOpen)
            {
                TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(posse);
            }
        }
        else 
        {
            Debug.Log("Posse ban member requested");

            // Second step: remove the banned member from the group, using the ban notification key
            // as the reason.
            WestModel.LeftPosseCommand accesHandleCommand = new WestModel.LeftPosseCommand();
            accesHandleCommand.SenderId = GameManager.instance.playerModel.HashedId;
            accesHandleCommand.GroupId = posse.Id;
            accesHandleCommand.MemberId = memberInfo.MemberId;
            accesHandleCommand.Reason = "LOC_POSSE_BANNED_NOTIFICATION";
            accesHandleCommand.LeaveType = WestModel.PosseLeaveType.Ban;

            WestModel.RequestRemoveFromGroupCommand removeCommand = new WestModel.RequestRemoveFromGroupCommand();
            removeCommand.PosseId = posse.Id;
            removeCommand.LeaverId = memberInfo.MemberId;
            BaseModel.JsonCommand removejc = new BaseModel.JsonCommand
                                                      {
                                                          Command = GameManager.MessageSerializer.SerializeObject(accesHandleCommand),
                                                          Type = accesHandleCommand.GetType().ToString()
                                                      };
            removeCommand.Command = removejc;

            // The result of the removal request is not read.
            GameManager.instance.modelManager.ExecuteCommand(removeCommand);
            
        }

        Debug.Log("Ban requested");
    }

    /// <summary>
    /// Commits the pending role. Plain members and players in no posse return without sending
    /// anything. When a local Leader has selected Leader as the new role, a confirmation dialog
    /// runs ModifyMember on yes and does nothing on no; every other case calls ModifyMember
    /// directly.
    /// </summary>
    protected void OnClickSave(GUIEventTarget target, string eventType)
    {
        Debug.Log("OnClickSave");

        string playerId = GameManager.instance.playerModel.HashedId;

        WestModel.PosseMemberRole role = GameManager.instance.playerModel.GetPosseModelMaybeIn().GetRoleInPosse(playerId);

        if (role == WestModel.PosseMemberRole.None || role == WestModel.PosseMemberRole.Member)
        {
            //local player is a member, no change
            return;
        }

        if (role == WestModel.PosseMemberRole.Leader && currentRole == WestModel.PosseMemberRole.Leader)
        {
            TownHUD hud = TownManager.instance.townView.hud;
            hud.confirmation.SetContent(LocalizationManager.GetText("LOC_POSSE_CONFIRM_TITLE"), LocalizationManager.GetText("LOC_POSSE_CONFIRM_MESSAGE"),
            LocalizationManager.GetText("LOC_POSSE_CONFIRM_YES"), LocalizationManager.GetText("LOC_POSSE_CONFIRM_NO"));
            hud.confirmation.SetListeners(delegate(GUIEventTarget t, string e)
            {
                ModifyMember();
            }, delegate(GUIEventTarget t, string e) { });
            hud.confirmation.Open();

            return;
        }

        ModifyMember();
       

    }

    /// <summary>
    /// Picks a notification key from the stored role and the pending role, then sends a
    /// ModifyPosseMemberCommand with the pending role. Keys exist only for moves out of Member,
    /// Deputy or CoLeader; any other pair, including an unchanged role or a member stored as
    /// Leader, leaves the notification as string.Empty. Example: stored Deputy and pending CoLeader
    /// give LOC_PROMOTED_COLEADER.
    /// </summary>
    void ModifyMember()
    {
        WestModel.PosseModel posse = GameManager.instance.playerModel.GetPosseModelMaybeIn();

        string textNotification = string.Empty;

        //get textual notification
        if (memberInfo.Role == WestModel.PosseMemberRole.Member)
        {
            if (currentRole == WestModel.PosseMemberRole.Deputy)
            {
                textNotification = "LOC_PROMOTED_DEPUTY";
            }
            else if (currentRole == WestModel.PosseMemberRole.CoLeader)
            {
                textNotification = "LOC_PROMOTED_COLEADER";
            }
            else if (currentRole == WestModel.PosseMemberRole.Leader)
            {
                textNotification = "LOC_PROMOTED_LEADER";
            }
        }
        else if (memberInfo.Role == WestModel.PosseMemberRole.Deputy)
        {
            if (currentRole == WestModel.PosseMemberRole.Member)
            {
                textNotification = "LOC_DEMOTED_MEMBER";
            }
            else if (currentRole == WestModel.PosseMemberRole.CoLeader)
            {
                textNotification = "LOC_PROMOTED_COLEADER";
            }
            else if (currentRole == WestModel.PosseMemberRole.Leader)
            {
                textNotification = "LOC_PROMOTED_LEADER";
            }

        }
        else if (memberInfo.Role == WestModel.PosseMemberRole.CoLeader)
        {
            if (currentRole == WestModel.PosseMemberRole.Member)
            {
                textNotification = "LOC_DEMOTED_MEMBER";
            }
            else if (currentRole == WestModel.PosseMemberRole.Deputy)
            {
                textNotification = "LOC_DEMOTED_DEPUTY";
            }
            else if (currentRole == WestModel.PosseMemberRole.Leader)
            {
                textNotification = "LOC_PROMOTED_LEADER";
            }
        }


        // Shown before the request; on failure the posse info view is reopened instead.
        PosseManagement.ShowLoadScreen(LoadScreenType.ModifyMember);

        WestModel.ModifyPosseMemberCommand command = new WestModel.ModifyPosseMemberCommand();
        command.SenderId = GameManager.instance.playerModel.HashedId;
        command.GroupId = posse.Id;
        command.MemberId = memberInfo.MemberId;
        // currentRole is sent even when it equals the stored role.
        command.Role = currentRole;
        command.Notification = textNotification;
        command.ModificationTime = 0;

        WestModel.RequestGroupCommand cmd = new WestModel.RequestGroupCommand();
        BaseModel.JsonCommand cmdjc = new BaseModel.JsonCommand
                                                      {
                                                          Command = GameManager.MessageSerializer.SerializeObject(command),
                                                          Type = command.GetType().ToString()
                                                      };
        cmd.Command = cmdjc;

        WestModel.DrillModelCommandRespond result = GameManager.instance.modelManager.ExecuteCommand(cmd) as WestModel.DrillModelCommandRespond;

        WestModel.DrillModelResult res = result.GetModelResult();

        if (res != WestModel.DrillModelResult.OK)
        {
            TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_MODIFY", 4f);

            if (TownManager.instance.townView.hud.posseManagement.isOpen)
            {
                TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(posse);
            }
        }
        else
        {
            Debug.Log("Posse member role change requested");
        }
    }

    /// <summary>
    /// Removes the member with a single LeavePosseCommand of LeaveType Kick, and kicking oneself is
    /// ignored. Unlike the ban handler there is no follow-up request, and the final log line runs
    /// whatever the result.
    /// </summary>
    protected void OnClickKick(GUIEventTarget target, string eventType)
    {
        Debug.Log("OnClickKick");

        if (GameManager.instance.playerModel.HashedId == memberInfo.MemberId)
        {
            return;
        }

        WestModel.PosseModel posse = GameManager.instance.playerModel.GetPosseModelMaybeIn();


        PosseManagement.ShowLoadScreen(LoadScreenType.Kick);

        WestModel.LeavePosseCommand command = new WestModel.LeavePosseCommand();
        command.SenderId = GameManager.instance.playerModel.HashedId;
        command.GroupId = posse.Id;
        command.LeaverId = memberInfo.MemberId;
        command.LeaverNotification = "LOC_POSSE_KICKED_NOTIFICATION";
        command.Notification = "LOC_POSSE_KICKED_MEMBER";
        command.ModificationTime = 0;
        command.LeaveType = WestModel.PosseLeaveType.Kick;

        WestModel.RequestGroupCommand cmd = new WestModel.RequestGroupCommand();
        BaseModel.JsonCommand cmdjc = new BaseModel.JsonCommand
                                                      {
                                                          Command = GameManager.MessageSerializer.SerializeObject(command),
                                                          Type = command.GetType().ToString()
                                                      };
        cmd.Command = cmdjc;


        WestModel.DrillModelCommandRespond result = GameManager.instance.modelManager.ExecuteCommand(cmd) as WestModel.DrillModelCommandRespond;

        WestModel.DrillModelResult res = result.GetModelResult();

        if (res != WestModel.DrillModelResult.OK)
        {
            // Failure reuses the notification key for being unable to leave a posse.
            TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_LEAVE", 4f);

            if (TownManager.instance.townView.hud.posseManagement.isOpen)
            {
                TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(posse);
            }
        }

        Debug.Log("Posse member kick requested");
    }
}
