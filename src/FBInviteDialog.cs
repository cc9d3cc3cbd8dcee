/*
 * A popup for Facebook friend invites with three modes. In Invite mode the player invites friends.
 * In Invitee mode the player was invited, is not yet rewarded, and is not connected. In Claim mode
 * the player is in the same position but connected. Open picks the mode before the base popup
 * opens, and OnOpen fills the labels for that mode. Start subscribes to facebook manager events
 * and OnDestroy removes the same handlers. The shared waitingResponse flag stops repeated login
 * requests until a login result arrives.
 */
using UnityEngine;

public class FBInviteDialog : PopupController 
{
    public Clickable clickableCancel;
    public Clickable clickableBG;
    public Clickable clickableInvite;
    public Clickable clickableCancelButton;    
	public Clickable clickableOkButton;  
	public Clickable clickableInfoButton;
    
    public GameObject InviteClaimButton;
    public GameObject YesNoButtons;
    public UILabel InviteAmount;
    public UILabel InviteButtonLabel;
    public UILabel Title;
    public UILabel Text1;
    public UILabel Text2;
    public UILabel Text3;
	public UISprite DiamondIcon;
	public UICamera RewardCamera;
		
    /// <summary>
    /// Set only in Invite mode by RefreshContent and cleared in OnClose. OnInviteClick will not
    /// invite while it is null.
    /// </summary>
    private WestModel.InviteReward inviteReward;
	/// <summary>
	/// Set while a login or invite is pending. It is cleared by the login ready, login cancel and
	/// invite ready handlers, and by OnOpen.
	/// </summary>
	private bool waitingResponse = false;
	
	private enum DialogType
	{
		Invite,
		Invitee,
		Claim
	}
	
	DialogType dialogType;

    protected override void Start()
    {
        base.Start();

        SetEventHandler(clickableCancel, OnCloseClick);
        SetEventHandler(clickableBG, OnCloseClick);
        SetEventHandler(clickableInvite, OnInviteClick);
        SetEventHandler(clickableCancelButton, OnCloseClick);        
		SetEventHandler(clickableOkButton, OnOkClick);
		SetEventHandler(clickableInfoButton, OnInfoClick);

        // These handlers outlive any single open and close of the popup. Each subscription here
        // must stay paired with its removal in OnDestroy.
        GameManager.instance.facebookManager.OnInviteReady += HandleOnInviteReady;        		
		GameManager.instance.facebookManager.OnLoginReady += HandleOnLoginReady;
		GameManager.instance.facebookManager.OnLoginCancel += HandleOnLoginCancel;

        // The popup starts hidden once its handlers are wired.
        Close(false);
    }

    public void Open()
    {      
        //trigger no early facebook prompt
        GameManager.instance.HasSeenInviteFBConnect = true;

		// The mode is chosen before opening so that the content filled on open matches the
		// player's current inviter and connection state.
		SetDialogType();

        base.Open();
    }
	
	private void SetDialogType()
	{
		// An inviter counts only while still unrewarded. Once rewarded, or when there is no
		// inviter, the dialog falls back to plain inviting.
		if(GameManager.instance.playerModel.Inviter != null && !GameManager.instance.playerModel.Inviter.Rewarded)
		{
			if(GameManager.instance.facebookManager.IsConnected())
			{
				dialogType = DialogType.Claim;
			}
			else
			{
				dialogType = DialogType.Invitee;
			}
		}
		else
		{			
			dialogType = DialogType.Invite;
		}
	}

    private void HandleOnInviteReady(bool success)
    {
		waitingResponse = false;
        if (success == false)
        {
            TownManager.instance.townView.hud.SetNotification("LOC_INVITE_FAILED");
        }
        else
        {
            TownManager.instance.townView.hud.SetNotification("LOC_INVITE_SUCCESSFUL");
        }
    }

    void OnDestroy()
    {
        GameManager.instance.facebookManager.OnInviteReady -= HandleOnInviteReady;        
		GameManager.instance.facebookManager.OnLoginReady -= HandleOnLoginReady;
		GameManager.instance.facebookManager.OnLoginCancel -= HandleOnLoginCancel;

    }

