/*
 * Shows one news article full-screen, with a left column of localized text and image, an optional
 * link button, and a right column listing the issue's other articles. Open stores the article and
 * the owning news list. OnOpen then fills the view through SetContent and sizes it through
 * SetPosition. SetContent creates the right-column entries, marks the article read and starts a
 * frame countdown, after which Update calls UpdateBarSize. The link button dispatches on the
 * article's LinkType to URLs, FAQ views or in-game dialogs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UINewsItem : GUIController {

	/// LEFT COLUMN ///
	public UILabel IssueDate;
	public UILabel IssueNumber;
	public UILabel Headline;
	public UILabel Content1;
	public UISprite BigImage;
	public UILabel Subtitle;
	public UILabel Content2;
	public UISprite BG;

	public GUIEventTarget clickableBackground;
	
	/// RIGHT COLUMN ///
	public GameObject ScrollTarget;
	/// <summary>
	/// Fraction of half the screen height kept as margin when SetPosition places ScrollTarget; 0
	/// puts it at the full half height.
	/// </summary>
	public float MarginPercentage;
	public UIDragScrollView ContentPanel;
	public GameObject RightColumn;
	public GameObject RightColumnPrefab;
	/// <summary>
	/// Vertical step between right-column entries, multiplied by each entry's index among the
	/// entries actually shown.
	/// </summary>
	public float RightColumnYOffset;
	
	// LINK BUTTON //
	public GUIEventTarget clickableLink;
	public GameObject LinkButton;
	public UILabel LinkButtonText;
	
	public UISprite LinkButtonImage;
	/// <summary>
	/// Resized in UpdateBarSize to the link image's local size with zero depth, so the clickable
	/// area follows the button image.
	/// </summary>
	public BoxCollider LinkButtonBox;

	// COLUMN BAR //
	public UITable Table;
	public UISprite ColumnBar;


	private UINews newsUI;
	private NewsItem newsItem;
	/// <summary>
	/// Entries created by SetContent and destroyed by Clear; it is null after Clear until the next
	/// SetContent.
	/// </summary>
	private System.Collections.Generic.List<NewsRightColumnItem> newsRightColumnItems;

	/// <summary>
	/// Frame countdown set by SetContent and consumed by Update; UpdateBarSize runs when it reaches
	/// 1.
	/// </summary>
	private int waitFramesToUpdate;
	
	#region implemented abstract members of GUIController
	/// <summary>
	/// Hides the popup right after base setup, then wires the background and link clicks. It
	/// subscribes to orientation changes only when a GameManager exists, and OnDestroy removes the
	/// subscription.
	/// </summary>
	protected override void Start() {
		base.Start();
	
		this.Close(false, null, true);
		
		SetEventHandler(clickableBackground, new GUIEventHandler(OnClickBackground));
		SetEventHandler(clickableLink, new GUIEventHandler(OnClickLink));
		
		if(GameManager.instance != null) {
			GameManager.instance.OnOrientationChange += HandleOnOrientationChange;
		}
	}

	/// <summary>
	/// Both fields are stored before the base Open because OnOpen passes newsItem to SetContent,
	/// which also reads newsUI.newsIssue.
	/// </summary>
	public void Open(NewsItem newsItem, UINews newsUI) {
		this.newsUI = newsUI;
		this.newsItem = newsItem;
		this.Open(true, newsUI, true);
	}
	#endregion
	
	protected override void OnOpen () {
		gameObject.SetActive(true);

		SetContent(this.newsItem);
		SetPosition();
	}

	/// <summary>
	/// Starting from 3, the counter goes 3→2 and 2→1 on the first two frames; on the third,
	/// UpdateBarSize runs and the counter ends at -1, which the &gt;0 check then ignores. The
	/// measurement is deferred until frames after SetContent changed the texts and children.
	/// </summary>
	public void Update() {
		if(waitFramesToUpdate > 0) {
			if(waitFramesToUpdate == 1) {
				UpdateBarSize();
				waitFramesToUpdate = 0;
			}
			
			waitFramesToUpdate--;
		}
	}
	
	/// <summary>
	/// Repositions the table before reading its bounds, so the column bar's height (truncated to
	/// int) matches the table's current laid-out height.
	/// </summary>
	public void UpdateBarSize() {
		Table.Reposition();
		ColumnBar.height = (int)NGUIMath.CalculateRelativeWidgetBounds(Table.gameObject.transform).size.y;
		LinkButtonBox.size = new Vector3(LinkButtonImage.localSize.x, LinkButtonImage.localSize.y, 0);
	}
	
	/// <summary>
	/// Clear runs first, so refilling with another article destroys the previous right-column
	/// entries instead of stacking new ones.
	/// </summary>
	public void SetContent(NewsItem newsItem) {
		this.newsItem = newsItem;
		
		Clear();
		
		// LEFT COLUMN //
		IssueNumber.text = LocalizationManager.GetText("LOC_NEWS_ISSUE");
		// Keys are built from the article number; article 5 reads "LOC_NEWS_5_TITLE",
		// "LOC_NEWS_5_CONTENT1" and so on.
		Headline.text 	= LocalizationManager.GetText("LOC_NEWS_" + newsItem.ArticleNumber + "_TITLE");

		var content1 	= LocalizationManager.GetText("LOC_NEWS_" + newsItem.ArticleNumber + "_CONTENT1");
		// An empty or missing first paragraph hides its label, so the layout closes the gap;
		// Content2 is always shown.
		if(string.IsNullOrEmpty(content1)) {
			Content1.gameObject.SetActive(false);
		}
		else {
			Content1.gameObject.SetActive(true);
			Content1.text = content1;
		}
		
		Content2.text = LocalizationManager.GetText("LOC_NEWS_" + newsItem.ArticleNumber + "_CONTENT2");
		
		var subtitle 	= LocalizationManager.GetText("LOC_NEWS_"+newsItem.ArticleNumber+"_ARTICLESUBTITLE");
		if(string.IsNullOrEmpty(subtitle)) {
			Subtitle.gameObject.SetActive(false);
		} else {
			Subtitle.gameObject.SetActive(true);
			Subtitle.text = subtitle;
		}
		
		
		// The large image reuses the article's MediumImage atlas and sprite.
		BigImage.atlas 		= newsItem.MediumImage.atlas;
		BigImage.spriteName = newsItem.MediumImage.spriteName;
		
		// LINK BUTTON //
		if (newsItem.LinkType != NewsLinkType.None) {
			LinkButton.SetActive(true);
			LinkButtonText.text = LocalizationManager.GetText("LOC_NEWS_" + newsItem.ArticleNumber + "_LINKBUTTON");
		}  else {
			LinkButton.SetActive(false);
		}
		
		// RIGHT COLUMN //
		if(newsRightColumnItems == null) {
			newsRightColumnItems = new List<NewsRightColumnItem>();
		}
		
		// Counts only the entries shown, so skipping the current article leaves no gap. With four
		// articles and the second open, the others sit at 0, 1 and 2 times RightColumnYOffset.
		int ItemOffsetCounter = 0;
		for(int i = 0; i < newsUI.newsIssue.NewsItems.Count; i++) {
			var item = newsUI.newsIssue.NewsItems[i];
			
			
			// Don't show the current article on the right side as well
			if(item.ArticleNumber != newsItem.ArticleNumber) {
				GameObject go = Helpers.InstantiateToParent(RightColumnPrefab, RightColumn);
				go.transform.localPosition = new Vector3(0, RightColumnYOffset * ItemOffsetCounter, 0);
				
				NewsRightColumnItem script = go.GetComponent<NewsRightColumnItem>();
				script.SetNews(newsUI, item, this);
				
				newsRightColumnItems.Add(script);
				
				ItemOffsetCounter++;
			}
		}

		//Set article as read
		if(!GameManager.instance.playerModel.HasReadArticle(newsItem.ArticleNumber)) {
			
			// Runs only for unread articles, so reopening a read one sends no command. The read
			// flag is set through the model command before newsUI.SetIsNew is called.
			var setCommand = new WestModel.SetArticleReadCommand(GameManager.instance.playerModel);
			setCommand.Article = newsItem.ArticleNumber;
			GameManager.instance.modelManager.ExecuteCommand(setCommand);
			
			newsUI.SetIsNew();
			
		}
		// Arms the three-frame delay in Update before UpdateBarSize measures the new content.
		waitFramesToUpdate = 3;
	}
	
	/// <summary>
	/// Converts screen pixels to UI units. With Screen.height 1536, a pixel ratio of 2 and
	/// MarginPercentage 0.1, BG is 768 high and ScrollTarget sits at y = 384 − 38.4 = 345.6. The
	/// scroll view is then reset to match the new target.
	/// </summary>
	private void SetPosition() {
		float pixelHeight = Screen.height / Helpers.GetPixelRatio();
		BG.height = (int)pixelHeight;
		
		float halfHeight = pixelHeight / 2;
		ScrollTarget.transform.localPosition = new Vector3(0, halfHeight - halfHeight*MarginPercentage, 0);
		ContentPanel.scrollView.ResetPosition();
	}
	
	/// <summary>
	/// Both references are null-checked because close can run when the scroll view is absent.
	/// </summary>
	protected override void OnClose () {
		if(ContentPanel != null && ContentPanel.scrollView != null) {
			ContentPanel.scrollView.ResetPosition();
		}
		
		Clear();
	}
	
	/// <summary>
	/// Destroys only entries still alive, since some may already be destroyed, then drops the list
	/// so SetContent starts fresh.
	/// </summary>
	public void Clear() {
		if(newsRightColumnItems != null) {
			for(int i = 0; i < newsRightColumnItems.Count; i++) {
				if(newsRightColumnItems[i] != null) {
					Destroy(newsRightColumnItems[i].gameObject);
				}
			}
			newsRightColumnItems.Clear();
			newsRightColumnItems = null;
		}
	}
	
	/// <summary>
	/// Ignored while closed; when open, the panel is resized to the new screen height.
	/// </summary>
	public void HandleOnOrientationChange(ScreenOrientation changed,object args) {
		if (!isOpen) return;
		
		SetPosition();
	}
	
	public void OnDestroy() {
		if(GameManager.instance != null) {
			GameManager.instance.OnOrientationChange -= HandleOnOrientationChange;
		}
	}
	
	/// <summary>
	/// Dispatches on LinkType, and types without a case, such as None, do nothing. In-game targets
	/// call CloseAll after opening their dialog. Gated targets show a notification and leave the
	/// news open when the player does not qualify.
	/// </summary>
	protected void OnClickLink(GUIEventTarget target, string eventType) {
		switch(newsItem.LinkType) {
		case NewsLinkType.Facebook:
			// Link holds an app URL and a web URL separated by ';'. The app URL is opened when its
			// scheme can be handled, otherwise the web URL.
			string[] fbLinkChunks = newsItem.Link.Split(';');
			string fbAppLink = fbLinkChunks[0];
			string fbWebLink = fbLinkChunks[1];
			
			if(GameManager.CanOpenURLScheme("fb://")) {
				if(fbAppLink != null && fbAppLink.StartsWith("fb://profile")) {
					fbAppLink = fbAppLink.Replace("fb://profile", "fb://page");
				}
				
				Application.OpenURL(fbAppLink);
			}
			else {
				Application.OpenURL(fbWebLink);
			}
			break;

		case NewsLinkType.Twitter:
			string[] twLinkChunks = newsItem.Link.Split(';');
			string twAppLink = twLinkChunks[0];
			string twWebLink = twLinkChunks[1];

			if(GameManager.CanOpenURLScheme("twitter://")) {
				Application.OpenURL(twAppLink);
			}
			else {
				Application.OpenURL(twWebLink);
			}
			break;

		case NewsLinkType.HelpShiftFAQ:
			// For the FAQ cases, Link is passed as the FAQ or section identifier; the rate case
			// ignores Link.
			GameManager.instance.Helpshift.ShowSingleFAQ(newsItem.Link);
			break;
			
		case NewsLinkType.HelpShiftSection:
			GameManager.instance.Helpshift.ShowFAQSection(newsItem.Link);
			break;

		case NewsLinkType.HelpShiftRate:
			GameManager.instance.Helpshift.ShowAlertToRateApp();
			break;

		case NewsLinkType.IngameBattleCards:
			TownManager.instance.townView.hud.OpenOrSwitchToCardManagement((int)CardManagementTab.BattleCards);
			this.CloseAll();
			break;
		
		case NewsLinkType.IngameBoosterShop:
			// The booster shop tab is selected before Open, so the shop opens on that tab.
			TownManager.instance.townView.hud.diamondShop.CurrentTab = (int)DiamondShopTab.Boosters;
			TownManager.instance.townView.hud.diamondShop.Open(true, null, true);
			this.CloseAll();
			break;

		case NewsLinkType.IngameBuildingMenu:
			TownManager.instance.townView.hud.shop.Open(true, null, true);
			this.CloseAll();
			break;

		case NewsLinkType.IngameDailyEvent:
			// The daily event only opens once the rail station is upgraded; otherwise a localized
			// notice is shown with the value 4.
			if(GameManager.instance.playerModel.Town.IsRailStationUpgraded()) {
				TownManager.instance.townView.hud.PosseEventDialog.CurrentTab = (int)PosseEventTab.Posse;
				TownManager.instance.townView.hud.PosseEventDialog.Open(true, null, true);
				this.CloseAll();
			}
			else {
				TownManager.instance.townView.hud.SetNotification("LOC_NEWS_EVENT_NOT_AVAILABLE", 4);
			}
			break;

		case NewsLinkType.IngameDiamondShop:
			TownManager.instance.townView.hud.diamondShop.CurrentTab = (int)DiamondShopTab.Diamonds;
			TownManager.instance.townView.hud.diamondShop.Open(true, null, true);
			// Unlike the other in-game targets, this one closes only the news list through newsUI
			// instead of calling CloseAll.
			newsUI.Close (true, null, true);
			break;
		case NewsLinkType.IngameFort:
			if(GameManager.instance.playerModel.Town.GetBuilding(WestModel.BuildingType.Fort) != null) {
				TownManager.instance.townView.hud.fort.Open(true, null, true);
				this.CloseAll();
			}
			else {
				TownManager.instance.townView.hud.SetNotification("LOC_FORT_NOT_BUILD_YET", 4);
			}
			break;

		case NewsLinkType.IngamePosseEvent:
			// Posse targets require both an upgraded rail station and social features being
			// enabled.
			if(GameManager.instance.playerModel.Town.IsRailStationUpgraded()
			   && GameManager.instance.GroupManager.SocialEnabled) {
				TownManager.instance.townView.hud.PosseEventDialog.CurrentTab = (int)PosseEventTab.Event;
				TownManager.instance.townView.hud.PosseEventDialog.Open(true, null, true);
				this.CloseAll();
			}
			else {
				TownManager.instance.townView.hud.SetNotification("LOC_NEWS_POSSE_NOT_AVAILABLE", 4);
			}
			break;

		case NewsLinkType.IngamePosseInfo:
			if(GameManager.instance.playerModel.Town.IsRailStationUpgraded()
			   && GameManager.instance.GroupManager.SocialEnabled) {
				TownManager.instance.townView.hud.posseManagement.Open(true, null, true);
				// Opens posse management with an info load screen and requests the posse named by
				// Link; the request's result is handled outside this method.
				TownManager.instance.townView.hud.posseManagement.ShowLoadScreen(LoadScreenType.Info);

				GameManager.instance.GetPosseInfo(newsItem.Link);
				this.CloseAll();
			}
			else {
				TownManager.instance.townView.hud.SetNotification("LOC_NEWS_POSSE_NOT_AVAILABLE", 4);
			}
			break;

		case NewsLinkType.IngamePosseSearch:
			if(GameManager.instance.playerModel.Town.IsRailStationUpgraded()
			   && GameManager.instance.GroupManager.SocialEnabled) {
				TownManager.instance.townView.hud.posseManagement.CurrentTab = (int)PosseManagementTab.PosseSearch;
				TownManager.instance.townView.hud.posseManagement.Open(true, null, true);
				this.CloseAll();
			}
			else {
				TownManager.instance.townView.hud.SetNotification("LOC_NEWS_POSSE_NOT_AVAILABLE", 4);
			}
			break;

		case NewsLinkType.IngameSaloon:
			TownManager.instance.townView.hud.OpenOrSwichToRecruitChoose();
			
			this.CloseAll();
			break;

		case NewsLinkType.IngameTownCards:
			TownManager.instance.townView.hud.OpenOrSwitchToCardManagement((int)CardManagementTab.TownCards);
			this.CloseAll();
			break;
		case NewsLinkType.IngameLeadeboardGlobal:
			// The leaderboard cases differ only in CurrentIndex: 0 for global, 1 for country, 2
			// for friends.
			TownManager.instance.townView.hud.highScoreList.CurrentIndex = 0;
			TownManager.instance.townView.hud.highScoreList.Open(true, null, true);
			this.CloseAll();
			break;

		case NewsLinkType.IngameLeadeboardCountry:
			TownManager.instance.townView.hud.highScoreList.CurrentIndex = 1;
			TownManager.instance.townView.hud.highScoreList.Open(true, null, true);
			this.CloseAll();
			break;

		case NewsLinkType.IngameLeadeboardFriends:
			TownManager.instance.townView.hud.highScoreList.CurrentIndex = 2;
			TownManager.instance.townView.hud.highScoreList.Open(true, null, true);
			this.CloseAll();
			break;

		case NewsLinkType.WWW:
			// WWW links are opened as-is, without the app/web split used for the social links.
			Application.OpenURL(newsItem.Link);
			break;
		case NewsLinkType.IngameInvite:
			TownManager.instance.townView.hud.FBInviteDialog.Open();
			this.CloseAll();
			break;
		}
	}

	/// <summary>
	/// Closes only this article view, not the news list behind it.
	/// </summary>
	protected void OnClickBackground(GUIEventTarget target, string eventType) {
		Close (true, null, true);
	}
}
