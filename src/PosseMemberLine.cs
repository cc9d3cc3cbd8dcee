/*
 * Shows one row of a posse's member list: name, level and either the member's rank or a
 * pending-request or pending-invite label, plus visit, edit and reject buttons. SetContent stores
 * the posse and member and decides whether the row can expand, based on who the member is and on
 * the local player's role. Start then calls SetExtended(true), which shows the buttons the local
 * player may use. Both methods read MemberInfo and PosseInfo, so SetContent has to run before
 * Start.
 */
using UnityEngine;
using WestModel;

public class PosseMemberLine : MonoBehaviour
{
    public UILabel Level;
    public UILabel Name;
    public UILabel Rank;
    public UILabel Edit;

    /// <summary>
    /// Holds the value of the last SetExtended call; Start sets it to true.
    /// </summary>
    public bool IsExtended { get; protected set; }

    public GUIEventTarget ClickableExtend;
    public UISprite ExtendToggle;
    public GUIEventTarget ClickableVisit;
    public GUIEventTarget ClickableEdit;
    public GUIEventTarget ClickableReject;

    public PosseMemberInfo MemberInfo { get; protected set; }
    public PosseModel PosseInfo { get; protected set; }

    public void Start()
    {
        SetExtended(true);
    }

    /// <summary>
    /// Rebuilds button visibility for the row. Collapsed hides all three buttons. Expanded first
    /// hides Reject and hides Visit on the local player's own row, then sets Edit and Reject
    /// according to the member's state. Edit's label changes with the state to edit, accept or
    /// cancel.
    /// </summary>
    protected void SetExtended(bool extended)
    {
        IsExtended = extended;

        if (IsExtended)
        {
            string playerId = GameManager.instance.playerModel.HashedId;

            ClickableReject.gameObject.SetActive(false);

            if (MemberInfo.MemberId == GameManager.instance.playerModel.HashedId)
            {
                ClickableVisit.gameObject.SetActive(false);
            }
            else
            {
                ClickableVisit.gameObject.SetActive(true);
            }

            if (MemberInfo.State == PosseMemberState.Normal)
            {

                WestModel.PosseMemberRole localPlayerRole = PosseInfo.GetRoleInPosse(playerId);

                // Plain members and players outside the posse get no Edit button.
                if (localPlayerRole == WestModel.PosseMemberRole.None || localPlayerRole == WestModel.PosseMemberRole.Member || !IsExtended)
                {
                    //no edit rights
                    ClickableEdit.gameObject.SetActive(false);
                    
                }
                else
                {
                    //if target is higher ranked, no edit

                    if (localPlayerRole == WestModel.PosseMemberRole.Deputy)
                    {

                        // A Deputy cannot edit a Leader or CoLeader; the early return keeps the
                        // final else below from switching Edit back on.
                        if (MemberInfo.Role == WestModel.PosseMemberRole.Leader || MemberInfo.Role == WestModel.PosseMemberRole.CoLeader)
                        {
                            ClickableEdit.gameObject.SetActive(false);
                            return;
                        }

                    }

                    // A CoLeader cannot edit the Leader, and a Leader cannot edit a Leader, which
                    // covers their own row; every other officer-to-member pair gets Edit.
                    if (localPlayerRole == WestModel.PosseMemberRole.CoLeader && MemberInfo.Role == WestModel.PosseMemberRole.Leader)
                    {
                        ClickableEdit.gameObject.SetActive(false);
                    }
                    else if (localPlayerRole == WestModel.PosseMemberRole.Leader && MemberInfo.Role == WestModel.PosseMemberRole.Leader)
                    {
                        ClickableEdit.gameObject.SetActive(false);
                    }
                    else
                    {
                        ClickableEdit.gameObject.SetActive(true);
                        Edit.text = LocalizationManager.GetText("LOC_POSSE_EDIT");
                    }
                }
            }
            else if (MemberInfo.State == PosseMemberState.PendingRequest)
            {
                // Join requests: any officer may accept through Edit or refuse through Reject.
                WestModel.PosseMemberRole localPlayerRole = PosseInfo.GetRoleInPosse(playerId);

                if (localPlayerRole == WestModel.PosseMemberRole.None || localPlayerRole == WestModel.PosseMemberRole.Member)
                {
                    //no edit rights
                    ClickableEdit.gameObject.SetActive(false);
                    
                }
                else
                {
                    ClickableEdit.gameObject.SetActive(true);
                    Edit.text = LocalizationManager.GetText("LOC_POSSE_ACCEPT");
                    ClickableReject.gameObject.SetActive(true);
                }

            }
            else if (MemberInfo.State == PosseMemberState.PendingInvite)
            {
                WestModel.PosseMemberRole localPlayerRole = PosseInfo.GetRoleInPosse(playerId);


                // An invite addressed to the local player lets them accept or reject it; officers
                // looking at someone else's invite can cancel it instead.
                if (MemberInfo.MemberId == GameManager.instance.playerModel.HashedId)
                {

                    ClickableReject.gameObject.SetActive(true);
                    ClickableEdit.gameObject.SetActive(true);
                    Edit.text = LocalizationManager.GetText("LOC_POSSE_ACCEPT");
                }
                else
                {

                    if (localPlayerRole == WestModel.PosseMemberRole.None || localPlayerRole == WestModel.PosseMemberRole.Member)
                    {
                        //no edit rights
                        ClickableEdit.gameObject.SetActive(false);
                    
                    }
                    else
                    {
                        ClickableEdit.gameObject.SetActive(true);
                        Edit.text = LocalizationManager.GetText("LOC_POSSE_CANCEL");
                    }
                }

            }
        }
        else
        {
            // Collapsed rows show no action buttons.
            ClickableReject.gameObject.SetActive(false);
            ClickableVisit.gameObject.SetActive(false);
            ClickableEdit.gameObject.SetActive(false);
            
        }
    }