    private void RefreshContent()
    {
		switch(dialogType)
		{
			case DialogType.Invite:
				InviteClaimButton.SetActive(true);
				YesNoButtons.SetActive(false);
				InviteButtonLabel.text = LocalizationManager.GetText("LOC_INVITE_BTN");
				inviteReward = GameManager.instance.gameEconomyData.GetInviteReward();
                // Once the recorded responses reach the economy cap, the shown reward drops to 0
                // with the max text. For example, with a cap of 5 and 5 responses the amount shows
                // "0". A null response list counts as under the cap.
                if(GameManager.instance.playerModel.InviteResponses != null && 
                            GameManager.instance.playerModel.InviteResponses.Count >= GameManager.instance.gameEconomyData.MaxInviteRewards)
                {
                    InviteAmount.text = "0";
                    Text2.text = LocalizationManager.GetText("LOC_INVITE_REWARD_MAX");
                }
                else
                {
				    InviteAmount.text = inviteReward.InviterDiamonds.ToString();
                    Text2.text = LocalizationManager.GetText("LOC_INVITE_REWARD");
                }
				Title.text = LocalizationManager.GetText("LOC_INVITE_FRIENDS_TITLE");
				Text1.text = LocalizationManager.GetText("LOC_INVITE_DESC");
				Text3.text = LocalizationManager.GetText("LOC_INVITE_REWARD_FRIEND");
				
				break;
			
			case DialogType.Invitee:
				InviteClaimButton.SetActive(false);
				YesNoButtons.SetActive(true);
			    // The amount is refreshed only while an unrewarded inviter exists. Otherwise
			    // InviteAmount keeps its previous text.
			    if (GameManager.instance.playerModel.Inviter != null && GameManager.instance.playerModel.Inviter.Rewarded == false)
			    {
				    //recalculate maybe count changed
				    var clickedReward = GameManager.instance.gameEconomyData.GetInviteReward(GameManager.instance.playerModel.Inviter.RewardId);
				    InviteAmount.text = clickedReward.InviteeDiamonds.ToString();
			    }
			    Title.text = LocalizationManager.GetText("LOC_INVITED_FRIENDS_TITLE");
			    Text1.text = LocalizationManager.GetText("LOC_INVITED_FRIEND_DESC");
			    Text2.text = LocalizationManager.GetText("LOC_CONNECT_FACEBOOK_REWARD");
			    Text3.text = string.Empty;
			
			break;
			
			// This fills the same texts as Invitee mode, but shows the single claim button instead
			// of yes/no.
			case DialogType.Claim:
			    InviteClaimButton.SetActive(true);
			    YesNoButtons.SetActive(false);
			    InviteButtonLabel.text = LocalizationManager.GetText("LOC_INVITE_REWARD_CLAIM");
			
			    if (GameManager.instance.playerModel.Inviter != null && GameManager.instance.playerModel.Inviter.Rewarded == false)
			    {
				    //recalculate maybe count changed
				    var clickedReward = GameManager.instance.gameEconomyData.GetInviteReward(GameManager.instance.playerModel.Inviter.RewardId);
				    InviteAmount.text = clickedReward.InviteeDiamonds.ToString();
			    }
			    Title.text = LocalizationManager.GetText("LOC_INVITED_FRIENDS_TITLE");
			    Text1.text = LocalizationManager.GetText("LOC_INVITED_FRIEND_DESC");
			    Text2.text = LocalizationManager.GetText("LOC_CONNECT_FACEBOOK_REWARD");
			    Text3.text = string.Empty;
			
			break;
		}
    }

    protected override void OnOpen()
    {		
        waitingResponse = false;
        RefreshContent();        
    }

    protected override void OnClose()
    {
        inviteReward = null;
    }

    public void OnCloseClick(GUIEventTarget eventTarget, string eventType)
    {
        Close();
    }
	
	public void OnOkClick(GUIEventTarget eventTarget, string eventType)
	{
		// A second tap while a login is pending is ignored.
		if(!waitingResponse)
		{
			waitingResponse = true;
			GameManager.instance.facebookManager.Login();
		}
	}

	private void HandleOnLoginReady()
	{
		waitingResponse = false;
		// After login the mode is chosen again, so a connected invitee moves from Invitee to Claim
		// without reopening.
		SetDialogType();
		RefreshContent();
	}
	
	private void HandleOnLoginCancel()
	{
		waitingResponse = false;
	}
	
	public void OnInfoClick(GUIEventTarget eventTarget, string eventType)
	{
	    TownHUD hud = TownManager.instance.townView.hud;
	    hud.serverMessage.SetContent(
	           LocalizationManager.GetText("LOC_INVITE_REWARD_REQ_TITLE"), 
	           LocalizationManager.GetText("LOC_INVITE_REWARD_REQ_DETAILS", GameManager.instance.gameEconomyData.MaxInviteRewards), 
	           string.Empty, string.Empty);
	    // The message is shown with no listeners attached, so closing it runs no callbacks.
	    hud.serverMessage.SetListeners(null, null);
	    hud.serverMessage.Open();
	}

    public void OnInviteClick(GUIEventTarget eventTarget, string eventType)
    {
		switch(dialogType)
		{
			case DialogType.Invite:				
                // The invite needs inviteReward, which only Invite mode sets, and no pending
                // response.
                if (inviteReward != null && !waitingResponse)
                {
					waitingResponse = false;
                    GameManager.instance.facebookManager.TryInvitingFriends ();
                }
				break;
			
			case DialogType.Invitee:
			
			break;
			
			case DialogType.Claim:
			
			    // A non-empty Facebook user id is required below, and the claim is skipped when
			    // GetUserId returns an empty string.
			    GameManager.instance.facebookManager.EnableFacebook();
			    string fbid = GameManager.instance.facebookManager.GetUserId();
			
			    if (GameManager.instance.playerModel.Inviter != null && GameManager.instance.playerModel.Inviter.Rewarded == false && fbid != string.Empty)
			    {
				    //recalculate maybe count changed
				    int count = GameManager.instance.playerModel.GetUnclaimedInviteeReward();
				
				    WestModel.ClaimInviteeRewardCommand command = new WestModel.ClaimInviteeRewardCommand(GameManager.instance.playerModel);
				    command.FacebookId = fbid;
				    command.RewardId = GameManager.instance.playerModel.Inviter.RewardId;
				    GameManager.instance.modelManager.ExecuteCommand(command);
				
				    CollectAnim diamondAnim = TownManager.instance.townView.hud.CreateCollectAnim (RewardType.Diamonds);
				    diamondAnim.gameObject.transform.localPosition = new Vector3 (0, 0, 0);
				    // The diamonds fly toward DiamondIcon, whose world position is converted to a
				    // screen point through RewardCamera's camera.
				    Vector3 target = CameraController.GetScreenPosition(RewardCamera.GetComponent<Camera>(), DiamondIcon.transform.position);
				    diamondAnim.StartAnimation(target, count, null, RewardType.Diamonds);
	
				    // The high score list's invite button is refreshed after the claim command
				    // runs, before the popup closes.
				    TownManager.instance.townView.hud.highScoreList.RefreshInviteButton();
			
				    Close();
			    }
			
			break;
		}
    }
}
