/*
 * Runs the posse popup, a two-tab panel whose content area holds one window at a time. The left
 * tab shows the player's posse or the create form, and the right tab shows search or another
 * posse's info. Each Open method and ShowLoadScreen destroys the current window, sets the tab
 * highlights, titles and Close/Back buttons, then instantiates a prefab and hands it this manager.
 * Start subscribes to GroupManager posse events and OnDestroy unsubscribes. Events about the local
 * player reopen views, and other events refresh the current window. OnOpen reopens the last tab
 * stored in CurrentTab.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

public class PosseManagement : PopupController
{	
	/// <summary>
	/// The single view under ContentPanel; it is destroyed before every replacement is
	/// instantiated.
	/// </summary>
	private PosseWindow currentWindow;
	
	/// <summary>
	/// 0 is the left tab and 1 the right; OnOpen reopens whichever value was last stored.
	/// </summary>
	public int CurrentTab
	{
		get; set;
	}
	
	public GUIEventTarget ClickableDarken;
	public GUIEventTarget ClickableClose;
	public GUIEventTarget ClickableBack;
	public UIDragScrollView ContentPanel;
	public GUIEventTarget ClickableLeft;
	public GUIEventTarget ClickableRight;
	public UILabel LeftTabTitle1;
	public UILabel RightTabTitle1;
	public UILabel LeftTabTitle2;
	public UILabel RightTabTitle2;
	public GameObject LeftTab;
	public GameObject RightTab;
	/// <summary>
	/// Local position in ContentPanel given to every new window.
	/// </summary>
	public Vector3 CreateStartPosition = new Vector3(0, 190, 0);
	public GameObject CreatePossePrefab;
	public GameObject SearchPossePrefab;
	public GameObject PosseInfoPrefab;
	public GameObject EditMemberPrefab;
	public GameObject LoadingrPrefab;

	protected override void Start()
	{
		base.Start();
		// Subscribing also calls Refresh at once, before the popup is closed below.
		this.RegisterPosseHandler();

		this.SetEventHandler(ClickableDarken, this.OnClickClose);
		this.SetEventHandler(ClickableClose, this.OnClickClose);
		this.SetEventHandler(ClickableBack, this.OnClickBack);
		this.SetEventHandler(ClickableLeft, this.OnClickLeft);
		this.SetEventHandler(ClickableRight, this.OnClickRight);
		
		this.Close(false); // Only used to initialize game objects
	}

	public void RegisterPosseHandler()
	{	
		if(GameManager.instance != null)
		{
			// Must be paired with UnregisterPosseHandler, which OnDestroy calls; without it the
			// event would keep a reference to this component and call it after destruction.
			GameManager.instance.GroupManager.PosseChanged += OnPosseChange;
			this.Refresh();
		}
	}
	
	public void UnregisterPosseHandler()
	{	
		if(GameManager.instance != null)
		{
			GameManager.instance.GroupManager.PosseChanged -= OnPosseChange;
		}
	}
	
	/// <summary>
	/// Reacts to GroupManager posse events named by changed. For most cases args must be the
	/// affected player's id as a string. For ErrorJoinLevelInvite it must be a KeyValuePair whose
	/// Key is that id, because the casts throw on any other non-null type. A null string args never
	/// matches the player, so those cases fall through to Refresh.
	/// </summary>
	public void OnPosseChange(BaseModel.GroupModelBase model, string changed, object args)
	{
		Debug.Log("PosseManagement.OnPosseChange:" + changed);
		
		switch(changed)
		{
			case "PosseModification":
				{
					// Events about the local player reopen their own posse view; other players'
					// events only refresh the current window.
					if((string)args == GameManager.instance.playerModel.HashedId)
						this.OpenPosseInfo(GameManager.instance.playerModel.GetPosseModelMaybeIn());
					else
						this.Refresh();
				}
				break;

			// Point changes are ignored.
			case "PossePoints":
				break;

			// Refreshes for any member, including the local player.
			case "PosseMemberLeft":
			{
				Refresh();
			}
			break;

			//ACCEPTED
			case "PosseMemberJoined":
			{
				if((string)args == GameManager.instance.playerModel.HashedId)
					this.OpenPosseInfo(GameManager.instance.playerModel.GetPosseModelMaybeIn());
				else
					this.Refresh();

			}
			break;
			
			//REQUEST
			case "PosseMemberRequested":
			{
				if((string)args == GameManager.instance.playerModel.HashedId)
					this.OpenPosseInfo(GameManager.instance.playerModel.GetPosseModelMaybeIn());
				else
					this.Refresh();

			}
			break;

			//INVITED
			case "PosseMemberInvited":
			{
				if((string)args == GameManager.instance.playerModel.HashedId)
					this.OpenPosseInfo(GameManager.instance.playerModel.GetPosseModelMaybeIn());
				else
					this.Refresh();

			}
			break;

			//CREATE
			case "PosseCreated":
			{
				if((string)args == GameManager.instance.playerModel.HashedId)
					this.OpenPosseInfo(GameManager.instance.playerModel.GetPosseModelMaybeIn());
				else
					this.Refresh();

			}
			break;

			//ACCEPT INVITE
			case "PosseJoinAccepted":
			{
				if((string)args == GameManager.instance.playerModel.HashedId)
					this.OpenPosseInfo(GameManager.instance.playerModel.GetPosseModelMaybeIn());
				else
					this.Refresh();
			}
			break;

			case "PosseBanned":
			{
				if((string)args == GameManager.instance.playerModel.HashedId)
					this.OpenPosseInfo(GameManager.instance.playerModel.GetPosseModelMaybeIn());
				else
					this.Refresh();
			}
			break;

			case "PosseInviteAccepted":
			{
				if((string)args == GameManager.instance.playerModel.HashedId)
					this.OpenPosseInfo(GameManager.instance.playerModel.GetPosseModelMaybeIn());
				else
					this.Refresh();
			}
			break;

			case "PosseMemberModification":
			{
				if((string)args == GameManager.instance.playerModel.HashedId)
					this.OpenPosseInfo(GameManager.instance.playerModel.GetPosseModelMaybeIn());
				else
					this.Refresh();
			}
			break;

			// Level changes refresh for everyone.
			case "PosseMemberLevel":
			{
				this.Refresh();
			}
			break;

			//////// Errors //////
			case "ErrorCreate":
			{
				if((string)args == GameManager.instance.playerModel.HashedId){
					TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_CREATE", 4f);
					this.OpenPosseCreate();
				}
			}
			break;

			case "ErrorModify":
			{
				if((string)args == GameManager.instance.playerModel.HashedId){
					TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_MODIFY", 4f);
					// Reopens the edit form, which checks again that the player is leader or
					// co-leader and otherwise only notifies.
					this.OpenPosseEdit(GameManager.instance.playerModel.GetPosseModelMaybeIn());
				}
			}
			break;

			//REQUEST
			case "ErrorJoin":
			{
				if((string)args == GameManager.instance.playerModel.HashedId)
				{
					TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_JOIN", 4f);
					// Join errors reopen the posse sent with the event, not the player's own, so
					// model must be a PosseModel here.
					this.OpenPosseInfo((WestModel.PosseModel)model);
				}
			}
			break;
			
			//REQUEST
			case "ErrorJoinLevel":
			{
				if((string)args == GameManager.instance.playerModel.HashedId)
				{
					TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_JOIN_LEVEL", 4f);
					this.OpenPosseInfo((WestModel.PosseModel)model);
				}
			}
			break;

			//INVITE
			case "ErrorJoinLevelInvite":
			{	
				// Only the Key is matched against the player; the Value is passed to the high
				// score list when it is active.
				var kv = (KeyValuePair<string, string>)args;
				if(kv.Key == GameManager.instance.playerModel.HashedId)
				{
					TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_INVITE_LEVEL", 4f);
					this.OpenPosseInfo(GameManager.instance.playerModel.GetPosseModelMaybeIn());

					if(TownManager.instance.townView.hud.highScoreList != null && TownManager.instance.townView.hud.highScoreList.gameObject.activeSelf)
					{
						TownManager.instance.townView.hud.highScoreList.OnInviteFailed(kv.Value);
					}
				}
			}
			break;

			//REQUEST
			case "ErrorJoinBanned":
			{
				if((string)args == GameManager.instance.playerModel.HashedId)
				{
					TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_JOIN_BANNED", 4f);
					this.OpenPosseInfo((WestModel.PosseModel)model);
				}
			}
			break;


			case "ErrorBan":
			{
				if((string)args == GameManager.instance.playerModel.HashedId)	
				{
					TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_BAN", 4f);
					this.OpenPosseInfo(GameManager.instance.playerModel.GetPosseModelMaybeIn());
				}
			}
			break;

			//ACCEPT
			case "ErrorJoinAccept":
			{
				if((string)args == GameManager.instance.playerModel.HashedId){
					TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_ACCEPT", 4f);
					this.OpenPosseInfo(GameManager.instance.playerModel.GetPosseModelMaybeIn());
				}
			}
			break;

			case "ErrorJoinNoSpace":
			{
				if((string)args == GameManager.instance.playerModel.HashedId)
				{
					TownManager.instance.townView.hud.SetNotification("LOC_POSSE_FULL", 4f);
					this.OpenPosseInfo((WestModel.PosseModel)model);
				}
			}
			break;

			case "ErrorModifyMember":
			{
				if((string)args == GameManager.instance.playerModel.HashedId){
					TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_MODIFY", 4f);
					this.OpenPosseInfo(GameManager.instance.playerModel.GetPosseModelMaybeIn());
				}
			}
			break;

		}
	}
	
	void OnDestroy()
	{
		this.UnregisterPosseHandler();
	}

	protected void OnClickLeft(GUIEventTarget target, string eventType)
	{
		this.ActivateTab(0);
	}

	protected void OnClickRight(GUIEventTarget target, string eventType)
	{
		this.ActivateTab(1);
	}
	
	protected void OnClickClose(GUIEventTarget target, string eventType)
	{
		this.Close ();
	}

	/// <summary>
	/// While PosseEventDialog is open, Back closes the whole popup. Otherwise it returns from an
	/// info view to search, and from member edit or the create/modify form to tab 0. Any other
	/// window stays as it is.
	/// </summary>
	protected void OnClickBack(GUIEventTarget target, string eventType)
	{
		Debug.Log ("Back.Click");
		//Coming from the creation dialog
		if(TownManager.instance.townView.hud.PosseEventDialog.isOpen)
		{
			this.Close ();
		}
		else
		{
			if(currentWindow is PosseInfoView)
				ActivateTab(1);
			
			if(currentWindow is PosseMemberEdit)
				ActivateTab (0);

			if(currentWindow is PosseCreate)
				ActivateTab (0);
		}
	}
	
	public void OpenMemberEdit(string memberId)
	{
		// The member is looked up in the player's own posse; an unknown id leaves the current
		// window in place and only notifies.
		WestModel.PosseMemberInfo memberInfo = GameManager.instance.playerModel.GetPosseModelMaybeIn().GetMember(memberId);

		if(memberInfo == null)
		{
			TownManager.instance.townView.hud.SetNotification("LOC_POSSE_NOT_MEMBER", 4f);
			return;
		}

		if(currentWindow != null)
			Destroy(currentWindow.gameObject);
		
		LeftTab.SetActive(true);
		RightTab.SetActive(false);
		
		LeftTabTitle1.text = LocalizationManager.GetText("LOC_POSSE_EDIT_MEMBER");
		LeftTabTitle2.text = LocalizationManager.GetText("LOC_POSSE_EDIT_MEMBER");
		
		RightTabTitle1.text = LocalizationManager.GetText("LOC_POSSES_SEARCH");
		RightTabTitle2.text = LocalizationManager.GetText("LOC_POSSES_SEARCH");

		// Sub-views show Back instead of Close.
		ClickableClose.gameObject.SetActive(false);
		ClickableBack.gameObject.SetActive(true);
		CurrentTab = 0;
		
		GameObject posseEditMember = Helpers.InstantiateToParent(EditMemberPrefab, ContentPanel.gameObject);
		posseEditMember.transform.localPosition = CreateStartPosition;
		PosseMemberEdit posseCreate = posseEditMember.GetComponent<PosseMemberEdit>();
		posseCreate.SetManagement(this);
		posseCreate.SetContent(memberInfo);

		currentWindow = posseCreate;
		
		ContentPanel.scrollView.ResetPosition();
	}
	
	public void OpenPosseEdit(WestModel.PosseModel posseInfo)
	{
		// Only the leader or a co-leader may continue; the form reuses the create prefab in Modify
		// mode.
		if(!GameManager.instance.playerModel.GetPosseModelMaybeIn().IsPosseLeader(GameManager.instance.playerModel.HashedId) &&
		   GameManager.instance.playerModel.GetPosseModelMaybeIn().GetRoleInPosse(GameManager.instance.playerModel.HashedId) != WestModel.PosseMemberRole.CoLeader){
			TownManager.instance.townView.hud.SetNotification("LOC_POSSE_NOT_ALLOWED", 4f);
			return;
		}

		if(currentWindow != null)
			Destroy(currentWindow.gameObject);
		
		LeftTab.SetActive(true);
		RightTab.SetActive(false);
		
		LeftTabTitle1.text = LocalizationManager.GetText("LOC_POSSE_MODIFY");
		LeftTabTitle2.text = LocalizationManager.GetText("LOC_POSSE_MODIFY");
		
		RightTabTitle1.text = LocalizationManager.GetText("LOC_POSSES_SEARCH");
		RightTabTitle2.text = LocalizationManager.GetText("LOC_POSSES_SEARCH");

		ClickableClose.gameObject.SetActive(false);
		ClickableBack.gameObject.SetActive(true);
		
		GameObject posseCreateObj = Helpers.InstantiateToParent(CreatePossePrefab, ContentPanel.gameObject);
		posseCreateObj.transform.localPosition = CreateStartPosition;
		PosseCreate posseCreate = posseCreateObj.GetComponent<PosseCreate>();
		posseCreate.SetManagement(this);
		posseCreate.SetValues(PosseCreateWindowType.Modify, posseInfo);
		
		currentWindow = posseCreate;

		CurrentTab = 0;
		
		ContentPanel.scrollView.ResetPosition();
	}

	public void OpenPosseInfo(WestModel.PosseModel posseInfo)
	{		
		if(currentWindow != null)
			Destroy(currentWindow.gameObject);

		// The viewed posse counts as the player's own only if the player is a member or initiate
		// of their posse and the ids match.
		bool isSelfPosse = false;
		// Compare id of local player with the ids of the poses here
		String userId = GameManager.instance.playerModel.HashedId;
		WestModel.PosseModel myPosse = GameManager.instance.playerModel.GetPosseModelMaybeIn();
		if(myPosse != null){
			if(myPosse.IsPosseMember(userId) || myPosse.IsPosseInitiate(userId)){
				if(posseInfo.Id == myPosse.Id){
					isSelfPosse = true;
				}
			}
		}

		if(isSelfPosse)
		{
			LeftTab.SetActive(true);
			RightTab.SetActive(false);
			
			LeftTabTitle1.text = LocalizationManager.GetText("LOC_POSSE_MY");
			LeftTabTitle2.text = LocalizationManager.GetText("LOC_POSSE_MY");
			
			RightTabTitle1.text = LocalizationManager.GetText("LOC_POSSES_SEARCH");
			RightTabTitle2.text = LocalizationManager.GetText("LOC_POSSES_SEARCH");
			
			ClickableClose.gameObject.SetActive(true);
			ClickableBack.gameObject.SetActive(false);
			CurrentTab = 0;
		}
		else
		{
			// Other posses use the right tab. The left title reads as the player's posse only for
			// full members, so an initiate sees the create title.
			LeftTab.SetActive(false);
			RightTab.SetActive(true);

			if(myPosse != null && myPosse.IsPosseMember(userId)){
				LeftTabTitle1.text = LocalizationManager.GetText("LOC_POSSE_MY");
				LeftTabTitle2.text = LocalizationManager.GetText("LOC_POSSE_MY");
			}
			else {
				LeftTabTitle1.text = LocalizationManager.GetText("LOC_POSSE_CREATE");
				LeftTabTitle2.text = LocalizationManager.GetText("LOC_POSSE_CREATE");
			}
			
			RightTabTitle1.text = LocalizationManager.GetText("LOC_POSSE_INFO");
			RightTabTitle2.text = LocalizationManager.GetText("LOC_POSSE_INFO");
			
			ClickableClose.gameObject.SetActive(false);
			ClickableBack.gameObject.SetActive(true);
			// Tab 1 here means a later OnOpen reopens search, not this info view.
			CurrentTab = 1;
		}

		GameObject posseInfoObj = Helpers.InstantiateToParent(PosseInfoPrefab, ContentPanel.gameObject);
		posseInfoObj.transform.localPosition = CreateStartPosition;
		PosseInfoView posseInfo_ = posseInfoObj.GetComponent<PosseInfoView>();
		posseInfo_.SetManagement(this);
		posseInfo_.SetValues(posseInfo);

		currentWindow = posseInfo_;
		
		ContentPanel.scrollView.ResetPosition();
	}
	
	/// <summary>
	/// Closes the popup with a notice if social features are off while it is open. Otherwise it
	/// asks the current window to refresh, and a loading window replaces itself with the info or
	/// create view.
	/// </summary>
	public void Refresh()
	{
		if(isOpen && !GameManager.instance.GroupManager.SocialEnabled)
		{
			this.Close();
			
			TownManager.instance.townView.hud.SetNotification("LOC_POSSES_OFFLINE", 4f);
		}
		else if(currentWindow != null)
		{
			currentWindow.Refresh();
		}
	}

	public void OpenPosseCreate()
	{
		if(currentWindow != null)
			Destroy(currentWindow.gameObject);
		
		LeftTab.SetActive(true);
		RightTab.SetActive(false);
		
		ClickableClose.gameObject.SetActive(true);
		ClickableBack.gameObject.SetActive(false);
		
		LeftTabTitle1.text = LocalizationManager.GetText("LOC_POSSE_CREATE");
		LeftTabTitle2.text = LocalizationManager.GetText("LOC_POSSE_CREATE");
		
		RightTabTitle1.text = LocalizationManager.GetText("LOC_POSSES_SEARCH");
		RightTabTitle2.text = LocalizationManager.GetText("LOC_POSSES_SEARCH");
		
		GameObject posseCreateObj = Helpers.InstantiateToParent(CreatePossePrefab, ContentPanel.gameObject);
		posseCreateObj.transform.localPosition = CreateStartPosition;
		PosseCreate posseCreate = posseCreateObj.GetComponent<PosseCreate>();
		posseCreate.SetManagement(this);
		// Create mode passes no posse model.
		posseCreate.SetValues(PosseCreateWindowType.Create, null);

		currentWindow = posseCreate;
		
		ContentPanel.scrollView.ResetPosition();
	}
	
	/// <summary>
	/// searchResults may be null and is passed straight to the search window; OnOpen starts a
	/// search when none is cached.
	/// </summary>
	public void OpenPosseSearch(List<WestModel.PosseModel> searchResults = null)
	{
		if(currentWindow != null)
			Destroy(currentWindow.gameObject);
		
		LeftTab.SetActive(false);
		RightTab.SetActive(true);
		
		ClickableClose.gameObject.SetActive(true);
		ClickableBack.gameObject.SetActive(false);
		
		// The left title reads as the player's posse whenever the player model returns any posse.
		if(GameManager.instance.playerModel.GetPosseModelMaybeIn() != null)
		{
			LeftTabTitle1.text = LocalizationManager.GetText("LOC_POSSE_MY");
			LeftTabTitle2.text = LocalizationManager.GetText("LOC_POSSE_MY");
		}
		else
		{
			LeftTabTitle1.text = LocalizationManager.GetText("LOC_POSSE_CREATE");
			LeftTabTitle2.text = LocalizationManager.GetText("LOC_POSSE_CREATE");
		}
		
		RightTabTitle1.text = LocalizationManager.GetText("LOC_POSSES_SEARCH");
		RightTabTitle2.text = LocalizationManager.GetText("LOC_POSSES_SEARCH");
		
		GameObject posseSearch= Helpers.InstantiateToParent(SearchPossePrefab, ContentPanel.gameObject);
		posseSearch.transform.localPosition = CreateStartPosition;
		PosseSearch posseInfo = posseSearch.GetComponent<PosseSearch>();
		posseInfo.SetResults(searchResults);
		posseInfo.SetManagement(this);

		currentWindow = posseInfo;
		
		ContentPanel.scrollView.ResetPosition();
	}

	/// <summary>
	/// Replaces the current window with a loading panel whose message is chosen by type.
	/// </summary>
	public void ShowLoadScreen(LoadScreenType type)
	{
		if(currentWindow != null)
			Destroy(currentWindow.gameObject);

		// A type without a matching branch leaves the message empty.
		string loadString = String.Empty;
		if(type == LoadScreenType.Create)
			loadString = LocalizationManager.GetText("LOC_POSSE_CREATING_POSSE");
		else if(type == LoadScreenType.Modify)
			loadString = LocalizationManager.GetText("LOC_POSSE_MODIFYING_POSSE");
		else if(type == LoadScreenType.Disband)
			loadString = LocalizationManager.GetText("LOC_POSSE_DISBANDING_POSSE");
		else if(type == LoadScreenType.Join)
			loadString = LocalizationManager.GetText("LOC_POSSE_JOINING");
		else if(type == LoadScreenType.Search)
			loadString = LocalizationManager.GetText("LOC_POSSE_SEARCHING");
		else if(type == LoadScreenType.Info)
			loadString = LocalizationManager.GetText("LOC_POSSE_INFOING");
		else if(type == LoadScreenType.Leave)
			loadString = LocalizationManager.GetText("LOC_POSSE_LEAVING");
		else if(type == LoadScreenType.Request)
			loadString = LocalizationManager.GetText("LOC_POSSE_REQUESTING");
		else if(type == LoadScreenType.AcceptRequest)
			loadString = LocalizationManager.GetText("LOC_POSSE_ACCEPTING_REQUEST");
		else if(type == LoadScreenType.ModifyMember)
			loadString = LocalizationManager.GetText("LOC_POSSE_MODIFYING_MEMBER");
		else if(type == LoadScreenType.CancelInvite)
			loadString = LocalizationManager.GetText("LOC_POSSE_CANCELING_INVITE_MEMBER");
		else if(type == LoadScreenType.RejectRequest)
			loadString = LocalizationManager.GetText("LOC_POSSE_REJECTING_REQUEST_MEMBER");
		else if(type == LoadScreenType.RejectInvite)
			loadString = LocalizationManager.GetText("LOC_POSSE_REJECTING_INVITE_MEMBER");
		else if(type == LoadScreenType.CancelRequest)
			loadString = LocalizationManager.GetText("LOC_POSSE_CANCELING_REQUEST_MEMBER");
		else if(type == LoadScreenType.Kick)
			loadString = LocalizationManager.GetText("LOC_POSSE_KICKING");
		else if(type == LoadScreenType.Loading)
			loadString = LocalizationManager.GetText("LOC_POSSE_LOADING_POSSE");

		GameObject posseLoading = Helpers.InstantiateToParent(LoadingrPrefab, ContentPanel.gameObject);
		posseLoading.transform.localPosition = CreateStartPosition;
		PosseLoading posseLoading_ = posseLoading.GetComponent<PosseLoading>();
		posseLoading_.SetManagement(this);
		posseLoading_.SetInfo(loadString);
		
		currentWindow = posseLoading_;
		
		ContentPanel.scrollView.ResetPosition();
	}
	
	/// <summary>
	/// Opens tab 0 (the own posse if one exists, otherwise create) or tab 1 (search). With a posse
	/// the method returns early, and CurrentTab keeps the value OpenPosseInfo set: 0 for the
	/// player's own posse, 1 otherwise. Any other index only clears the window and stores the
	/// index.
	/// </summary>
	public void ActivateTab(int index)
	{
		if(currentWindow != null){
			Destroy(currentWindow.gameObject);
			// Nulled so the Open methods below skip their own destroy step.
			currentWindow = null;
		}

		switch(index){
		case 0:
			if(GameManager.instance.playerModel.GetPosseModelMaybeIn() != null)
			{
				OpenPosseInfo(GameManager.instance.playerModel.GetPosseModelMaybeIn());
				return;
			}
			else
				OpenPosseCreate();
			
			break;
		case 1:
			OpenPosseSearch();
			break;

		}

		// OpenPosseCreate and OpenPosseSearch do not set the tab themselves, so it is stored here.
		CurrentTab = index;
	}

	protected override void OnOpen()
	{
		GameManager gm = GameManager.instance;

		if(gm.PosseSearchResult == null)
		{
			// Starts a search with an empty term only when no results are cached.
			gm.SearchPosses(string.Empty);
		}
		
		// The tab is opened before the popup is shown, so the content already exists when it
		// becomes visible.
		this.ActivateTab(this.CurrentTab);

		base.gameObject.SetActive(true);
		
		ContentPanel.scrollView.ResetPosition();

		// Runs last, after the popup and its content are active.
		gm.TryStartPosseIntro();
		
	}
}