    /// <summary>
    /// Fills the labels and decides whether the row can expand. Every row other than the local
    /// player's own is extendable, and the state checks below can make the local player's own row
    /// extendable too. Example: a local Leader's own Normal row matches the Leader-to-Leader case,
    /// stays not extendable and has its toggle disabled.
    /// </summary>
    public void SetContent(PosseInfoView posseInfoView, WestModel.PosseModel posseInfo, WestModel.PosseMemberInfo memberInfo)
    {
        PosseInfo = posseInfo;
        MemberInfo = memberInfo;
        Name.text = memberInfo.Name;
        Level.text = memberInfo.Level.ToString();

        // Rank shows the role only for full members; pending rows show a state label instead.
        if (MemberInfo.State == PosseMemberState.Normal)
        {
            Rank.text = GameManager.instance.GetPosseMemberRole(memberInfo.Role);
        }
        else if (MemberInfo.State == PosseMemberState.PendingRequest)
        {
            Rank.text = LocalizationManager.GetText("LOC_POSSE_PENDING_REQUEST");
        }
        else if (MemberInfo.State == PosseMemberState.PendingInvite)
        {
            Rank.text = LocalizationManager.GetText("LOC_POSSE_PENDING_INVITE");
        }

        bool extendable = false;

        string playerId = GameManager.instance.playerModel.HashedId;

        // Reject starts hidden until SetExtended decides otherwise.
        ClickableReject.gameObject.SetActive(false);

        if (MemberInfo.MemberId != GameManager.instance.playerModel.HashedId)
        {
            extendable = true;
        }

        if (MemberInfo.State == PosseMemberState.Normal)
        {

            WestModel.PosseMemberRole localPlayerRole = PosseInfo.GetRoleInPosse(playerId);

            if (localPlayerRole == WestModel.PosseMemberRole.None || localPlayerRole == WestModel.PosseMemberRole.Member)
            {
                //no edit rights
            }
            else
            {
                //if target is higher ranked, no edit

                if (localPlayerRole == WestModel.PosseMemberRole.Deputy && (MemberInfo.Role == WestModel.PosseMemberRole.Leader || MemberInfo.Role == WestModel.PosseMemberRole.CoLeader))
                {
                    //allowed to view
                }
                else if (localPlayerRole == WestModel.PosseMemberRole.CoLeader && MemberInfo.Role == WestModel.PosseMemberRole.Leader)
                {
                    //allowed to view
                }
                else if (localPlayerRole == WestModel.PosseMemberRole.Leader && MemberInfo.Role == WestModel.PosseMemberRole.Leader)
                {
                    //allowed to view
                }
                else
                {
                    //passed edit checks
                    extendable = true;
                }

            }
        }
        else if (MemberInfo.State == PosseMemberState.PendingRequest)
        {
            WestModel.PosseMemberRole localPlayerRole = PosseInfo.GetRoleInPosse(playerId);


            if (localPlayerRole == WestModel.PosseMemberRole.None || localPlayerRole == WestModel.PosseMemberRole.Member)
            {

            }
            else
            {
                extendable = true;
                
            }

        }
        else if (MemberInfo.State == PosseMemberState.PendingInvite)
        {
            // The local player's own pending invite is extendable so they can answer it.
            if (MemberInfo.MemberId == GameManager.instance.playerModel.HashedId)
            {
                extendable = true;

            }
        }

        // The toggle is only disabled here and never re-enabled, so a row reused for another
        // member keeps it disabled.
        if (!extendable)
        {
            //cant open
            ExtendToggle.enabled = false;
        }
       
    }
}
