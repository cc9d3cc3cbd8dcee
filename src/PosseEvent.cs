/*
 * Drives a three-tab events popup: tab 0 shows the player's daily event as a train of livestock
 * cars, tab 1 shows the posse event's objectives, contributors and timers, and tab 2 asks a
 * leaderboard list to load the latest posse event's leaderboard. ActivateTab is the common path.
 * It records CurrentTab, destroys every generated car and row through CleanUp, then rebuilds the
 * chosen tab from the player, posse and economy data held by GameManager. Handlers subscribed in
 * Start rebuild the visible tab when the daily event, player or posse models report changes, and
 * Update refreshes the countdown labels every frame while the popup is open. Starting and ending
 * the daily event run model commands, and their results decide which notifications, animations and
 * town train spawns follow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WestModel;
using UnityEngine;

/// <summary>
/// Popup controller for the events screen. The public fields are scene references and prefabs.
/// Every prefab instance is created under StaticPanel, ObjectivesScrollView, PosseEventContributors
/// or ContributorsScrollView, and CleanUp finds and destroys them there by component type.
/// </summary>
public class PosseEvent : PopupController
{
	public GUIEventTarget ClickableDarken;
    public GUIEventTarget ClickableClose;
    public GUIEventTarget ClickableBack;
    public UIScrollView ObjectivesScrollView;
    public UIPanel StaticPanel;
    public Confirmation Confirmation;

    /// <summary>
    /// Each tab can have several click targets. Start gives every element of an array the same tab
    /// handler.
    /// </summary>
    public GUIEventTarget[] ClickableTab1;
    public GUIEventTarget[] ClickableTab2;
    public GUIEventTarget[] ClickableTab3;
    public GameObject Tab1;
    public GameObject Tab2;
    public GameObject Tab3;
    /// <summary>
    /// Per-tab badge objects and count labels. Tab 1 badges show a fixed "1" when the daily
    /// resource suffices. Tab 2 badges show the number of claimable posse objectives.
    /// </summary>
    public GameObject[] Tab1Notification;
    public GameObject[] Tab2Notification;
    public GameObject[] Tab3Notification;
    public UILabel[] Tab1NotificationAmount;
    public UILabel[] Tab2NotificationAmount;
    public UILabel[] Tab3NotificationAmount;
    public GameObject DailyEventTrainCarPrefab;
    public GameObject PosseEventLinePrefab;
    public GameObject PosseEventContribLinePrefab;
    public GameObject JoinPossePrefab;
    public GameObject JoinPosseContainer;
    public GUIEventTarget ClickableSendTrain;
    public GUIEventTarget ClickableStartEvent;
    public GameObject DailyEventStarted;
    public GameObject DailyEventEnded;
    public GameObject DailyRewardContainer;
    public UISprite DailyEventRewardPackIcon;
    public UILabel DailyEventRewardPackName;
    public UISprite IconBonusPoints;
    public UILabel TopicBonusPoints;
    public UILabel DailyEventDepartureTimeLabel;
    public GameObject PosseEventDetails;
    public GameObject PosseEventContributors;
    public GameObject PosseEventContribStartPosition;
    public UILabel TopicTopContributors;
    public GameObject PosseEventObjectivesStartPosition;
    public GameObject PosseEventTimer;
    public UILabel PosseEventTimerTopic;
    public UILabel PosseEventTimeLabel;
    public UILabel PosseEventTopic;
    public UILabel RewardPackTopic;
    public GameObject CarsStartPosition;
    /// <summary>
    /// Passed on to CollectTweenAnim in AnimatePack. Zoom on delay is turned on only when this
    /// value is positive.
    /// </summary>
    public float RewardZoomAmount;
    public GameObject GlowAnimationPrefab;
    public GameObject DailyEventTimer;
    public GameObject DailyEventStartedSendButton;
    public UILabel PosseLoading;
    public UILabel PosseEventStartTeaser;
    public UILabel PosseEventStartTeaserTime;
    public GameObject PossePointsAvailble;
    public GameObject PossePointsUnavailable;
    public GUIEventTarget ClickableAllContributors;
    public GameObject AllContributorsButton;
    public GameObject ContributorLinePrefab;
    public UIScrollView ContributorsScrollView;
    public UIDragScrollView ScrollArea;
    public UILabel PosseEventTabLabel;
    public GameObject ClaimBadge;
    public PosseLeaderboardList Leaderboard;
    public GameObject EventTeaserTopCattle;
    public GameObject EventTeaserTopGoldrush;
    public UILabel DailyEventTopic1;
    public UILabel DailyEventTopic2;
    public UILabel DailyEventTopic3;
    public UILabel DailyEventRewardTopic;

    #region member variables

    /// <summary>
    /// Daily event cars wrap after this many per row. With 4, the fifth car starts again at column
    /// 0, VerticalOffset lower.
    /// </summary>
    public int UIAllowsMaxCarsPerRow = 4;
    /// <summary>
    /// Horizontal spacing between train cars, in local units of StaticPanel.
    /// </summary>
    public float TrainCarOffset = 120f;
    public float VerticalOffset = 120f;
    /// <summary>
    /// Vertical step between top contributor lines. PosseScoreYOffset is the matching step for the
    /// all-contributors list.
    /// </summary>
    public float ContributorLineOffset = 30f;
    /// <summary>
    /// Horizontal step between objective columns, also used when centering on the train. Being an
    /// int, halving it truncates: 255 / 2 gives 127.
    /// </summary>
    public int PosseEventObjectiveWidth = 255;
    public float RewardZoomTime = 0.5f;
    /// <summary>
    /// Cached in OnOpen. OnSendTrain reads it, so sending depends on OnOpen having run at least
    /// once.
    /// </summary>
    private DailyEventModel dailyEventModel;
    /// <summary>
    /// Next posse event, set while building dialogs when the player cannot currently contribute.
    /// Update counts down to its StartTime, and the value stays as it was until a later build sets
    /// it again.
    /// </summary>
    private PosseEventInfo nextPosseEvent;
    /// <summary>
    /// Objective column that holds the train marker. CreatePosseEventObjectives sets it, and
    /// CenterCameraOnTrain scrolls to it.
    /// </summary>
    private PosseEventObjectiveView currentObjective;
    public static float SendTrainCameraZoomDistance = 500f;
    public static float SendTrainCameraPanTimeSeconds = 2f;
    /// <summary>
    /// Created once in Start under JoinPosseContainer. Shown only when the player has no posse, and
    /// hidden while loading or when a posse exists.
    /// </summary>
    private GameObject joinPosseInstance;
    public float PosseScoreYOffset = 54;
    /// <summary>
    /// True while tab 1 shows the full contributor list instead of objectives. OnPosseChange uses
    /// it to decide which view to rebuild.
    /// </summary>
    private bool isAllContributors = false;
    /// <summary>
    /// Overlay image numbers cycled across objective columns: positions 0, 1, 2, 3 map to 1, 2, 3,
    /// 1.
    /// </summary>
    private int[] ObjectiveBackgroundImageOrder = { 1, 2, 3 };
    #endregion

    #region properties
	/// <summary>
	/// 0 is the daily event, 1 the posse event, 2 the leaderboard. Coroutines and Update read it to
	/// stop or choose work after a tab switch.
	/// </summary>
	public int CurrentTab { get; set; }
    #endregion

	#region unity events
	
    /// <summary>
    /// Returns before base.Start when no GameManager exists, so no handlers are wired and no model
    /// events are subscribed in that case. Otherwise it wires the click handlers, creates the
    /// join-posse advert hidden, calls Close(false), and subscribes last to the three model events.
    /// </summary>
    protected override void Start()
    {
        if (GameManager.instance == null)
        {
            return;
        }

        base.Start();

        this.SetEventHandler(this.ClickableDarken, OnClickClose);
        this.SetEventHandler(this.ClickableClose, OnClickClose);
        this.SetEventHandler(this.ClickableBack, OnClickBack);

        for (int i = 0; i < this.ClickableTab1.Length; ++i)
        {
            this.SetEventHandler(this.ClickableTab1[i], OnClickTab1);
        }

        for (int i = 0; i < this.ClickableTab2.Length; ++i)
        {
            this.SetEventHandler(this.ClickableTab2[i], OnClickTab2);
        }

        for (int i = 0; i < this.ClickableTab3.Length; ++i)
        {
            this.SetEventHandler(this.ClickableTab3[i], OnClickTab3);
        }
        joinPosseInstance = Helpers.InstantiateToParent(JoinPossePrefab, JoinPosseContainer);
        joinPosseInstance.GetComponent<PosseAdvert>().SetAdTextKey("LOC_POSSE_JOIN_AD_EVENT");

        joinPosseInstance.gameObject.SetActive(false);
        this.Close(false);

        DailyEventModel eventModel = GameManager.instance.playerModel.DailyEventModel;
        // These three subscriptions are removed one for one in OnDestroy. Any subscription added
        // here needs a matching removal there.
        eventModel.Changed += this.OnEventChange;
        GameManager.instance.playerModel.Changed += this.OnPlayerChange;
        GameManager.instance.GroupManager.PosseChanged += this.OnPosseChange;

    }

    void OnDestroy()
    {
        DailyEventModel eventModel = GameManager.instance.playerModel.DailyEventModel;
        eventModel.Changed -= this.OnEventChange;
        GameManager.instance.playerModel.Changed -= this.OnPlayerChange;
        GameManager.instance.GroupManager.PosseChanged -= this.OnPosseChange;
    }

    /// <summary>
    /// Rebuilds the posse tab only while it is visible. Otherwise the next ActivateTab builds it
    /// from the loaded data.
    /// </summary>
    public void OnPosseLoaded()
    {
        if (this.gameObject.activeSelf && CurrentTab == 1)
        {
            CleanUp();
            this.CreatePosseEventDialog();
        }
    }

    public void SetNotifications()
    {
        SetDailyEventNotification();
        SetPosseEventNotification();
    }

    /// <summary>
    /// The daily badge is on or off, never a count: it shows "1" whenever the player holds enough
    /// of the daily event resource.
    /// </summary>
    private void SetDailyEventNotification()
    {
        DailyEventModel eventModel = GameManager.instance.playerModel.DailyEventModel;
        if (eventModel != null && eventModel.HasPlayerEnoughDailyEventResource())
        {
            for (int i = 0; i < Tab1Notification.Length; i++)
            {
                Tab1Notification[i].SetActive(true);
            }
            for (int i = 0; i < Tab1NotificationAmount.Length; i++)
            {
                Tab1NotificationAmount[i].text = "1";
            }
        }
        else
        {
            DisableNotifications(Tab1Notification);
        }
    }

    /// <summary>
    /// Counts claimable objectives of the posse's latest event. For example, targets 100, 250 and
    /// 500 with 300 points and no tier claimed give a count of 2, provided the membership and
    /// participation checks in CanPlayerClaimReward pass.
    /// </summary>
    public void SetPosseEventNotification()
    {
        int eventsCanBeClaimed = 0;
        PosseEventInfo postEvent = GetLatestPosseEvent();
        List<PosseEventObjective> objectives = GetPosseEventObjectiveData(postEvent);
        // GetPosseEventObjectiveData returns an empty list when there is no event. This guard
        // additionally covers a null result from the economy lookup.
        int objectiveCount = objectives == null? 0 : objectives.Count;
        for (int i = 0; i < objectiveCount; ++i)
        {
            if (CanPlayerClaimReward(objectives[i]))
            {
                eventsCanBeClaimed++;
            }
        }
        if (eventsCanBeClaimed > 0)
        {
            for (int i = 0; i < Tab2Notification.Length; i++)
            {
                Tab2Notification[i].SetActive(true);
            }
            for (int i = 0; i < Tab2NotificationAmount.Length; i++)
            {
                Tab2NotificationAmount[i].text = eventsCanBeClaimed.ToString();
            }
        }
        else
        {
            DisableNotifications(Tab2Notification);
        }
    }

    private void DisableNotifications(GameObject[] NotificationTabs)
    {
        for (int i = 0; i < NotificationTabs.Length; i++)
        {
            NotificationTabs[i].SetActive(false);
        }
    }
    #endregion

    #region logic

    /// <summary>
    /// Order matters. Texts are localized first. The tutorial may block switching to a different
    /// tab unless "tab-change" is allowed, though re-activating the current tab passes. Tabs 1 and
    /// 2 need social features. Only then are the tab roots toggled, CurrentTab set, old content
    /// destroyed and new content built.
    /// </summary>
    protected void ActivateTab(int index)
    {
        LocalizeEventTexts();

        TutorialLogic tutor = TutorialLogic.instance;
        if (tutor.Running && !tutor.Allow("tab-change") && index != CurrentTab)
            return;

        // With social features off, the offline notice is shown and the method returns before
        // CurrentTab changes, so the previous tab stays active.
        if (index != 0) {
            if (!GameManager.instance.GroupManager.SocialEnabled) {
                TownManager.instance.townView.hud.SetNotification("LOC_POSSES_OFFLINE", 4f);
                return;
            }
            GameManager.instance.TryStartPosseIntro();
		}
        switch (index)
        {
            case 0:
                this.Tab1.SetActive(true);
                this.Tab2.SetActive(false);
                this.Tab3.SetActive(false);
                break;
            case 1:
                this.Tab1.SetActive(false);
                this.Tab2.SetActive(true);
                this.Tab3.SetActive(false);
                break;
            case 2:
                this.Tab1.SetActive(false);
                this.Tab2.SetActive(false);
                this.Tab3.SetActive(true);
                break;
        }

        // Set before building because the train coroutines and Update read CurrentTab to decide
        // whether to continue.
        this.CurrentTab = index;
        CleanUp();
        if (index == 0)
        {
            this.CreateDailyEventDialog();
        }
        else if (index == 1)
        {
            this.CreatePosseEventDialog();
            // Must follow CreatePosseEventDialog, which assigns currentObjective while placing the
            // objective columns.
            this.CenterCameraOnTrain();
        }
        else if (index == 2) {
            GameManager gm = GameManager.instance;
            long utc = gm.UtcTimeStamp;
            PosseEventInfo posseEvent = gm.gameEconomyData.PosseEventData.GetLatestEvent (utc);
            if (posseEvent != null) {
                this.Leaderboard.GetPosseLeaderboard (posseEvent.GetLeaderboardId());
            }
        }
    }

    /// <summary>
    /// Picks topic texts by the latest event's raid site. Any type other than CattleBattle gets the
    /// goldrush strings.
    /// </summary>
    protected void LocalizeEventTexts()
    {
        GameManager gm = GameManager.instance;
        long utc = gm.UtcTimeStamp;
        PosseEventInfo posseEvent = gm.gameEconomyData.PosseEventData.GetLatestEvent(utc);
        if (posseEvent.RaidSiteType == RaidSiteType.CattleBattle)
        {
            DailyEventTopic1.text = LocalizationManager.GetText("LOC_DAILY_EVENT");
            DailyEventTopic2.text = LocalizationManager.GetText("LOC_DAILY_EVENT");
            DailyEventTopic3.text = LocalizationManager.GetText("LOC_DAILY_EVENT");
            DailyEventRewardTopic.text = LocalizationManager.GetText("LOC_DAILY_EVENT_PACK_DESCRIPTION");
        }
        else
        {
            DailyEventTopic1.text = LocalizationManager.GetText("LOC_DAILY_EVENT_GOLDRUSH");
            DailyEventTopic2.text = LocalizationManager.GetText("LOC_DAILY_EVENT_GOLDRUSH");
            DailyEventTopic3.text = LocalizationManager.GetText("LOC_DAILY_EVENT_GOLDRUSH");
            DailyEventRewardTopic.text = LocalizationManager.GetText("LOC_DAILY_EVENT_PACK_DESCRIPTION_GOLDRUSH");
        }
    }

	protected void OnClickTab1(GUIEventTarget target, string eventType)
	{
		this.ActivateTab(0);
	}

	protected void OnClickTab2(GUIEventTarget target, string eventType)
	{
		// Reports the click to GameManager under "posse-event" before switching tabs.
		GameManager.instance.NotifyClick(target, "posse-event");
		this.ActivateTab(1);
	}

	protected void OnClickTab3(GUIEventTarget target, string eventType)
	{
		this.ActivateTab(2);
	}

	protected void OnClickClose(GUIEventTarget target, string eventType)
	{
        // Closing is ignored while any tutorial runs, for both the darken area and the close
        // button.
        if ( TutorialLogic.instance.Running )
            return;
		
        this.Close();
	}

    protected void OnClickBack(GUIEventTarget target, string eventType)
    {
        // Back is only visible in the all-contributors view. It returns to the posse tab, which
        // rebuilds the objectives view.
        this.ActivateTab(1);
    }

    /// <summary>
    /// Decision order: the tutorial gate first. A player in a posse with social features off can
    /// only send after confirming a points warning, and only with enough resource; without enough
    /// resource the player gets a notice only. Otherwise the train is sent at once when the
    /// resource suffices or a tutorial runs, and a confirmation is asked when it does not.
    /// </summary>
    protected void OnSendTrain(GUIEventTarget target, string eventType)
    {
        TutorialLogic tutorial = TutorialLogic.instance;
        if (tutorial.Running && !tutorial.Allow("train-sent"))
            return;

        GameManager gm = GameManager.instance;
        // Posse membership is judged by a non-empty posse id, not by a loaded posse model.
        bool hasPosse = !string.IsNullOrEmpty(gm.playerModel.GetPosseId());
        bool sufficientPoints = dailyEventModel.HasPlayerEnoughDailyEventResource();
        if (hasPosse && !gm.GroupManager.SocialEnabled)
        {
            if (sufficientPoints)
            {
                ShowConfirmation(this.OnEndEvent, "LOC_POSSES_OFFLINE_POINTS_WARNING", "LOC_DAILY_EVENT_CONFIRM_TITLE");
            }
            else
            {
                TownManager.instance.townView.hud.SetNotification("LOC_POSSES_OFFLINE_CANT_SEND", 4f);
            }
            return;
        }

        if (sufficientPoints || tutorial.Running)
        {
            this.OnEndEvent(target, eventType);
        }
        else
        {
            ShowConfirmation(this.OnEndEvent, "LOC_DAILY_EVENT_CONFIRM_MESSAGE", "LOC_DAILY_EVENT_CONFIRM_TITLE");
        }
    }

    /// <summary>
    /// The OK listener calls okHandler with a null target and a null event type. The cancel
    /// listener is null, so cancelling just leaves the dialog.
    /// </summary>
    private void ShowConfirmation(GUIEventHandler okHandler, string messageId, string titleId)
    {
        string message = LocalizationManager.GetText(messageId);
        string title = LocalizationManager.GetText(titleId);
        Confirmation.SetContent(title, message,
            LocalizationManager.GetText("LOC_OK"), LocalizationManager.GetText("LOC_CANCEL"));
        Confirmation.SetListeners((GUIEventTarget t, string e) => {
            if (okHandler != null)
            {
                okHandler(null, null);
            }
        }, null);
        Confirmation.Open();
    }

    /// <summary>
    /// Runs StartDailyEventCommand with localized texts for the ending and train-empty
    /// notifications. A cooldown result shows when the next posse event starts, any other non-OK
    /// result shows a generic notice, and OK starts the popup animation and spawns the town train.
    /// </summary>
    protected void OnStartEvent (GUIEventTarget target, string eventType)
    {
        PlayerModel player = GameManager.instance.playerModel;
        TownView view = TownManager.instance.townView;

        StartDailyEventCommand cmd = new StartDailyEventCommand (player.DailyEventModel);
        cmd.DailyEventEndingMessageTranslations = LocalizationManager.GetTextForNotification("LOC_DAILY_EVENT_ENDING_NOTIFICATION");
        cmd.DailyEventTrainEmptyMessageTranslations = LocalizationManager.GetTextForNotification("LOC_DAILY_EVENT_TRAIN_EMPTY_NOTIFICATION");
        DrillModelCommandRespond response = GameManager.instance.modelManager.ExecuteCommand(cmd) as DrillModelCommandRespond;
        DrillModelResult modelResult = response.GetModelResult ();

        if (modelResult == DrillModelResult.CooldowndInProgress)
        {
            GameEconomyData economyData = GameManager.instance.gameEconomyData;
            // Time is measured on the posse model's clock when the player is in a posse, otherwise
            // on the player's clock. For example, a next start of 90,000,000 ms and a model time
            // of 86,400,000 ms give 3,600,000 ms, which is formatted as one hour.
            long modelTime = (player.GetPosseModelActuallyIn() != null)
                             ? player.GetPosseModelActuallyIn().TimeStamp : player.TimeStamp;
            long utcEventEndTime = economyData.PosseEventData.GetNextEvent(modelTime).StartTime;
            RaidSiteType raidSiteType = Helpers.GetCurrentRaidSiteType();

            string time = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(utcEventEndTime - modelTime));
            // Only CattleBattle and GoldRush have a warning text. Other raid site types return
            // silently.
            if (raidSiteType == RaidSiteType.CattleBattle)
            {
                TownManager.instance.townView.hud.SetNotificationText(LocalizationManager.GetText("LOC_EVENT_CATTLE_END_WARNING", time), 4f);
            }
            else if (raidSiteType == RaidSiteType.GoldRush)
            {
                TownManager.instance.townView.hud.SetNotificationText(LocalizationManager.GetText("LOC_EVENT_GOLD_END_WARNING", time), 4f);
            }
            return;
        }
        else if (modelResult != DrillModelResult.OK)
        {
            view.hud.SetNotification("LOC_EVENT_CANNOT_START", 4f);
            return;
        }

        RaidSiteType raidSite = player.DailyEventModel.RaidSiteType;
        // The popup animation and the town train spawn both begin on the same call. The train's
        // cow and horse wagon counts come from the reward level data for the event's current
        // level.
        StartCoroutine(this.DoDailyEventStartAnimation());
       
        DailyEventRewardLevelData levelData = GameManager.instance.gameEconomyData.
            GetDailyEventRewardData(raidSite).GetLevelData(player.DailyEventModel.EventLevel);
        TownManager.instance.townView.townRailroad.SpawnTrain(levelData.CowWagons,
                                                              levelData.HorseWagons, false);
        GameManager.instance.NotifyClick(target, "start-event");
    }

    /// <summary>
    /// Runs EndDailyEventCommand with the posse points notification key. On any non-OK result it
    /// shows a notice and stops. On success it closes the map if open, starts the town's end
    /// sequence and refreshes the HUD event badge count.
    /// </summary>
    protected void OnEndEvent(GUIEventTarget target, string eventType)
    {
        GameManager gm = GameManager.instance;
        gm.NotifyClick (target, "send-train");
        PlayerModel player = gm.playerModel;
		TownView view = TownManager.instance.townView;
        EndDailyEventCommand cmd = new EndDailyEventCommand(player.DailyEventModel);
        cmd.PosseNotification = "LOC_POSSE_ADDED_POINTS";
        DrillModelCommandRespond response = gm.modelManager.ExecuteCommand(cmd) as DrillModelCommandRespond;
        DrillModelResult modelResult = response.GetModelResult ();

        if (modelResult != DrillModelResult.OK)
		{
			view.hud.SetNotification("LOC_EVENT_CANNOT_END", 4f);
            return;
        }

        if (MapManager.instance.mapActive)
        {
            gm.ToggleMap();
        }

        StartCoroutine(view.ShowDailyEventEnd(0));
        TownManager.instance.townView.hud.UpdateEventNotificationAmount();
    }

    /// <summary>
    /// Caches the daily model before ActivateTab, because the built handlers rely on it. Back and
    /// Close are reset and isAllContributors cleared, since the all-contributors view is left on
    /// reopening.
    /// </summary>
    protected override void OnOpen()
    {
        dailyEventModel = GameManager.instance.playerModel.DailyEventModel;
        SetNotifications();
        // ActivateTab may return early on the tutorial or offline checks, which leaves the tab
        // roots as they were.
        this.ActivateTab (CurrentTab);
        ClickableBack.gameObject.SetActive(false);
        ClickableClose.gameObject.SetActive(true);
        isAllContributors = false;
        this.gameObject.SetActive(true);
        ObjectivesScrollView.ResetPosition();
        ContributorsScrollView.ResetPosition();

        // The scroll reset just above undoes the centering ActivateTab did, so the posse tab is
        // centered again here.
        if (CurrentTab == 1)
        {
            CenterCameraOnTrain();
        }
        GameManager.instance.NotifyClick(null, "open-event");
    }

    /// <summary>
    /// Scrolls the objectives view so the train marker is in view, but only when a posse and
    /// currentObjective exist and the posse has points in its latest event. The x shift is min(0,
    /// -(objective x + train x) + width / 2). For example, an objective at 510, a train at 40 and
    /// width 255 give -550 + 127 = -423; a positive result is clamped to 0, so the view never moves
    /// right of its start.
    /// </summary>
    private void CenterCameraOnTrain()
    {
        PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
        if (posseModel != null && currentObjective!=null)
        {
            joinPosseInstance.SetActive(false);
            if (posseModel.LatestPosseEventName != null)
            {
                ObjectivesScrollView.ResetPosition();
                int previousParticipation = posseModel.GetPosseEventPoints(posseModel.LatestPosseEventName);
                if ( previousParticipation > 0)
                {
                    Vector3 newObjectiveCenterPosition = Vector3.zero;
                    newObjectiveCenterPosition.x = Mathf.Min(0, -currentObjective.transform.localPosition.x - currentObjective.Train.transform.localPosition.x + (PosseEventObjectiveWidth / 2));
                    ObjectivesScrollView.MoveRelative(newObjectiveCenterPosition);
                }
            }
        }
    }

    /// <summary>
    /// Two layouts. A running event shows the timer, send button, rewards and a train filled from
    /// the model. A stopped event shows the start button, the reward banner and a teaser header
    /// chosen by the latest event's raid site.
    /// </summary>
    protected void CreateDailyEventDialog()
    {
        DailyEventModel eventModel = GameManager.instance.playerModel.DailyEventModel;
        if (eventModel.Running)
        {
            DailyEventStarted.gameObject.SetActive(true);
            DailyEventTimer.SetActive(true);
            DailyEventStartedSendButton.SetActive(true);
            DailyRewardContainer.SetActive(true);
            DailyEventEnded.gameObject.SetActive(false);
            this.CreateDailyEventTrain();
            SetDailyEventRewards();
            this.SetEventHandler(ClickableSendTrain, OnSendTrain);
            PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
            PlayerModel player = GameManager.instance.playerModel;
            // Bonus posse points show only with a posse, a current posse event and CanContribute,
            // meaning the player joined before that event started or is in their first posse.
            if (posseModel != null && player != null && player.CurrentPosseEventModel != null && CanContribute())
            {
                IconBonusPoints.enabled = true;
                TopicBonusPoints.enabled = true;
                nextPosseEvent = GameManager.instance.gameEconomyData.PosseEventData.GetNextEvent(posseModel.TimeStamp);
            }
            else
            {
                IconBonusPoints.enabled = false;
                TopicBonusPoints.enabled = false;
            }
        }
        else
        {
            DailyRewardContainer.SetActive(false);
            DailyEventStartedSendButton.SetActive(false);
            DailyEventStarted.gameObject.SetActive(false);
            DailyEventEnded.gameObject.SetActive(true);
            SetRewardBannerText();
            this.SetEventHandler(ClickableStartEvent, OnStartEvent);
            long utc = GameManager.instance.UtcTimeStamp;
            // The raid site of the latest event by UTC time picks which teaser header is shown.
            RaidSiteType raidSiteType =  GameManager.instance.gameEconomyData.PosseEventData.GetLatestEvent(utc).RaidSiteType;

            if (raidSiteType == RaidSiteType.CattleBattle)
            {
                EventTeaserTopCattle.SetActive(true);
                EventTeaserTopGoldrush.SetActive(false);
            }
            else
            {
                EventTeaserTopCattle.SetActive(false);
                EventTeaserTopGoldrush.SetActive(true);
            }
            PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
            PlayerModel player = GameManager.instance.playerModel;
            if (posseModel != null && player != null && player.CurrentPosseEventModel != null && CanContribute())
            {
                PossePointsAvailble.SetActive(true);
                PossePointsUnavailable.SetActive(false);
            }
            else
            {
                PossePointsAvailble.SetActive(false);
                PossePointsUnavailable.SetActive(true);
                // The posse start teaser and its countdown appear only for players in a posse.
                // UpdateDailyEvents fills the time from nextPosseEvent.
                if (posseModel != null)
                {
                    PosseEventStartTeaser.enabled = true;
                    PosseEventStartTeaserTime.enabled = true;
                    PosseEventStartTeaser.text = LocalizationManager.GetText("LOC_POSSE_EVENT_STARTING_IN");
                    nextPosseEvent = GameManager.instance.gameEconomyData.PosseEventData.GetNextEvent(posseModel.TimeStamp);
                }
                else
                {
                    PosseEventStartTeaser.enabled = false;
                    PosseEventStartTeaserTime.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// The ExtraDraw booster switches the pack description from the two-draw text to the three-draw
    /// text.
    /// </summary>
    private void SetRewardBannerText()
    {
        if (GameManager.instance.playerModel.HasBooster(BoosterType.ExtraDraw))
            RewardPackTopic.text = LocalizationManager.GetText("LOC_DAILY_EVENT_PACK_DRAW_THREE");
        else
            RewardPackTopic.text = LocalizationManager.GetText("LOC_DAILY_EVENT_PACK_DRAW_TWO");
    }

    /// <summary>
    /// Three states: while the group manager is loading, details and timers are hidden and the
    /// method returns, and OnPosseLoaded rebuilds later; in a posse, the timer and details are
    /// shown; without a posse, only the join advert is shown.
    /// </summary>
    protected void CreatePosseEventDialog()
    {
        ClaimBadge.SetActive(false);
        PosseLoading.gameObject.SetActive(GameManager.instance.GroupManager.Loading);
        PosseEventTabLabel.text = LocalizationManager.GetText("LOC_POSSE_EVENT");
        isAllContributors = false;
        // Refreshes the tab 2 badge each time the posse view is built.
        SetPosseEventNotification();

        if ( GameManager.instance.GroupManager.Loading )
        {
            joinPosseInstance.SetActive(false);
            PosseEventDetails.gameObject.SetActive(false);
            PosseEventTimerTopic.gameObject.SetActive(false);
            PosseEventTimeLabel.gameObject.SetActive(false);
            return;
        }
        
        PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
        if (posseModel != null)
        {
            joinPosseInstance.SetActive(false);
            PosseEventTimerTopic.gameObject.SetActive(true);
            PosseEventTimeLabel.gameObject.SetActive(true);
            ClickableBack.gameObject.SetActive(false);
            ClickableClose.gameObject.SetActive(true);
            PosseEventTimer.SetActive(true);
            PosseEventDetails.SetActive(true);
            ObjectivesScrollView.gameObject.SetActive(true);
            // The all-contributors view points the shared drag area at its own scroll view, so it
            // is pointed back to the objectives here.
            ScrollArea.scrollView = ObjectivesScrollView;
            SetEventHandler(ClickableAllContributors, OnAllContributorsClick);

            // Headers, contributors and objectives are built only when the posse has a latest
            // event name. Without one, the details area stays empty.
            if (posseModel.LatestPosseEventName != null)
            {
                PosseEventDetails.gameObject.SetActive(true);
                SetEventDetailHeaders();
                this.CreateTopContributors();
                this.CreatePosseEventObjectives();
            }
        }
        else
        {
            PosseEventDetails.gameObject.SetActive(false);
            PosseEventTimerTopic.gameObject.SetActive(false);
            PosseEventTimeLabel.gameObject.SetActive(false);

            joinPosseInstance.SetActive(true);
        }
    }

    protected void OnAllContributorsClick(GUIEventTarget target, string eventType)
    {
        this.CreateAllContributorsView();
    }

    /// <summary>
    /// Switches tab 1 into the full contributor list: Back replaces Close, and the timer, details
    /// and objectives are hidden. Rows are placed at start y - PosseScoreYOffset * i, so with an
    /// offset of 54 the third row sits 108 below the first. Callers that rebuild the list clear the
    /// old rows first, as OnPosseChange does with CleanUpAllContributors.
    /// </summary>
    private void CreateAllContributorsView()
    {
        isAllContributors = true;
        ClickableBack.gameObject.SetActive(true);
        ClickableClose.gameObject.SetActive(false);
        DisableNotifications(Tab1Notification);
        PosseEventTabLabel.text = LocalizationManager.GetText("LOC_POSSE_EVENT_ALL_CONTRIBUTORS");
        PosseEventTimer.SetActive(false);
        PosseEventDetails.SetActive(false);
        ObjectivesScrollView.gameObject.SetActive(false);
        ScrollArea.scrollView = ContributorsScrollView;

        PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
        if (posseModel != null)
        {
            PosseEventInfo eventInfo = GetLatestPosseEvent();
            // With no latest event the stamp stays 0, so any member with a positive join time
            // counts as joining after it.
            long eventStampTime = 0;
            if (eventInfo != null)
            {
                eventStampTime = eventInfo.StartTime;
            }

            PlayerModel currentPlayer = GameManager.instance.playerModel;
            List<PosseMemberInfo> contributors = GetTopContributors(posseModel.MaxMembers);
            int contributorCount = contributors == null ? 0 : contributors.Count;

            ContributorsScrollView.ResetPosition();
            for (int i = 0; i < contributorCount; ++i)
            {
                GameObject go = Helpers.InstantiateToParent(ContributorLinePrefab, ContributorsScrollView.gameObject);
                go.transform.localPosition = new Vector3(0, PosseEventContribStartPosition.transform.localPosition.y - PosseScoreYOffset * i, this.CarsStartPosition.transform.localPosition.z);
                HighScoreLine contributor = go.GetComponent<HighScoreLine>();
                string noob = string.Empty;
                // Members who joined after the latest event started are tagged with the newcomer
                // text, unless the viewing player is in their first posse.
                if (contributors[i].JoinTimeStamp > eventStampTime && !currentPlayer.IsInFirstPosse)
                {
                    noob = LocalizationManager.GetText("LOC_POSSE_NOOB");
                }
                // Passes rank i + 1, the member's level, points, name and id, and whether the
                // member id equals the player's hashed id.
                contributor.SetValues(contributors[i].Level, i + 1, contributors[i].LatestPosseEventPoints, contributors[i].Name, contributors[i].MemberId, this, false, contributors[i].MemberId == currentPlayer.HashedId, true, false, string.Empty, noob);
                contributor.UsePosseScoreIcon();
            }
            ContributorsScrollView.ResetPosition();
        }

    }

    /// <summary>
    /// While the player can contribute to a current event, the headers read started and ending-in.
    /// Otherwise they read ended and starting-in, nextPosseEvent is refreshed, and ClaimBadge is
    /// shown when any objective of the latest event is claimable, using the same count as
    /// SetPosseEventNotification.
    /// </summary>
    private void SetEventDetailHeaders()
    {
        PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
        PlayerModel player = GameManager.instance.playerModel;
        if (player != null && posseModel != null)
        {
            PosseEventModel postEvent = player.CurrentPosseEventModel;
            if (postEvent != null && CanContribute())
            {
                PosseEventTopic.text = LocalizationManager.GetText("LOC_POSSE_EVENT_STARTED_TOPIC");
                PosseEventTimerTopic.text = LocalizationManager.GetText("LOC_EVENT_ENDING_IN");
            }
            else
            {
                PosseEventTopic.text = LocalizationManager.GetText("LOC_POSSE_EVENT_ENDED_TOPIC");
                PosseEventTimerTopic.text = LocalizationManager.GetText("LOC_POSSE_EVENT_STARTING_IN");
                nextPosseEvent = GameManager.instance.gameEconomyData.PosseEventData.GetNextEvent(posseModel.TimeStamp);
                int eventsCanBeClaimed = 0;
                PosseEventInfo postEvent1 = GetLatestPosseEvent();
                List<PosseEventObjective> objectives = GetPosseEventObjectiveData(postEvent1);
                int objectiveCount = objectives == null ? 0 : objectives.Count;
                for (int i = 0; i < objectiveCount; ++i)
                {
                    if (CanPlayerClaimReward(objectives[i]))
                    {
                        eventsCanBeClaimed++;
                    }
                }
                if (eventsCanBeClaimed > 0)
                {
                    ClaimBadge.SetActive(true);
                }
                else
                {
                    ClaimBadge.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Only the "ended" change plays the end animation, and only while the popup is visible on the
    /// daily tab. The args are expected to be the reward dictionary DoEndAnim reads.
    /// </summary>
    private void OnEventChange(BaseModel.ModelObject m, string changed, object args)
    {
        if (changed == "ended" && this.gameObject.activeSelf && this.CurrentTab == 0)
        {
            Dictionary<string, object> rewards = (Dictionary<string, object>)args;
            this.StartCoroutine(this.DoEndAnim(rewards));
        }
    }

    /// <summary>
    /// A posse event start rebuilds the posse view. Point and membership changes rebuild whichever
    /// view tab 1 currently shows, the full contributor list or the objectives. All other change
    /// names are ignored.
    /// </summary>
    private void OnPosseChange(BaseModel.GroupModelBase m, string changed, object args)
    {
        if (changed == "PosseEventStarted")
        {
            if (this.gameObject.activeSelf && this.CurrentTab == 1)
            {
                this.CleanUp();
                this.CreatePosseEventDialog();
            }
        }
        else if (changed == "PossePoints" ||
            changed == "PosseMemberLeft" ||
            changed == "PosseMemberJoined" ||
            changed == "PosseBanned" ||
            changed == "PosseInviteAccepted" ||
            changed == "PosseMemberLevel")
        {
            if (this.gameObject.activeSelf && this.CurrentTab == 1)
            {
                if (isAllContributors)
                {
                    this.CleanUpAllContributors();
                    this.CreateAllContributorsView();
                }
                else
                {
                    this.CleanUp();
                    this.CreatePosseEventDialog();
                }
            }
        }
    }

    /// <summary>
    /// Posse event end or replacement rebuilds tab 1 directly. Tab 0 goes through ActivateTab so
    /// that texts, teasers and bonus visibility are recomputed too.
    /// </summary>
    private void OnPlayerChange(BaseModel.ModelObject m, string changed, object args)
    {
        if (changed == "posse_event_end" ||
            changed == "current_posse_event")
        {
            if (this.gameObject.activeSelf && this.CurrentTab == 1)
            {
                this.CleanUp();
                this.CreatePosseEventDialog();
            }
            if (this.gameObject.activeSelf && this.CurrentTab == 0)
            {
                ActivateTab(CurrentTab);
            }

        }

    }

	/// <summary>
	/// Reads "basePoints", "extraPoints" and "rewardPack" from the rewards, and uses zeros and
	/// false when rewards is null. Posse points fly from the bonus icon to the HUD events button
	/// only while the player can contribute, and extra points fly one second later with the bonus
	/// text. The pack animation runs when one was won. After two more frames the popup closes.
	/// </summary>
	protected IEnumerator DoEndAnim(Dictionary<string, object> rewards)
	{
		GameManager gm = GameManager.instance;
		TownHUD hud = MapManager.instance.hud;

        int basePoints = rewards != null ? (int)rewards["basePoints"] : 0;
        int extraPoints = rewards != null ? (int)rewards["extraPoints"] : 0;
        bool gotRewardPack = rewards != null ? (bool)rewards["rewardPack"] : false;
        if (basePoints > 0 && gm.playerModel.CurrentPosseEventModel != null && CanContribute())
        {
            CollectAnim anim = hud.CreateCollectAnim(RewardType.PossePoints);
            Vector3 startPos = CameraController.GetScreenPosition(this.gameObject.GetComponentInChildren<Camera>(), this.IconBonusPoints.transform.position);
            Vector3 endPos = CameraController.GetScreenPosition(hud.hudCamera, hud.EventsButton.transform.position);
            anim.StartAnimation(startPos, endPos, basePoints, RewardType.PossePoints, 1);

            if (extraPoints > 0)
            {
                yield return new WaitForSeconds(1);
                anim = hud.CreateCollectAnim(RewardType.PossePoints);
                startPos = CameraController.GetScreenPosition(this.gameObject.GetComponentInChildren<Camera>(), this.IconBonusPoints.transform.position);
                endPos = CameraController.GetScreenPosition(hud.hudCamera, hud.EventsButton.transform.position);
                string text = LocalizationManager.GetText("LOC_DAILY_EVENT_BONUS_TIME", Helpers.FormatNumber(extraPoints));
                anim.StartAnimation(startPos, endPos, text, RewardType.PossePoints, 1);
            }
        }

        if (gotRewardPack)
        {
            AnimatePack(this.DailyEventRewardPackIcon.gameObject, this.RewardZoomTime);
        }
		yield return null;
        yield return null;
        
        this.Close();
	}

    /// <summary>
    /// Hides the ended view, waits half a second, then shows the started view and header, and after
    /// one more second builds the train car by car. Each wait is followed by a tab check, so
    /// switching tabs stops the sequence.
    /// </summary>
    protected IEnumerator DoDailyEventStartAnimation()
    {
        DailyEventEnded.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        if (this.CurrentTab != 0)
        {
            yield break;
        }
        DailyEventStarted.SetActive(true);
        SetDailyEventRewards();
        StartCoroutine(this.FadeInStartedHeaderText());
        yield return new WaitForSeconds(1f);
        if (this.CurrentTab != 0)
        {
            yield break;
        }
        yield return StartCoroutine(this.CreateDailyEventTrainDelayed());
    }

    private IEnumerator ShowDailyRewardsDelayed()
    {
        DailyRewardContainer.SetActive(true);
        DailyEventStartedSendButton.SetActive(true);
        yield return null;
    }

    /// <summary>
    /// Same row layout as CreateDailyEventTrain, but one car appears every 0.15 seconds and every
    /// car shows 0 filled, where the instant builder passes the stored livestock. Each car checks
    /// CurrentTab first, so a tab switch leaves a partial train for the next CleanUp.
    /// </summary>
    private IEnumerator CreateDailyEventTrainDelayed()
    {
        PlayerModel player = GameManager.instance.playerModel;
        DailyEventModel eventModel = player.DailyEventModel;
        RaidSiteType currentRaidSiteType = eventModel.RaidSiteType;
        DailyEventRewardLevelData levelData = GameManager.instance.gameEconomyData.
            GetDailyEventRewardData(currentRaidSiteType).GetLevelData(eventModel.EventLevel);

        int cowCars = levelData.CowWagons;
        int horseCars = levelData.HorseWagons;
        int maxCowsPerCar = levelData.CowAmountPerWagon;
        int maxHorsesPerCar = levelData.HorseAmountPerWagon;
        int carsTotal = cowCars + horseCars;

        float yOffset = 0f;
        // The + 1 counts the locomotive. When the whole train fits on one row it is moved down
        // half a row: 2 cow cars, 1 horse car and the locomotive make 4, which fits a limit of 4;
        // one more car and the rows wrap without the shift.
        if (carsTotal + 1 <= this.UIAllowsMaxCarsPerRow)
        {
            yOffset -= this.VerticalOffset * 0.5f;
        }
        int carsPerRow = 0;

        for (int i = 0; i < cowCars; ++i)
        {
            if (this.CurrentTab != 0)
            {
                yield break;
            }
            GameObject go = Helpers.InstantiateToParent(DailyEventTrainCarPrefab, this.StaticPanel.gameObject);
            go.transform.localPosition = new Vector3(this.CarsStartPosition.transform.localPosition.x + this.TrainCarOffset * carsPerRow, this.CarsStartPosition.transform.localPosition.y + yOffset, this.CarsStartPosition.transform.localPosition.z);
            TrainCar car = go.GetComponent<TrainCar>();
            car.SetValues(maxCowsPerCar, 0, levelData.CowWagonRewardType, levelData.CowWagonRewardAmount, LivestockType.Cow);
            carsPerRow++;
            // After the last slot in a row, the next car starts a new row one VerticalOffset
            // lower.
            if (carsPerRow >= UIAllowsMaxCarsPerRow)
            {
                yOffset -= this.VerticalOffset;
                carsPerRow = 0;
            }
            yield return new WaitForSeconds(0.15f);
        }
        for (int i = 0; i < horseCars; ++i)
        {
            if (this.CurrentTab != 0)
            {
                yield break;
            }
            GameObject go = Helpers.InstantiateToParent(DailyEventTrainCarPrefab, this.StaticPanel.gameObject);
            go.transform.localPosition = new Vector3(this.CarsStartPosition.transform.localPosition.x + this.TrainCarOffset * carsPerRow, this.CarsStartPosition.transform.localPosition.y + yOffset, this.CarsStartPosition.transform.localPosition.z);
            TrainCar car = go.GetComponent<TrainCar>();
            car.SetValues(maxHorsesPerCar, 0, levelData.HorseWagonRewardType, levelData.HorseWagonRewardAmount, LivestockType.Horse);
            carsPerRow++;
            if (carsPerRow >= UIAllowsMaxCarsPerRow)
            {
                yOffset -= this.VerticalOffset;
                carsPerRow = 0;
            }
            yield return new WaitForSeconds(0.15f);
        }
        if (this.CurrentTab != 0)
        {
            yield break;
        }
        // The locomotive goes in the slot after the last car, which is the first slot of a new row
        // when the last row just filled.
        AddDailyEventLocomotive(ref carsPerRow, ref yOffset);
    }

    private IEnumerator FadeInStartedHeaderText()
    {
        DailyEventTimer.SetActive(true);
        DailyRewardContainer.SetActive(true);
        DailyEventStartedSendButton.SetActive(true);
        PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
        PlayerModel playerModel = GameManager.instance.playerModel;
        if (posseModel != null && playerModel != null && playerModel.CurrentPosseEventModel != null)
        {
            IconBonusPoints.enabled = true;
            TopicBonusPoints.enabled = true;
        }
        else
        {
            IconBonusPoints.enabled = false;
            TopicBonusPoints.enabled = false;
        }
        yield return null;
    }

    /// <summary>
    /// Builds the train at once, using the livestock stored in the model. Cow cars come first, then
    /// horse cars, then the locomotive, all sharing one carsPerRow and yOffset so the rows continue
    /// across the types.
    /// </summary>
    protected void CreateDailyEventTrain()
    {
        PlayerModel player = GameManager.instance.playerModel;
        DailyEventModel eventModel = player.DailyEventModel;
        RaidSiteType currentRaidSiteType = eventModel.RaidSiteType;
        DailyEventRewardLevelData levelData = GameManager.instance.gameEconomyData.
            GetDailyEventRewardData(currentRaidSiteType).GetLevelData(eventModel.EventLevel);

        int cowCars = levelData.CowWagons;
        int horseCars = levelData.HorseWagons;
        int maxCowsPerCar = levelData.CowAmountPerWagon;
        int maxHorsesPerCar = levelData.HorseAmountPerWagon;
        int carsTotal = cowCars + horseCars;

        float yOffset = 0f;
        if (carsTotal + 1 <= this.UIAllowsMaxCarsPerRow)
        {
            yOffset -= this.VerticalOffset * 0.5f;
        }

        int carsPerRow = 0;

        CreateDailyEventTrainCars(eventModel, cowCars, maxCowsPerCar, LivestockType.Cow,
                                  levelData.CowWagonRewardType, levelData.CowWagonRewardAmount, ref carsPerRow, ref yOffset);
        CreateDailyEventTrainCars(eventModel, horseCars, maxHorsesPerCar, LivestockType.Horse,
                                  levelData.HorseWagonRewardType, levelData.HorseWagonRewardAmount, ref carsPerRow, ref yOffset);
        AddDailyEventLocomotive(ref carsPerRow, ref yOffset);
    }

    /// <summary>
    /// Fills cars in order from the model's livestock count: each car takes min(max per car,
    /// remaining), floored at 0. For example, 25 cows with 10 per car over 4 cars give 10, 10, 5
    /// and 0. carsPerRow and yOffset are passed by ref so the next call continues the same layout.
    /// </summary>
    private void CreateDailyEventTrainCars(DailyEventModel eventModel, int amountCarsToCreate, int maxTypePerCar,
        LivestockType type, CurrencyType rewardType, int pointsPerCar, ref int carsPerRow, ref float yOffset)
    {
        int livestockLeft = eventModel.GetLivestock(type);
        for (int i = 0; i < amountCarsToCreate; ++i)
        {
            GameObject go = Helpers.InstantiateToParent(DailyEventTrainCarPrefab, this.StaticPanel.gameObject);
            go.transform.localPosition = new Vector3(this.CarsStartPosition.transform.localPosition.x + this.TrainCarOffset * carsPerRow, this.CarsStartPosition.transform.localPosition.y + yOffset, this.CarsStartPosition.transform.localPosition.z);
            TrainCar car = go.GetComponent<TrainCar>();
            car.SetValues(maxTypePerCar, livestockLeft >= maxTypePerCar ? maxTypePerCar : Mathf.Max(livestockLeft, 0), rewardType, pointsPerCar, type);
            livestockLeft -= maxTypePerCar;
            carsPerRow++;
            if (carsPerRow >= UIAllowsMaxCarsPerRow)
            {
                yOffset -= this.VerticalOffset;
                carsPerRow = 0;
            }
        }
    }

    /// <summary>
    /// The locomotive is another instance of the car prefab. Its second flag reflects whether the
    /// player holds enough of the daily event resource.
    /// </summary>
    private void AddDailyEventLocomotive(ref int carsPerRow, ref float yOffset)
    {
        DailyEventModel eventModel = GameManager.instance.playerModel.DailyEventModel;
        GameObject go = Helpers.InstantiateToParent(DailyEventTrainCarPrefab, this.StaticPanel.gameObject);
        go.transform.localPosition = new Vector3(this.CarsStartPosition.transform.localPosition.x + this.TrainCarOffset * carsPerRow, this.CarsStartPosition.transform.localPosition.y + yOffset, this.CarsStartPosition.transform.localPosition.z);
        TrainCar car = go.GetComponent<TrainCar>();
        car.SetLocomotive(true, eventModel.HasPlayerEnoughDailyEventResource());
    }
    /// <summary>
    /// Shows up to three contributors ranked by latest event points. The header receives the actual
    /// count, which can be below three in small posses.
    /// </summary>
    protected void CreateTopContributors()
    {
        PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
        if (posseModel != null)
        {
            List<PosseMemberInfo> contributors = GetTopContributors(3);
            int contributorCount = contributors == null ? 0 : contributors.Count;
            TopicTopContributors.text = LocalizationManager.GetText("LOC_POSSE_EVENT_TOP_CONTRIBUTORS", contributorCount);

            for (int i = 0; i < contributorCount; ++i)
            {
                GameObject go = Helpers.InstantiateToParent(PosseEventContribLinePrefab, PosseEventContributors.gameObject);
                go.transform.localPosition = new Vector3(PosseEventContribStartPosition.transform.localPosition.x, PosseEventContribStartPosition.transform.localPosition.y - ContributorLineOffset * i, this.CarsStartPosition.transform.localPosition.z);
                PosseEventContributorLine contributor = go.GetComponent<PosseEventContributorLine>();
                contributor.SetValues(i + 1, contributors[i].Name, contributors[i].LatestPosseEventPoints);
            }
        }
    }

    /// <summary>
    /// Column 0 holds the posse name; objective i sits at start x + (i + 1) *
    /// PosseEventObjectiveWidth. The caller makes sure a posse model exists, since it is not
    /// checked here.
    /// </summary>
    private void CreatePosseEventObjectives()
    {
        PosseEventInfo postEvent = GetLatestPosseEvent();
        List<PosseEventObjective> objectives = GetPosseEventObjectiveData(postEvent);
        PosseModel currentPosseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
        bool foundPossePointsBadge = false;
        PosseEventObjectiveView lastCreatedObjective = null;
        int totalPossePointsSoFar = currentPosseModel.GetPosseEventPoints(currentPosseModel.LatestPosseEventName);

        GameObject go = Helpers.InstantiateToParent(PosseEventLinePrefab, ObjectivesScrollView.gameObject);
        go.transform.localPosition = new Vector3(PosseEventObjectivesStartPosition.transform.localPosition.x, PosseEventObjectivesStartPosition.transform.localPosition.y, PosseEventObjectivesStartPosition.transform.localPosition.z);
        PosseEventObjectiveView posseName = go.GetComponent<PosseEventObjectiveView>();
        posseName.SetPosseDetails(currentPosseModel.PosseName);
        posseName.SetBackgroundOverlay(GetBackgroundOverlayImageName(0));
        posseName.HideObjectiveDetails();
        lastCreatedObjective = posseName;

        int objectiveCount = objectives == null? 0 : objectives.Count;
        for (int i = 0; i < objectiveCount; ++i)
        {
            go = Helpers.InstantiateToParent(PosseEventLinePrefab, ObjectivesScrollView.gameObject);
            go.transform.localPosition = new Vector3(PosseEventObjectivesStartPosition.transform.localPosition.x + (i + 1) * PosseEventObjectiveWidth, PosseEventObjectivesStartPosition.transform.localPosition.y, PosseEventObjectivesStartPosition.transform.localPosition.z);
            PosseEventObjectiveView objective = go.GetComponent<PosseEventObjectiveView>();
            lastCreatedObjective = objective;
            PosseEventObjective objectiveData = objectives[i];
            // The train marker goes into the first objective whose target is at least the posse's
            // points. With targets 100, 250 and 500 and 180 points it lands in the second column,
            // spanning 100 to 250; exactly 250 would also land there.
            if (totalPossePointsSoFar <= objectiveData.Target && !foundPossePointsBadge)
            {
                currentObjective = objective;
                int previousObjectiveTarget = i == 0 ? 0 : objectives[i - 1].Target;
                objective.SetTrainPosition(previousObjectiveTarget, objectiveData.Target, totalPossePointsSoFar);
                foundPossePointsBadge = true;
                objective.SetPointsBadgePosition(previousObjectiveTarget, objectiveData.Target, totalPossePointsSoFar);
            }

            objective.SetValues(objectiveData.Target, objectiveData.Tier, objectiveData.RewardPack);
            objective.SetBackgroundOverlay(GetBackgroundOverlayImageName(i + 1));

            // State priority: claimable, then already claimed, then unobtainable. An objective
            // matching none keeps the prefab's default look.
            if (CanPlayerClaimReward(objectiveData))
            {
                objective.SetClaimable();
            }
            else if (PlayerAlreadyRewared(objectiveData))
            {
                objective.SetRewardClaimed();
            }
            else if (ObjectiveUnobtainable(objectiveData))
            {
                objective.SetUnavailable();
            }
        }

        // Points past the last target put the marker in the last column, spanning from the
        // previous target (0 with a single objective) to the last one. currentObjective is not
        // updated in this case.
        if (!foundPossePointsBadge && objectiveCount > 0 && totalPossePointsSoFar > objectives[objectiveCount - 1].Target)
        {
            int previousObjectiveTarget = objectiveCount > 1 ? objectives[objectiveCount - 2].Target : 0;
            lastCreatedObjective.SetTrainPosition(previousObjectiveTarget, objectives[objectiveCount - 1].Target, totalPossePointsSoFar);
            foundPossePointsBadge = true;
            lastCreatedObjective.SetPointsBadgePosition(previousObjectiveTarget, objectives[objectiveCount - 1].Target, totalPossePointsSoFar);
        }
    }

    /// <summary>
    /// Always false while the player has a current posse event. With no posse, no record of the
    /// latest event, or no participation in it, the result is true. Otherwise the objective is
    /// unobtainable only when the posse's points fall short of its target.
    /// </summary>
    public static bool ObjectiveUnobtainable(PosseEventObjective objective)
    {
        PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
        if (posseModel != null)
        {
            PlayerModel player = GameManager.instance.playerModel;
            PosseEventModel postEvent = player.CurrentPosseEventModel;
            if (postEvent != null)
            {
                return false;
            }
            postEvent = player.GetPosseEvent(posseModel.LatestPosseEventName);
            if (postEvent == null || !postEvent.Participated)
            {
                return true;
            }
            int possePoints = posseModel.GetPosseEventPoints(posseModel.LatestPosseEventName);
            return possePoints < objective.Target;
        }
        return true;
    }

    /// <summary>
    /// Claimable only if the player is in a posse, has a record of its latest event, joined before
    /// that event started (or is in their first posse), participated, the posse reached the target
    /// and the tier is still unclaimed.
    /// </summary>
    public static bool CanPlayerClaimReward(PosseEventObjective objective)
    {
        PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
        if (posseModel != null)
        {
            PlayerModel player = GameManager.instance.playerModel;
            PosseEventModel postEvent = player.GetPosseEvent(posseModel.LatestPosseEventName);
            if (postEvent == null)
            {
                return false;
            }
            if (!CanContributeToLatestEvent())
            {
                return false;
            }
            int possePoints = posseModel.GetPosseEventPoints(posseModel.LatestPosseEventName);
            return (possePoints >= objective.Target && !postEvent.IsRewardClaimedForTier(objective.Tier) && postEvent.Participated);
        }
        return false;
    }

    /// <summary>
    /// True only when the player's record of the latest posse event marks this objective's tier as
    /// claimed. Without a posse or a record, the result is false.
    /// </summary>
    private bool PlayerAlreadyRewared(PosseEventObjective objective)
    {
        PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
        if (posseModel != null)
        {
            PlayerModel player = GameManager.instance.playerModel;
            PosseEventModel postEvent = player.GetPosseEvent(posseModel.LatestPosseEventName);
            if (postEvent == null)
            {
                return false;
            }
            return postEvent.IsRewardClaimedForTier(objective.Tier);
        }
        return false;
    }

    /// <summary>
    /// Runs every frame while open. Tab 2 has no per-frame work.
    /// </summary>
    void Update()
    {
        if (isOpen)
        {
            if (CurrentTab == 0)
            {
                UpdateDailyEvents();
            }
            else if (CurrentTab == 1)
            {
                UpdatePosseEvents();
            }
        }
    }

    /// <summary>
    /// With the daily event running, it shows the departure countdown from TimeAvailable in
    /// milliseconds and swaps the reward sprites between the normal and black-and-white atlases by
    /// resource sufficiency. Otherwise it counts down to nextPosseEvent on the posse model's clock,
    /// with an empty label when there is none.
    /// </summary>
    private void UpdateDailyEvents()
    {
        PlayerModel player = GameManager.instance.playerModel;
        if (player != null && player.DailyEventModel.Running)
        {
            DailyEventDepartureTimeLabel.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(player.DailyEventModel.TimeAvailable));

            if (player.DailyEventModel.HasPlayerEnoughDailyEventResource())
            {
                ChangeAtlasInChildren(DailyRewardContainer, TownManager.instance.townView.hud.UncompressedNormalAtlas);
            }
            else
            {
                ChangeAtlasInChildren(DailyRewardContainer, TownManager.instance.townView.hud.UncompressedBlackAndWhiteAtlas);
            }
        }
        else
        {
            PlayerModel playerModel = GameManager.instance.playerModel;
            PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
            if (playerModel != null && posseModel != null)
            {
                if (nextPosseEvent != null)
                {
                    PosseEventStartTeaserTime.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(nextPosseEvent.StartTime - posseModel.TimeStamp));
                }
                else
                {
                    PosseEventStartTeaserTime.text = string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Counts down to the current event's end while the player can contribute, otherwise to the
    /// next event's start. When neither applies, the topic label is blanked and the time label
    /// keeps its old text.
    /// </summary>
    private void UpdatePosseEvents()
    {
        PlayerModel player = GameManager.instance.playerModel;
        PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
        if (player != null && posseModel != null)
        {
            PosseEventModel postEvent = player.CurrentPosseEventModel;
            if (postEvent != null && CanContribute())
            {
                PosseEventTimeLabel.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(postEvent.EndTime - posseModel.TimeStamp));
            }
            else if (nextPosseEvent != null)
            {
                PosseEventTimeLabel.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(nextPosseEvent.StartTime - posseModel.TimeStamp));
            }
            else
            {
                PosseEventTimerTopic.text = string.Empty;
            }
        }
    }

	/// <summary>
	/// True when the player is a listed member who joined strictly before the current posse event
	/// started, or is in their first posse. Equal timestamps count as too late.
	/// </summary>
	private static bool CanContribute()
	{
		PlayerModel player = GameManager.instance.playerModel;
        PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
        if (player != null && posseModel != null)
        {
            PosseMemberInfo playerInfo = posseModel.GetMember(player.HashedId);
            PosseEventModel postEvent = player.CurrentPosseEventModel;
            if (playerInfo != null && postEvent != null)
            {
                if (playerInfo.JoinTimeStamp < postEvent.StartTime || player.IsInFirstPosse)
                {
                    return true;
                }
            }
        }

		return false;
	}

    /// <summary>
    /// Same membership rule as CanContribute, but measured against the start of the latest event
    /// found by name in the economy data rather than the player's current event.
    /// </summary>
    private static bool CanContributeToLatestEvent()
    {
        PlayerModel player = GameManager.instance.playerModel;
        PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
        if (player != null && posseModel != null)
        {
            PosseMemberInfo playerInfo = posseModel.GetMember(player.HashedId);
            PosseEventInfo postEventInfo = GetLatestPosseEvent();
            if (playerInfo != null && postEventInfo != null)
            {
                if (playerInfo.JoinTimeStamp < postEventInfo.StartTime || player.IsInFirstPosse)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Sets the atlas on each active UISprite below DailyRewardContainer. Inactive children are
    /// skipped because the lookup does not include inactive objects.
    /// </summary>
    private void ChangeAtlasInChildren( GameObject go, UIAtlas atlas)
    {
        UISprite[] sprites = DailyRewardContainer.GetComponentsInChildren<UISprite>();
        int spritesCount = sprites == null ? 0 : sprites.Length;
        for (int i = 0; i < spritesCount; ++i)
        {
            sprites[i].atlas = atlas;
        }
    }

    /// <summary>
    /// Keeps only members in the Normal state and orders them by LatestPosseEventPoints, highest
    /// first. It then returns the first count of them, or all of them when fewer exist: a count of
    /// 3 with 2 eligible members returns 2.
    /// </summary>
    private List<PosseMemberInfo> GetTopContributors(int count)
    {
        PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
        if (posseModel != null)
        {
            List<PosseMemberInfo> list = new List<PosseMemberInfo>();
            for (int i = 0; i < posseModel.PosseMembers.Count; i++)
            {
                if (posseModel.PosseMembers[i].State == PosseMemberState.Normal)
                {
                    list.Add(posseModel.PosseMembers[i]);
                }
            }

            list.CoctailSort(delegate(PosseMemberInfo a, PosseMemberInfo b)
            {
                return b.LatestPosseEventPoints.CompareTo(a.LatestPosseEventPoints);
            });
            return list.GetRange(0, Math.Min(count, list.Count));
        }
        return new List<PosseMemberInfo>();
    }

    /// <summary>
    /// Closing destroys every generated car and row, so each opening rebuilds from current data.
    /// </summary>
    protected override void OnClose()
    {
        CleanUp();
    }

    #endregion

    #region helpers

    /// <summary>
    /// Clears all three kinds of generated content whatever tab is active, so a rebuild never finds
    /// leftovers from another view.
    /// </summary>
    private void CleanUp()
    {
        CleanUpDailyEvents();
        CleanUpPosseEvents();
        CleanUpAllContributors();
    }

    private void CleanUpDailyEvents()
    {
        // Inactive children are included, and the locomotive is removed too because it also
        // carries a TrainCar. Unity's Destroy takes effect at the end of the frame, so new objects
        // built in the same frame briefly coexist with the old ones.
        TrainCar[] trainCars = this.StaticPanel.gameObject.GetComponentsInChildren<TrainCar>(true);
        int trainCarsCount = trainCars == null? 0 : trainCars.Length;
        for (int i = 0; i < trainCarsCount; ++i)
        {
            if (trainCars[i] != null)
            {
                UnityEngine.Object.Destroy(trainCars[i].gameObject);
            }
        }
    }

    /// <summary>
    /// Removes the objective columns, including the posse name column, and the top contributor
    /// lines.
    /// </summary>
    private void CleanUpPosseEvents()
    {
        PosseEventObjectiveView[] PosseEventObjectiveLines = this.ObjectivesScrollView.gameObject.GetComponentsInChildren<PosseEventObjectiveView>(true);
        int objectiveCount = PosseEventObjectiveLines == null ? 0 : PosseEventObjectiveLines.Length;
        for (int i = 0; i < objectiveCount; ++i)
        {
            if (PosseEventObjectiveLines[i] != null)
            {
                UnityEngine.Object.Destroy(PosseEventObjectiveLines[i].gameObject);
            }
        }
        PosseEventContributorLine[] contribLines = this.PosseEventContributors.gameObject.GetComponentsInChildren<PosseEventContributorLine>(true);
        int contribCount = contribLines == null ? 0 : contribLines.Length;
        for (int i = 0; i < contribCount; ++i)
        {
            if (contribLines[i] != null)
            {
                UnityEngine.Object.Destroy(contribLines[i].gameObject);
            }
        }
    }

    private void CleanUpAllContributors()
    {
       HighScoreLine[] contribs = this.ContributorsScrollView.gameObject.GetComponentsInChildren<HighScoreLine>(true);
        int contribCount = contribs == null ? 0 : contribs.Length;
        for (int i = 0; i < contribCount; ++i)
        {
            if (contribs[i] != null)
            {
                UnityEngine.Object.Destroy(contribs[i].gameObject);
            }
        }
    }
    /// <summary>
    /// Resolves the event by the posse's LatestPosseEventName, not by the current time, and returns
    /// null for players without a posse.
    /// </summary>
    public static PosseEventInfo GetLatestPosseEvent()
    {
        GameEconomyData data = GameManager.instance.gameEconomyData;
        PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
        if (posseModel != null)
        {
            return data.PosseEventData.GetEventByName(posseModel.LatestPosseEventName);
        }
        return null;
    }

    /// <summary>
    /// Returns an empty list instead of null when there is no event, so callers can loop without a
    /// check.
    /// </summary>
    public static List<PosseEventObjective> GetPosseEventObjectiveData(PosseEventInfo eventInfo)
    {
        if (eventInfo != null)
        {
            GameEconomyData data = GameManager.instance.gameEconomyData;
            return data.PosseEventRewardData.GetObjectivesByName(eventInfo.Objective);
        }
        return new List<PosseEventObjective>();
    }

    private string GetBackgroundOverlayImageName(int position)
    {
        // Wraps the column position over the order array: position 4 takes index 1, giving
        // "ui_icon_event_scene2".
        int extraPart = ObjectiveBackgroundImageOrder[position % ObjectiveBackgroundImageOrder.Length];
        return "ui_icon_event_scene" + extraPart.ToString();
    }

    /// <summary>
    /// Sets the rewards text based according to Event level and Raid site type
    /// </summary>
    private void SetDailyEventRewards()
    {
        PlayerModel playerModel = GameManager.instance.playerModel;
        if (playerModel != null)
        {
            DailyEventModel eventModel = playerModel.DailyEventModel;
            if (eventModel != null)
            {
                RaidSiteType currentRaidSiteType = eventModel.RaidSiteType;
                DailyEventRewardLevelData levelData = GameManager.instance.gameEconomyData.
                    GetDailyEventRewardData(currentRaidSiteType).GetLevelData(eventModel.EventLevel);
                // Missing level data blanks the pack name and leaves the bonus points text as it
                // was.
                if (levelData != null)
                {
                    DailyEventRewardPackName.text = GameManager.instance.GetDeckName(levelData.DeckName);
                    TopicBonusPoints.text = LocalizationManager.GetText("LOC_DAILY_EVENT_BONUS_POINTS", levelData.PossePoints);
                }
                else
                {
                    DailyEventRewardPackName.text = string.Empty;
                }
            }
        }
        else
        {
            // Without a player model, the name of TrainPack1 is shown.
            DailyEventRewardPackName.text = GameManager.instance.GetDeckName(DeckName.TrainPack1);
        }
    }

    /// <summary>
    /// Flies a copy of the pack icon from the popup to the HUD saloon draw timer after the given
    /// delay. The original icon stays in place.
    /// </summary>
    public void AnimatePack(GameObject pack, float delay)
    {
        GameObject newPack = ReparentObject(pack);
        CollectTweenAnim tween = newPack.AddComponent<CollectTweenAnim>();
        tween.Delay = delay;
        tween.ZoomOnDelay = RewardZoomAmount > 0 ? true : false;
        tween.ZoomOnDelayAmount = RewardZoomAmount;
        tween.Target = MapManager.instance.hud.clickableSaloonDrawTimer.gameObject;
    }

    /// <summary>
    /// Clones the object under the HUD's topmost container at depth 200, and adds a glow at depth
    /// 199 so it draws just beneath. Labels are stripped from the clone. Its position is mapped
    /// from world to screen through the popup camera, then back to world through the HUD camera, so
    /// the clone appears exactly over the original.
    /// </summary>
    private GameObject ReparentObject(GameObject obj)
    {
        Camera fromCam = this.gameObject.GetComponentInChildren<Camera>();
        GameObject go = Helpers.InstantiateToParent(obj, MapManager.instance.hud.TopmostContainer);
        UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
        for (int i = 0; i < widgets.Length; i++)
        {
            widgets[i].depth = 200;
        }
        UILabel[] labels = go.GetComponentsInChildren<UILabel>();
        for (int i = 0; i < labels.Length; i++)
        {
            UnityEngine.Object.Destroy(labels[i].gameObject);
        }
        GameObject effectGo = Helpers.InstantiateToParent(GlowAnimationPrefab, go);
        effectGo.GetComponent<UIWidget>().depth = 199;
        go.transform.position = MapManager.instance.hud.TopmostContainerCamera.ScreenToWorldPoint(fromCam.WorldToScreenPoint(obj.transform.position));

        return go;
    }
    #endregion
}
