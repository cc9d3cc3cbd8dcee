using System.Collections;
using UnityEngine;
using WestModel;
using System;
using System.Collections.Generic;

public class TownHUD : GUIController
{
	public bool attacking { get; protected set; }
	public bool usingMap { get; protected set; }
	public Camera hudCamera;
    public UIPanel hudPanel;
    public GameObject playerInfo;
	public GameObject lootInfo;
	public GameObject coinsMeter;
	public GameObject goodsMeter;
    public GameObject SteelMeter;
    public GameObject diamondsMeter;
	public GameObject campSpaceMeter;
	public GameObject healingMeterContainer;
	public GameObject healingMeter;
    public GameObject PosseButton;
    public GameObject SettingsButton;
    public GameObject HighscoreButton;
	public GameObject EventsButton;
	public GameObject AchievementsButton;
    public GameObject TopRightContainer;    
	public GameObject TopLeftContainer;
	public GameObject MiddleLeftContainer;    
	public GameObject BottomLeftContainer ;
    public GameObject BuildingPanelContainer;    
    public GameObject CollectPanelContainer;
    public GameObject RightContainer;
    public GameObject TopmostContainer;
    public Camera TopmostContainerCamera;
    public GameObject ChatDialogPrefab;
    public BottomMenu BottomMenu;  
    public GameObject ReplayFFButton;
	public GameObject returnButton;
	public UILabel returnButtonText;
	public GameObject attackButton;
	public UILabel attackButtonText;
    public UILabel attackButtonCost;
	public UISprite attackButtonIcon;
	public UILabel topicName;
	public UILabel amountScore;
	public UILabel defenderName;
	public UILabel defenderLevel;
    public UIGrid LootGrid;
    public UILabel amountLootCoins;
    public UILabel amountLootGoods;
    public UILabel amountLootSteel;
    public UILabel amountLootScore;
    public UISprite IconLootSteel;
    public UISprite iconLootCows;
    public UISprite iconLootHorses;
    public UILabel raidSiteAmountLoot;
    public UILabel raidSiteAmountLootScore;
	public UILabel topicObjective;
	public GameObject visitRewards;
	public GameObject normalLoot;
	public GameObject raidSiteLoot;
	public UILabel amountCoins;
	public UILabel amountGoods;
    public UILabel AmountSteel;
    public UILabel amountDiamonds;
	public UILabel amountCampSpace;
	public UILabel amountHealing;
	public UILabel playerLevel;
	public UISprite xpProgress;
	public UISprite barCoins;
	public UISprite barGoods;
    public UISprite BarSteel;
	public UISprite mapIcon;
	public string mapIconHomeName;
	public string mapIconMapName;
	public UILabel labelNotification;
    protected static readonly float notificationFadeInTime = 0.2f;
    protected static readonly float notificationFadeOutTime = 0.4f;
    public UILabel ReplaySpeed;
	public GameObject buildingParent;
	public GameObject collectParent;
	public GameObject mapBuildingParent;
	public GameObject buildingProgress;
	public GameObject buildingMenu;
	public GameObject buildingScoutMenu;
	public GameObject vegetationMenu;
	public GameObject guardPlacementIndicator;
	public GameObject trainingCompleteIndicator;
	public GameObject clickIndicator;
	public GameObject collectCoinsAnim;
	public GameObject collectGoodsAnim;
    public GameObject CollectSteelAnim;
    public GameObject collectDiamondsAnim;
	public GameObject collectTimeAnim;
	public GameObject collectStarAnim;
	public GameObject collectPossePointsAnim;
    public GameObject collectCowAnim;
    public GameObject collectHorseAnim;
	public GameObject collectOreAnim;
	public GameObject collectQuartzAnim;
    public GameObject collectCardMissionAnim;
    public GameObject ExtraCollectPrefab;
    public GameObject TrainPackIndicator;
    public GameObject deployTroopsAnim;
	public GameObject healthBar;
	public GameObject tutorialTap;
	public GameObject placeBuildingButtons;
	public GameObject mapTileMenuDiamond;
	public GameObject MapTileMenuNormalPrefab;
	public GameObject mapTileMenuOwn;
	public GameObject mapScoutMenu;
	public GameObject mapTileMenuUnrevealed;
	public GameObject mapTileMenuTeaser;
	public GameObject MapTileMenuRailroad;
	public GameObject mapFriendlyProductionPopup;
    public GUIEventTarget clickableDiamonds;    
    public GUIEventTarget clickableShop;
    public GUIEventTarget clickableMapToggle;
    public GUIEventTarget clickableReturn;
    public GUIEventTarget clickableSaloonDrawTimer;
    public GUIEventTarget clickableAttack;
    public GUIEventTarget clickableSettings;
    public GUIEventTarget clickableHighScoreList;
    public GUIEventTarget clickableCoins;
    public GUIEventTarget clickableGoods;
    public GUIEventTarget clickableSteel;
    public GUIEventTarget clickableXP;
    public GUIEventTarget clickableBattleCardManagement;
    public GUIEventTarget clickableTownCardManagement;
    public GUIEventTarget ClickableEvents;
    public GUIEventTarget ClickableAchievements;
    public GUIEventTarget clickablePosseManagement;
    public GUIEventTarget clickableWantedLevel;
    public GUIEventTarget clickableReplayFF;
	public GUIEventTarget clicableSpecialOffer;
    public Fort fort;
    public FortAbilityInfo fortAbilityInfo;
    public CourthouseUpgradeComplete courthouseUpgradeComplete;
    public SaloonUpgradeComplete saloonUpgradeComplete;
    public Shop shop;
    public DiamondShop diamondShop;
    public Confirmation confirmation;
    public Confirmation serverMessage;
    public Confirmation inactivityMessage;
    public RaidResultUI raidResult;
    public CardReward CardReward;
    public TutorialDialog tutorialDialog;
    public RecruitChoose recruitChoose;
    public InputDialog inputDialog;
    public GameObject raidUnitButtons;
    public GameObject raidButtonsPlaceHolder;
    public GameObject raidDeployMeterPlaceHolder;
    public GameObject SpecialOfferHolder;
    public SpecialOffer SpecialOfferScript;
	public TroopManagement troopManagement;
    public TroopRecoverySpeedup troopRecoverySpeedup;
    public TroopRecoverySingle troopRecoverySingle;
    public SettingsMenu settingsMenu;
    public PosseManagement posseManagement;
    public HighScoreList highScoreList;
    public BattleLogSlider battleLogSlider;
    public BattleLogPopup battleLogPopup;
    public BattleLogPopupPVE battleLogPopupPVE;
	public FriendlyProduction friendlyProduction;
    public ReplayComplete replayComplete;
    public ReplayFrame ReplayFrame;
    public ReplayTimer ReplayTimer;
    public ConvertResources VegetationRemovePopup;
    public PosseEvent PosseEventDialog;
	public Achievements Achievements;
	public EventStartPopup EventStartPopup;
	public EventEndPopup EventEndPopup;
	public FBInviteDialog FBInviteDialog;
	public FBInvitationReward FBInvitationReward;
	public PurchaseSuccessful PurchaseSuccessful;
    public RepositionMenu RepositionMenu;
    public UINews News;
    public UINewsItem NewsItem;
    public ChatDialog ChatDialog;
    public GuardInfo unitInfo;
	public GuardInfo unitUpgradeConfirm;
	public BuildingInfo buildingInfo;
	public BuildingInfo buildingUpgradeConfirm;
	public BuildingInfo saloonInfo;
	public BuildingInfo saloonUpgradeConfirm;
	public BuildingInfo courthouseUpgradeConfirm;
	public CardInfo cardInfo;
	public BuyResources buyResources;
	public GameObject newsIndicator;
	public GameObject collectCoinsIndicator;
	public GameObject collectGoodsIndicator;
	public GameObject CollectSteelIndicator;
	public GameObject collectWagonCoinsIndicator;
	public GameObject collectWagonGoodsIndicator;
	public GameObject collectVideoWagonIndicator;
	public GameObject upgradeIndicator;
	public GameObject recruitIndicator;
	public GameObject abilityIndicator;
	public GameObject guardUpgradeableIndicator;
	public GameObject guardTrainedIndicator;
    public BattleTimer battleTimer;
    public DeployCountdownTimer deployCountdownTimer;
    public Newspaper Newspaper;
    public VideoWagonUI VideoWagon;
    public GameObject RecruitCardPrefab;
    public UIAtlas CompressedNormalAtlas;
    public UIAtlas CompressedBlackAndWhiteAtlas;
    public UIAtlas UncompressedNormalAtlas;
    public UIAtlas UncompressedBlackAndWhiteAtlas;
    public UIAtlas SaloonNormalAtlas;
    public UIAtlas SaloonBlackAndWhiteAtlas;
    public UIAtlas ShopNormalAtlas;
    public UIAtlas ShopBlackAndWhiteAtlas;
    public UIAtlas Saloon2NormalAtlas;
    public UIAtlas Saloon2BlackAndWhiteAtlas;
	public UIAtlas GoldRushNormalAtlas;
	public UIAtlas SaloonTeaserAtlas;
	public UIAtlas Saloon2TeaserAtlas;
    public Color[] RarityColors;
    public float ManagementSaloonScrollTime = 1f;
    public bool PendingXp;

    [SerializeField]
    private NewEventNotification shopNotification;
    [SerializeField]
    private NewEventNotification cardBattleNotification;
    [SerializeField]
    private NewEventNotification cardTownNotification;
    [SerializeField]
    private NewEventNotification mapNotification;
    [SerializeField]
    private NewEventNotification helpNotification;
    [SerializeField]
    private NewEventNotification eventNotification;
    [SerializeField]
    private NewEventNotification achievementNotification;

	//icons
	public string HitPointsIconName;
	public string GoodsCapasityIconName;
	public string CoinsCapasityIconName;
    public string SteelCapasityIconName;
	public string GoodsProductionRateIconName;
	public string CoinsProductionRateIconName;
    public string SteelProductionRateIconName;
	public string HousingSpaceIconName;
	public string DefenceRangeIconName;
	public string RecoveryMultiplierIconName;
	public string MapAreasOpenIconName;
	public string ExperienceIconName;

	protected PlayerModel playerModel;
    protected TownModel townModel;
    private float xpValue;
	protected float coinsValue;
    protected float coinsSpeed;
	protected float goodsValue;
    protected float goodsSpeed;
    protected double diamondsValue;
    protected double diamondsSpeed;
    protected float steelValue;
    protected float steelSpeed;
	protected float scoreValue;
    protected float scoreSpeed;
    protected bool visiting;
    protected bool visitingPlayer;
    protected bool scouting;
    protected bool inReplay;
    public bool ScrollingBG { get; protected set; }
    private float scrollTroopManagementBGTarget = 0f;
    private float scrollTroopManagementBGStart = 0f;
    private float scrollRecruitChooseBGTarget = 0f;
    private float scrollRecruitChooseBGStart = 0f;
    private float scrollStartTime = 0f;
    public bool IsInMotion { get { return ScrollingBG || troopManagement.MergeInProgress; } }
    protected BuildingMenu buildingMenuInstance;
    protected BuildingScoutMenu buildingScoutMenuInstance;
    protected VegetationMenu vegetationMenuInstance;
	protected float partySpeed;
    protected BuildingModel saloon;
    public RaidUnitButtons raidUnitButtonsInstance;
    public GameObject DeploymentPointBar;

	protected float notificationShownTime;
	protected float notificationDuration;

    protected float timeScale = 1f;

    private RecruitCard mergeEffectCard;
    
    protected override void Start()
	{
        timeScale = 1f;

        if(GameManager.instance == null)
        {
            Application.LoadLevel("Startup");
            return;
        }

		base.Start();

        GameManager.instance.OnOrientationChange += HandleOnOrientationChange;
        SignalRClient.instance.OnServerMessage += HandleOnServerMessage;
        GameManager.instance.playerModel.Blackboard.BlackboardChanged += HandleBlackboardChanged;

        if (GameManager.instance != null)
        {
            GameManager g = GameManager.instance;
            playerModel = g.playerModel;
            playerModel.Changed += OnPlayerChange;
            townModel = g.townModel;
            townModel.Changed += OnTownChange;
			inReplay = g.modelManager.VisitMode == BaseModel.VisitMode.Replay;
			visiting = g.modelManager.VisitMode != BaseModel.VisitMode.None;
			visitingPlayer = g.modelManager.VisitMode == BaseModel.VisitMode.Visit;
			scouting = g.modelManager.VisitMode == BaseModel.VisitMode.ScoutPVE || g.modelManager.VisitMode == BaseModel.VisitMode.ScoutPVP;
			attacking = g.modelManager.VisitMode == BaseModel.VisitMode.PVE || g.modelManager.VisitMode == BaseModel.VisitMode.PVP;
			if (attacking) {
                townModel.Player.Changed += OnPlayerChange;
            }

            SetUsingMap(false); // Also disables HUD stuff when map is active
            playerInfo.SetActive(!visiting);
			lootInfo.SetActive(visiting);
			visitRewards.SetActive(scouting);
			normalLoot.SetActive(scouting && g.visitTile.TileType != MapTileType.RaidSite);
			raidSiteLoot.SetActive(scouting && g.visitTile.TileType == MapTileType.RaidSite);
			attackButton.SetActive(scouting);

			if (scouting) {
				if (g.visitTile.TileType == MapTileType.PlayerOpponent) {
					topicObjective.text = LocalizationManager.GetText("LOC_DESTROY_THE_OIL_REFINERY");
				} else if (g.visitTile.TileType == MapTileType.Farm) {
					topicObjective.text = LocalizationManager.GetText("LOC_DESTROY_THE_FARM");
				} else if (g.visitTile.TileType == MapTileType.Prospector) {
					topicObjective.text = LocalizationManager.GetText("LOC_DESTROY_THE_CABIN");
				}

                CurrencyModel playerCurrency = g.playerModel.GetCurrency(g.visitTile.GetAttackCurrency());
				int attackCost = g.visitTile.GetAttackCost();
				attackButtonCost.text = Helpers.FormatNumber(attackCost);

				if (attackCost > playerCurrency.Value) {
                    attackButtonCost.color = MapManager.instance.mapView.CurrencyAlertColor;
				}
				
				if (playerCurrency.Type == CurrencyType.Steel) 
				{
					attackButtonIcon.spriteName = "ui_icon_steel";
					attackButtonIcon.MakePixelPerfect();
				}
			}

            if (!visiting)
            {
                var chatDialogGo = Helpers.InstantiateToParent(ChatDialogPrefab, RightContainer);
                ChatDialog = chatDialogGo.GetComponent<ChatDialog>();
                ChatDialog.Close(true);
            }
            
			UpdateHUD();
			SetRaidSiteLevelAndName();
			if (attacking) {
				InvokeRepeating("SendVerifyRaidCommand", 5, 5);
			}

            HideNotification();
            clickableSaloonDrawTimer.gameObject.SetActive(g.modelManager.VisitMode == BaseModel.VisitMode.None);
            clickableBattleCardManagement.gameObject.SetActive(g.modelManager.VisitMode == BaseModel.VisitMode.None);
            clickableTownCardManagement.gameObject.SetActive(g.modelManager.VisitMode == BaseModel.VisitMode.None);
        }

        ReplayFrame.gameObject.SetActive(false);
		clickableShop.gameObject.SetActive(!visiting);		
		returnButton.SetActive(attacking);
		clickableMapToggle.gameObject.SetActive(!attacking);
		returnButtonText.text = LocalizationManager.GetText("LOC_END_BATTLE");
		coinsMeter.SetActive(!attacking);
		goodsMeter.SetActive(!attacking);		
		SteelMeter.SetActive(!attacking && playerModel.IsCurrencyUnlocked(CurrencyType.Steel));
        diamondsMeter.SetActive(!attacking);
		SpecialOfferHolder.SetActive(!attacking && SpecialOffer.IsOfferAvailable() && !TutorialLogic.instance.Running && !visiting);
		campSpaceMeter.SetActive(!attacking);
		healingMeterContainer.SetActive(!attacking);
        UpdateHealingMeterPosition();		
		SettingsButton.SetActive(!attacking && !scouting && !visiting);
		HighscoreButton.SetActive(!attacking && !scouting && !visiting);
		AchievementsButton.SetActive(!attacking && !scouting && !visiting);
        ReplayFFButton.SetActive(inReplay);
        ReplayTimer.SetEnabled(inReplay);
        battleTimer.SetEnabled(attacking, townModel);
        DeploymentPointBar.SetActive(attacking);
        if (attacking || scouting) {
            raidUnitButtonsInstance.SetActive(true);            
        }
        else {
            raidUnitButtonsInstance.SetActive(false);
        }

		if (playerModel != null) {
			if (GameManager.instance != null) {
                GameManager gm = GameManager.instance;
				coinsValue = playerModel.Coins.Value - gm.PendingCoins.GetTotal();
				goodsValue = playerModel.Goods.Value - gm.PendingGoods.GetTotal();
                steelValue = playerModel.Steel.Value - gm.PendingSteel.GetTotal();
                diamondsValue = playerModel.Diamonds.Value - gm.PendingDiamonds.GetTotal();
				scoreValue = playerModel.Score - gm.PendingStars.GetTotal();
			}
			amountCoins.text = Helpers.FormatNumber((int)coinsValue);
			amountGoods.text = Helpers.FormatNumber((int)goodsValue);
            AmountSteel.text = Helpers.FormatNumber((int)steelValue);
            amountDiamonds.text = Helpers.FormatNumber((int)diamondsValue);
			amountScore.text = Helpers.FormatNumber((int)scoreValue);
			amountCampSpace.text = LocalizationManager.GetText("LOC_TM_HOUSINGSPACE", playerModel.Troops.Cards.Count, playerModel.GetHousingSpace());
			int healing = playerModel.Troops.GetTroopsHealingAmount();
			amountHealing.text = Helpers.FormatNumber(healing);
			healingMeter.SetActive(healing > 0);

			Vector3 coinsBarScale = barCoins.transform.localScale;
			coinsBarScale.x = Mathf.Min(coinsValue / playerModel.Coins.Max, 1);
			barCoins.transform.localScale = coinsBarScale;
			
			Vector3 goodsBarScale = barGoods.transform.localScale;
			goodsBarScale.x = Mathf.Min(goodsValue / playerModel.Goods.Max, 1);
			barGoods.transform.localScale = goodsBarScale;
			
			Vector3 SteelBarScale = BarSteel.transform.localScale;
			SteelBarScale.x = Mathf.Min(steelValue / playerModel.Steel.Max, 1);
			BarSteel.transform.localScale = SteelBarScale;
		}

		if (attacking) {
			SetEventHandler(clickableReturn, OnClickReturn);
		}

		if (scouting) {
			SetEventHandler(clickableDiamonds, OnClickShopDiamond);
			SetEventHandler(clickableAttack, OnClickAttack);
			SetEventHandler(clickableMapToggle, OnClickReturn);

			GameObject scoutMenu = Helpers.InstantiateToParent(buildingScoutMenu, buildingParent);
			buildingScoutMenuInstance = scoutMenu.GetComponent<BuildingScoutMenu>();
		} else if (visitingPlayer) {
			SetEventHandler(clickableDiamonds, OnClickShopDiamond);
			SetEventHandler(clickableMapToggle, OnClickReturn);
		} else if (inReplay) {
			SetEventHandler(clickableMapToggle, OnClickReturn);
			SetEventHandler(clickableReplayFF, OnClickReplayFF);

			coinsMeter.SetActive(false);
			goodsMeter.SetActive(false);			
			SteelMeter.SetActive(false);
			campSpaceMeter.SetActive(false);
			healingMeterContainer.SetActive(false);
			diamondsMeter.SetActive(false);
			playerInfo.SetActive(false);
			lootInfo.SetActive(false);
			
			ReplayFrame.gameObject.SetActive(true);
            ReplayFrame.SetSize();
		} else {
			SetEventHandler(clickableDiamonds, OnClickShopDiamond);
            SetEventHandler(clicableSpecialOffer, OnClickSpecialOffer);
			SetEventHandler(clickableShop, OnClickShop);
			SetEventHandler(clickableMapToggle, OnClickMap);
            SetEventHandler(clickableSaloonDrawTimer, OnClickSaloonDrawTimer);
			SetEventHandler(clickableSettings, OnClickSettings);
            SetEventHandler(clickablePosseManagement, OnClickPosseManagement);
            SetEventHandler(clickableHighScoreList, OnHighScoreList);
			SetEventHandler(clickableCoins, OnClickCoins);
			SetEventHandler(clickableGoods, OnClickGoods);
			SetEventHandler(clickableSteel, OnClickSteel);
			SetEventHandler(clickableXP, OnClickXP);
			SetEventHandler(clickableWantedLevel, OnClickWantedLevel);
			SetEventHandler(clickableBattleCardManagement, OnClickBattleCardManagement);
			SetEventHandler(clickableTownCardManagement, OnClickTownCardManagement);
			SetEventHandler(ClickableEvents, OnClickEvents);
			SetEventHandler(healingMeter.GetComponent<Clickable>(), OnClickHealingMeter);
			SetEventHandler(campSpaceMeter.GetComponent<Clickable>(), OnClickCampSpaceMeter);
			SetEventHandler(ClickableAchievements, OnClickAchievements);

			GameObject buildingMenuGo = Helpers.InstantiateToParent(buildingMenu, buildingParent);
			buildingMenuInstance = buildingMenuGo.GetComponent<BuildingMenu>();
			buildingMenuGo = Helpers.InstantiateToParent(vegetationMenu, buildingParent);
			vegetationMenuInstance = buildingMenuGo.GetComponent<VegetationMenu>();
		}

        if (GameManager.instance.modelManager.State == DrillModelManagerState.Normal)
        {
            StartCoroutine(LoadNewsPaper());
        }
        UpdateXP(true);
        Open(false);
	}

    private void HandleBlackboardChanged(BlackboardEntryType changedType, string keyChanged)
    {
        UpdateAchievementNotificationAmount();
    }

    private void HandleOnOrientationChange(ScreenOrientation changed, object args)
    {
        if(ReplayFrame != null)
        {
            ReplayFrame.SetSize();
        }
    }

	public void SetUsingMap(bool usingMap) {
		this.usingMap = usingMap;
		clickableShop.gameObject.SetActive(!usingMap);
		clickableMapToggle.gameObject.SetActive(true);
        mapBuildingParent.SetActive(usingMap);
		buildingParent.SetActive(!usingMap);

        if(GameManager.instance.playerModel.HasNewRaidResults && !usingMap)
        {
            SetMapNotification(GameManager.instance.playerModel.GetUnseenRaidResultCount());
        }
        else
        {
            SetMapNotification(0);
        }

		if (usingMap) {
            battleLogSlider.gameObject.SetActive(usingMap);
            mapIcon.spriteName = mapIconHomeName;
            if (GameManager.instance.playerModel.HasNewRaidResults)
            {               
                battleLogSlider.Open();
            }
            else
            {                
                battleLogSlider.Shrink();
            }

            if (GameManager.instance.CurrentRaidResultData != null)
            {
                battleLogSlider.Open();
                TownManager.instance.townView.hud.battleLogPopup.Open(GameManager.instance.CurrentRaidResultData, Vector3.zero);
            }
        }
        else
        {
            battleLogSlider.Shrink();
            mapIcon.spriteName = mapIconMapName;
            battleLogSlider.gameObject.SetActive(usingMap);
        }
	}

    public Color GetRarityColor(int rank)
    {
        if(RarityColors != null && RarityColors.Length >= rank)
        {
            return RarityColors[rank - 1];
        }
        return Color.white;
    }

    public void SetShopNotification(int amount)
    {
        shopNotification.SetAmount(amount);
    }

    public void SetMapNotification(int amount)
    {
        mapNotification.SetAmount(amount);
    }

    public void SetHelpNotification(int amount)
    {
        helpNotification.SetAmount(amount);
        if(settingsMenu != null)
        {
            settingsMenu.SetHelpNotification(amount);
        }
    }

    public void UpdateAchievementNotificationAmount()
    {
        if (GameManager.instance.playerModel.AchievementManager != null)
        {
            achievementNotification.SetAmount(GameManager.instance.playerModel.AchievementManager.GetClaimCount());
        }
    }

    public void UpdateEventNotificationAmount()
    {
        int amount = 0;
        // Events
        DailyEventModel dailyEventModel = GameManager.instance.playerModel.DailyEventModel;
        if (dailyEventModel != null && dailyEventModel.HasPlayerEnoughDailyEventResource())
        {
            amount++;
        }

        // Posse
        var posseEvent = PosseEvent.GetLatestPosseEvent();
        List<PosseEventObjective> objectives = PosseEvent.GetPosseEventObjectiveData(posseEvent);
        if (objectives != null)
        {
            int objCount = objectives.Count;
            for (int i = 0; i < objCount; i++)
            {
                if (PosseEvent.CanPlayerClaimReward(objectives[i]))
                {
                    amount++;
                }
            }
        }

        eventNotification.SetAmount(amount);
    }

    public void SetCardBattleNotification(int amount)
    {
        cardBattleNotification.SetAmount(amount);
    }

    public void SetCardTownNotification(int amount)
    {
        cardTownNotification.SetAmount(amount);
    }

    public void ShowInactivityDisconnect()
    {
        string message = LocalizationManager.GetText("LOC_USER_INACTIVE_TEXT");
        string header = LocalizationManager.GetText("LOC_USER_INACTIVE_TITLE");

        inactivityMessage.SetContent(header, message, string.Empty, string.Empty);
        inactivityMessage.SetListeners(delegate(GUIEventTarget t, string e)
        {
            GameManager.instance.disconnectFromServer = true;

        }, null);

        inactivityMessage.Open(true);
    }

    private void HandleOnServerMessage(string message, string type)
    {
        if(type == "disconnect")
        {
            string header = LocalizationManager.GetText("LOC_SERVER_DISCONNECTED");

            serverMessage.SetContent(header, 
                LocalizationManager.GetText(message), string.Empty, string.Empty);
            serverMessage.SetListeners(delegate(GUIEventTarget t, string e)
            {
                GameManager.instance.disconnectFromServer = true;
                
            }, null);

            serverMessage.Open(true);
        }

        if(type == "warning")
        {
            string header = LocalizationManager.GetText("LOC_SERVER_NOTIFICATION");

            serverMessage.SetContent(header, 
                LocalizationManager.GetText(message), string.Empty, string.Empty);
            serverMessage.SetListeners(null, null);
            serverMessage.Open(true);
        }
    }

    private void OnDestroy()
    {
        if(GameManager.instance != null)
        {
            GameManager.instance.OnOrientationChange -= HandleOnOrientationChange;
        }

        if(SignalRClient.instance != null)
        {
            SignalRClient.instance.OnServerMessage -= HandleOnServerMessage;
        }

        if (playerModel != null)
        {
            playerModel.Changed -= OnPlayerChange;
            if (playerModel.Blackboard != null)
            {
                playerModel.Blackboard.BlackboardChanged -= HandleBlackboardChanged;
            }
        }
        if (townModel != null) 
		{
            townModel.Changed -= OnTownChange;
			if (attacking) 
			{
                townModel.Player.Changed -= OnPlayerChange;
            }
        }
    }

	private void Update()
	{
		if (coinsSpeed != 0) 
		{
            int targetValue = Mathf.Max(playerModel.Coins.Value - GameManager.instance.PendingCoins.GetTotal(), 0);
			if (coinsSpeed > 0) {
				coinsValue = Mathf.Min(coinsValue + coinsSpeed * Time.deltaTime, targetValue);
			} else {
				coinsValue = Mathf.Max(coinsValue + coinsSpeed * Time.deltaTime, targetValue);
			}
			if (coinsValue == targetValue) {
				coinsSpeed = 0;
			}
			Vector3 coinsBarScale = barCoins.transform.localScale;
			coinsBarScale.x = Mathf.Min(coinsValue / playerModel.Coins.Max, 1);
			barCoins.transform.localScale = coinsBarScale;
			amountCoins.text = Helpers.FormatNumber((int)coinsValue);
		}

		if (goodsSpeed != 0) 
		{
            int targetValue = Mathf.Max(playerModel.Goods.Value - GameManager.instance.PendingGoods.GetTotal(), 0);
			if (goodsSpeed > 0) {
				goodsValue = Mathf.Min(goodsValue + goodsSpeed * Time.deltaTime, targetValue);
			} else {
				goodsValue = Mathf.Max(goodsValue + goodsSpeed * Time.deltaTime, targetValue);
			}
			if (goodsValue == targetValue) {
				goodsSpeed = 0;
			}

			Vector3 goodsBarScale = barGoods.transform.localScale;
			goodsBarScale.x = Mathf.Min(goodsValue / playerModel.Goods.Max, 1);
			barGoods.transform.localScale = goodsBarScale;
			amountGoods.text = Helpers.FormatNumber((int)goodsValue);
		}

        if (steelSpeed != 0) 
        {
            int targetValue = Mathf.Max(playerModel.Steel.Value - GameManager.instance.PendingSteel.GetTotal(), 0);
            if (steelSpeed > 0) {
                steelValue = Mathf.Min(steelValue + steelSpeed * Time.deltaTime, targetValue);
            } else {
                steelValue = Mathf.Max(steelValue + steelSpeed * Time.deltaTime, targetValue);
            }
            if (steelValue == targetValue) {
                steelSpeed = 0;
            }
            Vector3 SteelBarScale = BarSteel.transform.localScale;
            SteelBarScale.x = Mathf.Min(steelValue / playerModel.Steel.Max, 1);
            BarSteel.transform.localScale = SteelBarScale;
            AmountSteel.text = Helpers.FormatNumber((int)steelValue);
        }

        if (diamondsSpeed != 0) 
        {
			int targetValue = Mathf.Max(playerModel.Diamonds.Value - GameManager.instance.PendingDiamonds.GetTotal(), 0);
			if (diamondsSpeed > 0) {
				diamondsValue = Math.Min(diamondsValue + diamondsSpeed * Time.deltaTime, targetValue);
			} else {
				diamondsValue = Math.Max(diamondsValue + diamondsSpeed * Time.deltaTime, targetValue);
			}
			if (diamondsValue == targetValue) {
				diamondsSpeed = 0;
			}
			amountDiamonds.text = Helpers.FormatNumber((int)diamondsValue);
		}

        if (scoreSpeed != 0) 
        {
			int targetValue = Mathf.Max(playerModel.Score - GameManager.instance.PendingStars.GetTotal(), 0);
			if (scoreSpeed > 0) {
				scoreValue = Mathf.Min(scoreValue + scoreSpeed * Time.deltaTime, targetValue);
			} else {
				scoreValue = Mathf.Max(scoreValue + scoreSpeed * Time.deltaTime, targetValue);
			}
			if (scoreValue == targetValue) {
				scoreSpeed = 0;
			}
			amountScore.text = Helpers.FormatNumber((int)scoreValue);
		}

		if (notificationDuration > 0) {
			UpdateNotification();
		}

		UpdateXP(false);
	}

	public HealthBar CreateHealthBar()
	{
		GameObject healthBarGO = Helpers.InstantiateToParent(healthBar, buildingParent);
		return healthBarGO.GetComponent<HealthBar>();
	}

	public GuardPlacement CreateGuardPlacement()
	{
		GameObject go = Helpers.InstantiateToParent(guardPlacementIndicator, buildingParent);
		return go.GetComponent<GuardPlacement>();
	}

	public ClickIndicator CreateClickIndicator()
	{
		GameObject go = Helpers.InstantiateToParent(clickIndicator, buildingParent);
		return go.GetComponent<ClickIndicator>();
	}

	public TrainingComplete CreateTrainingComplete()
	{
		GameObject go = Helpers.InstantiateToParent(trainingCompleteIndicator, buildingParent);
		return go.GetComponent<TrainingComplete>();
	}

	public BuildingProgress CreateBuildingProgressHUD()
	{
		GameObject go = Helpers.InstantiateToParent(buildingProgress, buildingParent);
		return go.GetComponent<BuildingProgress>();
	}

	public MapTileMenu CreateMapTileMenuDiamond()
	{
		GameObject go = Helpers.InstantiateToParent(mapTileMenuDiamond, mapBuildingParent);
		return go.GetComponent<MapTileMenu>();
	}

	public MapTileMenu CreateMapTileMenuNormal()
	{
		GameObject go = Helpers.InstantiateToParent(MapTileMenuNormalPrefab, mapBuildingParent);
		return go.GetComponent<MapTileMenu>();
	}

	public MapTileMenu CreateMapTileMenuOwn()
	{
		GameObject go = Helpers.InstantiateToParent(mapTileMenuOwn, mapBuildingParent);
		return go.GetComponent<MapTileMenu>();
	}

	public MapScoutMenu CreateMapScoutMenu()
	{
		GameObject go = Helpers.InstantiateToParent(mapScoutMenu, mapBuildingParent);
        SetArrowParentCamera(go);
        return go.GetComponent<MapScoutMenu>();
	}

	public MapTileMenuUnrevealed CreateMapTileMenuUnrevealed()
	{
		GameObject go = Helpers.InstantiateToParent(mapTileMenuUnrevealed, mapBuildingParent);
		return go.GetComponent<MapTileMenuUnrevealed>();
	}

	public MapTileMenuTeaser CreateMapTileMenuTeaser()
	{
		GameObject go = Helpers.InstantiateToParent(mapTileMenuTeaser, mapBuildingParent);
		return go.GetComponent<MapTileMenuTeaser>();
	}

	public MapTileMenuRailroad CreateMapTileMenuRailroad()
	{
		GameObject go = Helpers.InstantiateToParent(MapTileMenuRailroad, mapBuildingParent);
		return go.GetComponent<MapTileMenuRailroad>();
	}

	public MapFriendlyProductionPopup CreateFriendlyProductionPopup()
	{
		GameObject go = Helpers.InstantiateToParent(mapFriendlyProductionPopup, mapBuildingParent);
		return go.GetComponent<MapFriendlyProductionPopup>();
	}

	public BuildingMenu GetBuildingMenuHUD()
	{
		return buildingMenuInstance;
	}

	public BuildingScoutMenu GetBuildingScoutMenuHUD()
	{
		return buildingScoutMenuInstance;
	}

	public VegetationMenu GetVegetationMenuHUD()
	{
		return vegetationMenuInstance;
	}

    public ConvertResources GetVegetationRemovePopup()
    {
        return VegetationRemovePopup;
    }

    public NewsIndicator CreateNewsIndicator(BuildingView building) {
		return CreateBuildingIndicator(newsIndicator, building) as NewsIndicator;
	}

	public CollectIndicator CreateCollectIndicator(BuildingView building) {
		if (building.model.Producer.Type == CurrencyType.Coins) {
			return CreateBuildingIndicator(collectCoinsIndicator, building) as CollectIndicator;
        } else if (building.model.Producer.Type == CurrencyType.Goods) {
			return CreateBuildingIndicator(collectGoodsIndicator, building) as CollectIndicator;
        } else if (building.model.Producer.Type == CurrencyType.Steel) {
            return CreateBuildingIndicator(CollectSteelIndicator, building) as CollectIndicator;
        } else {
			return null;
		}
	}

	public WagonIndicator CreateWagonCollectIndicator(CurrencyWagonView wagon) {
		if (wagon.type == CurrencyType.Coins) {
			return CreateWagonIndicator(collectWagonCoinsIndicator, wagon);
		} else if (wagon.type == CurrencyType.Goods) {
			return CreateWagonIndicator(collectWagonGoodsIndicator, wagon);
		} else {
			return null;
		}
	}

	public WagonIndicator CreateVideoWagonCollectIndicator(VideoWagonView wagon)
	{
		return CreateWagonIndicator(collectVideoWagonIndicator, wagon);
	}

	public UpgradeIndicator CreateUpgradeIndicator(BuildingView building) {
		return CreateBuildingIndicator(upgradeIndicator, building) as UpgradeIndicator;
	}

	public UpgradeIndicator CreateCooldownIndicator(GameObject parent) {
		GameObject go = Helpers.InstantiateToParent(upgradeIndicator, parent);
		return go.GetComponent<UpgradeIndicator>();
	}

	public GuardTrainedIndicator CreateGuardTrainedIndicator(BuildingView building) {
		return CreateBuildingIndicator(guardTrainedIndicator, building) as GuardTrainedIndicator;
	}

	public RecruitIndicator CreateRecruitIndicator(BuildingView building) {
		return CreateBuildingIndicator(recruitIndicator, building) as RecruitIndicator;
	}

	public AbilityIndicator CreateAbilityIndicator(BuildingView building) {
		return CreateBuildingIndicator(abilityIndicator, building) as AbilityIndicator;
	}

	public GuardUpgradeableIndicator CreateGuardUpgradeableIndicator(BuildingView building) {
		return CreateBuildingIndicator(guardUpgradeableIndicator, building) as GuardUpgradeableIndicator;
	}

	protected BuildingIndicator CreateBuildingIndicator(GameObject prefab, BuildingView building) {
		GameObject go = Helpers.InstantiateToParent(prefab, buildingParent);
        SetArrowParentCamera(go);
        BuildingIndicator indicator = go.GetComponent<BuildingIndicator>();
		indicator.Building = building;
		return indicator;
	}

	protected WagonIndicator CreateWagonIndicator(GameObject prefab, WagonView wagon) {
		GameObject go = Helpers.InstantiateToParent(prefab, buildingParent);
		WagonIndicator indicator = go.GetComponent<WagonIndicator>();
		indicator.Wagon = wagon;
		return indicator;
	}

	public CollectAnim CreateCollectAnim(RewardType rewardType)
	{
		GameObject prefab = null;
		if(rewardType == RewardType.Coins)
			prefab = collectCoinsAnim;

		if(rewardType == RewardType.Goods)
			prefab = collectGoodsAnim;

        if (rewardType == RewardType.Steel)
            prefab = CollectSteelAnim;

		if(rewardType == RewardType.Diamonds)
			prefab = collectDiamondsAnim;

		if(rewardType == RewardType.RecruitTime)
			prefab = collectTimeAnim;

		if(rewardType == RewardType.Star)
			prefab = collectStarAnim;

		if(rewardType == RewardType.PossePoints)
			prefab = collectPossePointsAnim;

		if(rewardType == RewardType.Cow) {
            GameEconomyData gameEconomyData = GameManager.instance.gameEconomyData;
            long serverTimestamp = GameManager.instance.UtcTimeStamp;
            RaidSiteType latestEventType = gameEconomyData.PosseEventData.GetLatestEvent(serverTimestamp).RaidSiteType;
            if (latestEventType == RaidSiteType.CattleBattle) {
                prefab = collectCowAnim;
            }
            else {
                prefab = collectOreAnim;
            }
		}

		if(rewardType == RewardType.Horse) {
            GameEconomyData gameEconomyData = GameManager.instance.gameEconomyData;
            long serverTimestamp = GameManager.instance.UtcTimeStamp;
            RaidSiteType latestEventType = gameEconomyData.PosseEventData.GetLatestEvent(serverTimestamp).RaidSiteType;
            if (latestEventType == RaidSiteType.CattleBattle) {
                prefab = collectHorseAnim;
            }
            else {
                prefab = collectQuartzAnim;
            }
		}

		GameObject go = Helpers.InstantiateToParent(prefab, collectParent);
		return go.GetComponent<CollectAnim>();
	}

    public CardCollectAnim CreateCardMissionCollectAnim() {
        GameObject go = Helpers.InstantiateToParent(collectCardMissionAnim, collectParent);
        return go.GetComponent<CardCollectAnim>();
     }

	public DeployAnim CreateDeployAnim()
	{
		GameObject go = Helpers.InstantiateToParent(deployTroopsAnim, collectParent);
		return go.GetComponent<DeployAnim>();
	}

	public Vector3 GetScreenPosition(Vector3 worldPosition) {
		Vector3 screenPosition = hudCamera.WorldToScreenPoint(worldPosition);
		screenPosition.y -= Screen.height;
		screenPosition /= Helpers.GetPixelRatio();
		screenPosition.z = 0;
		return screenPosition;
	}
    
    protected void SetArrowParentCamera(GameObject hudObject) {
        TutorialArrowParent arrowParent = hudObject.GetComponentInChildren<TutorialArrowParent>();
        if (arrowParent != null) {
            arrowParent.Camera = GetComponentInChildren<Camera>();
        }
    }

	public UIPosition CreateTutorialArrow() {
		GameObject go = Helpers.InstantiateToParent(tutorialTap, buildingParent);
		return go.GetComponent<UIPosition>();
	}

	public PlaceBuildingButtons CreatePlaceBuildingButtons()
	{
        GameObject go = Helpers.InstantiateToParent(placeBuildingButtons, buildingParent);
        SetArrowParentCamera(go);
        PlaceBuildingButtons buildingButtons = go.GetComponent<PlaceBuildingButtons>();        
        if (TutorialLogic.instance.Running) {
            buildingButtons.cancelButton.SetActive(false);
        }
        return buildingButtons;
	}

	public void SetNotification(string key, float time = 4) {
		string text = LocalizationManager.GetText(key);
		SetNotificationText(text, time);
	}
    
    public void SetNotificationText(string text, float time = 4, bool fade = true) {
        //Same notification is already shown
        if (labelNotification.gameObject.activeSelf && text == labelNotification.text)
        {
            notificationDuration = time;
            //Snap to full visibility
            notificationShownTime = notificationFadeInTime;
        }
        else if (!fade)
        {
            if (!labelNotification.gameObject.activeSelf)
            {
                labelNotification.gameObject.SetActive(true);
            }
            labelNotification.text = text;
            notificationDuration = time;
            //Skip fade-in and snap to full visibility
            notificationShownTime = notificationFadeInTime;
        }else{
            labelNotification.gameObject.SetActive(true);
            labelNotification.text = text;
            notificationDuration = time;
            notificationShownTime = 0;
        }
	}

    public void StartMergeEffect(string cardId)
    {
        GameObject go = Helpers.InstantiateToParent(RecruitCardPrefab, troopManagement.CenterOffSet);
        mergeEffectCard = go.GetComponent<RecruitCard>();
        mergeEffectCard.SetType(cardId);
        mergeEffectCard.SetDepth(100);
        mergeEffectCard.SetBackface(false);

        StartCoroutine(CRMergeEffect());
	}

    private IEnumerator CRMergeEffect()
    {
        CardData cardData = GameManager.instance.gameEconomyData.GetCardData(mergeEffectCard.CardId);
        CardData combineCardData = GameManager.instance.playerModel.Troops.GetCombinedCard(cardData);

        mergeEffectCard.gameObject.transform.localScale = troopManagement.CardParent.transform.localScale;
        mergeEffectCard.gameObject.transform.position = troopManagement.GetCardPosition(mergeEffectCard.CardId);
        mergeEffectCard.gameObject.transform.rotation = troopManagement.GetCardRotation(mergeEffectCard.CardId);

        TweenScale.Begin(mergeEffectCard.gameObject, 0.7f, Vector3.one);
        TweenRotation.Begin(mergeEffectCard.gameObject, 0.7f, Quaternion.identity);
        TweenPosition.Begin(mergeEffectCard.gameObject, 0.7f, Vector3.zero);

        yield return new WaitForSeconds(0.7f);

        mergeEffectCard.StartMergeEffect(cardData.Rank);

        yield return new WaitForSeconds(0.66f);
        TweenPosition.Begin(mergeEffectCard.gameObject, 0.05f, new Vector3(-5, -5, 0));    
        yield return new WaitForSeconds(0.05f);
        TweenPosition.Begin(mergeEffectCard.gameObject, 0.05f, new Vector3(0, 0, 0));
        yield return new WaitForSeconds(0.373f);
        TweenPosition.Begin(mergeEffectCard.gameObject, 0.05f, new Vector3(5, -5, 0));
        yield return new WaitForSeconds(0.05f);
        TweenPosition.Begin(mergeEffectCard.gameObject, 0.05f, new Vector3(0, 0, 0));
        yield return new WaitForSeconds(0.197f);
        TweenPosition.Begin(mergeEffectCard.gameObject, 0.05f, new Vector3(5, 5, 0));
        yield return new WaitForSeconds(0.05f);
        TweenPosition.Begin(mergeEffectCard.gameObject, 0.05f, new Vector3(0, 0, 0));
        yield return new WaitForSeconds(0.12f);        
        TweenPosition.Begin(mergeEffectCard.gameObject, 0.05f, new Vector3(-5, 5, 0));
        yield return new WaitForSeconds(0.05f);
        TweenPosition.Begin(mergeEffectCard.gameObject, 0.05f, new Vector3(0, 0, 0));

        mergeEffectCard.SetType(combineCardData.Id);
        mergeEffectCard.SetDepth(100);
        mergeEffectCard.SetBackface(false);
        
        yield return new WaitForSeconds(0.5f);

        TweenScale.Begin(mergeEffectCard.gameObject, 0.7f, troopManagement.CardParent.transform.localScale);
        TweenRotation.Begin(mergeEffectCard.gameObject, 0.7f, troopManagement.GetCardRotation(combineCardData.Id));
        TweenPosition.Begin(mergeEffectCard.gameObject, 0.7f, troopManagement.CenterOffSet.transform.InverseTransformPoint(troopManagement.GetCardPosition(combineCardData.Id)));

        yield return new WaitForSeconds(0.7f);
        Destroy(mergeEffectCard.gameObject);
        mergeEffectCard = null;
		troopManagement.MergeInProgress = false;
		troopManagement.UpdateAmounts();
    }

	public void HideNotification() {
		labelNotification.gameObject.SetActive(false);
	}

    protected void UpdateNotification()
    {
        if (notificationShownTime < notificationFadeInTime)
        {
            labelNotification.color = new Color(1, 1, 1, notificationShownTime / notificationFadeInTime);
        }
        else if (notificationShownTime < notificationFadeInTime + notificationDuration)
        {
            labelNotification.color = Color.white;
        }
        else if (notificationShownTime < notificationFadeInTime + notificationDuration + notificationFadeOutTime)
        {
            labelNotification.color = new Color(1, 1, 1, 1 - (notificationShownTime - notificationDuration - notificationFadeInTime) / notificationFadeOutTime);
        }
        else
        {
            HideNotification();
            notificationDuration = 0;
        }
        notificationShownTime += Time.deltaTime;
    }

	public void UpdateXP(bool immediate)
	{
        if (GameManager.instance == null || GameManager.instance.playerModel == null || GameManager.instance.gameEconomyData == null) {
            return;
        }
        
        PlayerModel player = GameManager.instance.playerModel;

        if(immediate || ((!PendingXp && player.BuildingUpgradePendingId == 0) && (int)xpValue != player.Xp))
        {
			playerLevel.text = player.Level.ToString();

            if (immediate)
            {
                xpValue = player.Xp;
            }
            else if (player.Xp > xpValue)
            {
                xpValue = Mathf.Min(player.Xp, xpValue + (player.Xp - xpValue) * Time.deltaTime);
            }
            else if (player.Xp < xpValue)
            {
                xpValue = Mathf.Max(player.Xp, xpValue + (player.Xp - xpValue) * Time.deltaTime);
            }

			float amount = xpValue / GameManager.instance.gameEconomyData.GetPLayerLevelData(GameManager.instance.playerModel.Level).NextLevelXP;
            xpProgress.fillAmount = amount;
		}
	}

	public void OnPlayerChange(BaseModel.ModelObject m, string changed, object args)
	{
        UpdateHUD();

		if (changed == "troops") {
			UpdateTroopAmounts();
		} else if (changed == "posse_event_start" || changed == "posse_event_end") {
            StartCoroutine(ShowDelayedEventPopup(1));
        }
	}

    public IEnumerator ShowDelayedEventPopup(float delay)
    {
        yield return new WaitForSeconds(delay);
        GameManager.instance.GroupManager.TryShowEventPops();
    }

	public void OnTownChange(BaseModel.ModelObject m, string changed, object args)
	{	
		if(changed == "RaidComplete") {
            battleTimer.StopUpdate();
            if (TutorialLogic.instance != null) {
                TutorialLogic.instance.HideArrow();
            }
			StartCoroutine(EndRaid());
		}

		if(changed == "building") {
			UpdateTroopAmounts();
		}

        if (changed == "courthouselevel") {
            SteelMeter.SetActive(playerModel.IsCurrencyUnlocked(CurrencyType.Steel));
            UpdateHUD();
        }
	}

	public void UpdateTroopAmounts()
	{
        if (playerModel.MergeAllowed)
        {
            SetCardBattleNotification(playerModel.Troops.GetCombineCardBattleAmount());
            SetCardTownNotification(playerModel.Troops.GetCombineCardTownAmount());
        }

		amountCampSpace.text = LocalizationManager.GetText("LOC_TM_HOUSINGSPACE", playerModel.Troops.Cards.Count, playerModel.GetHousingSpace());
		int healing = playerModel.Troops.GetTroopsHealingAmount();
		amountHealing.text = healing.ToString();
		healingMeter.SetActive(healing > 0);
	}

	public IEnumerator EndRaid()
	{
		if (townModel.DestroyDefender) 
		{
            StartCoroutine(TownManager.instance.townView.RemoveCharactersPendingDestroy());
            yield return StartCoroutine(TownManager.instance.townView.RemoveBuildingsPendingDestroy());
		}	

		if (townModel.Player.Attacker.GetTutorialStep() >= 0) 
		{
			yield return StartCoroutine(TutorialLogic.instance.PVEBattleEnd());
		}

        yield return new WaitForSeconds(1);
        townModel.DestroyDefender = false;

        DrillLog.Log("End raid");
		ReturnFromVisit();
	}

	public void PromptPlayerName()
	{
		DrillLog.Log("Start player name change");

		GameManager gm = GameManager.instance;
		string currentPlayerName = gm.playerModel.Name;
		#if UNITY_ANDROID || UNITY_IPHONE
		if (Social.localUser.authenticated) {
			currentPlayerName = Social.localUser.userName;
		}
		#endif

		inputDialog.SetContent("LOC_ENTER_NAME_TITLE", "LOC_ENTER_NAME_TEXT", currentPlayerName);
		inputDialog.SetListeners(delegate(GUIEventTarget target, string eventType) {
			string playerName = inputDialog.inputText.text.Trim();

			if (!gm.playerModel.IsValidNameCharacters(playerName)) {
                SetNotification("LOC_INVALID_NAME");
            } else if (!gm.playerModel.IsValidNameLength(playerName)) {
                SetNotification("LOC_INVALID_NAME_LENGTH");
            } else if (InappropriateWords.instance.IsWordInappropriate(playerName)) {
                SetNotification("LOC_INAPPROPRIATE_NAME");
            } else {
				SetNameCommand setNameCommand = new SetNameCommand(gm.playerModel);
				setNameCommand.Name = playerName;
				gm.modelManager.ExecuteCommand(setNameCommand);

				gm.playerModel.ForceUpdate();
				inputDialog.Close(true);
				UpdateHUD();
			}
		}, delegate(GUIEventTarget target, string eventType) {
			inputDialog.Close(true);
		});
		inputDialog.Open(true);
	}

    public void ResetScroll()
    {
        recruitChoose.TopLeftContainer.SetActive(true);
        recruitChoose.TopParticleContainer.SetActive(true);
        recruitChoose.ExplosionStill.SetActive(true);
        scrollStartTime = 0;
        scrollTroopManagementBGStart = 0;
        scrollTroopManagementBGTarget = 0f;
        scrollRecruitChooseBGStart = 0;
        scrollRecruitChooseBGTarget = 0f;
        ScrollingBG = false;
        troopManagement.CenterOffSet.transform.localPosition = Vector3.zero;
        recruitChoose.CenterOffSet.transform.localPosition = Vector3.zero;
    }

    public void ScrollToTroopManagement(int tab)
    {
        recruitChoose.TopLeftContainer.SetActive(false);
        recruitChoose.ExplosionStill.SetActive(false);
        recruitChoose.TopParticleContainer.SetActive(false);
        scrollStartTime = 0;
        scrollRecruitChooseBGStart = 0;
        scrollRecruitChooseBGTarget = Screen.height / Helpers.GetPixelRatio();
        ScrollingBG = true;
        scrollTroopManagementBGStart = -Screen.height / Helpers.GetPixelRatio();
        scrollTroopManagementBGTarget = 0;
        troopManagement.CenterOffSet.transform.localPosition = new Vector3(troopManagement.CenterOffSet.transform.localPosition.x, scrollTroopManagementBGStart, troopManagement.CenterOffSet.transform.localPosition.z);
        troopManagement.CurrentTab = tab;
        troopManagement.Open(false);
        TopRightContainer.SetActive(false);
    }

    public void ScrollToRecruitChoose() 
    {
        recruitChoose.TopLeftContainer.SetActive(false);
        recruitChoose.ExplosionStill.SetActive(false);
        recruitChoose.TopParticleContainer.SetActive(false);
        scrollStartTime = 0;
        scrollTroopManagementBGStart = 0;
        scrollTroopManagementBGTarget = -Screen.height/ Helpers.GetPixelRatio();
        ScrollingBG = true;
        scrollRecruitChooseBGStart = Screen.height / Helpers.GetPixelRatio();
        scrollRecruitChooseBGTarget = 0f;
        recruitChoose.CenterOffSet.transform.localPosition = new Vector3(recruitChoose.CenterOffSet.transform.localPosition.x, scrollRecruitChooseBGStart, recruitChoose.CenterOffSet.transform.localPosition.z);
        recruitChoose.Open(false);
    }

    public void LateUpdate() {
        if (ScrollingBG) 
		{
            scrollStartTime += Time.deltaTime / ManagementSaloonScrollTime;
            float targetY = Mathf.Lerp(scrollTroopManagementBGStart, scrollTroopManagementBGTarget, scrollStartTime);
            float recruitChooseTargetY = Mathf.Lerp(scrollRecruitChooseBGStart, scrollRecruitChooseBGTarget, scrollStartTime);

            if (scrollStartTime >= 1f)
            {
                targetY = scrollTroopManagementBGTarget;
                recruitChooseTargetY = scrollRecruitChooseBGTarget;
                if (scrollTroopManagementBGTarget != 0f) {
                    troopManagement.Close(false);
                    TopRightContainer.SetActive(true);
                    recruitChoose.ExplosionStill.SetActive(true);
                    recruitChoose.TopLeftContainer.SetActive(true);                    
                    recruitChoose.TopParticleContainer.SetActive(true);
                    GameManager.instance.TryStartPremiumTutorial();
                }
                else if (scrollRecruitChooseBGTarget != 0f) {
                    recruitChoose.Close(false);
                }
				ScrollingBG = false;
            }

            troopManagement.CenterOffSet.transform.localPosition = new Vector3(troopManagement.CenterOffSet.transform.localPosition.x, targetY, troopManagement.CenterOffSet.transform.localPosition.z);
            recruitChoose.CenterOffSet.transform.localPosition = new Vector3(recruitChoose.CenterOffSet.transform.localPosition.x, recruitChooseTargetY, recruitChoose.CenterOffSet.transform.localPosition.z);
        }

        if (TutorialLogic.instance.CanStartCardMergeTutorial(GameManager.instance.playerModel)) {
            TutorialLogic.instance.Run("IntroduceCardMerge");
        }
    }

	public void ShowBuyDiamondsDialog(GUIEventHandler okHandler = null)
	{
		string message = LocalizationManager.GetText("LOC_NOT_ENOUGH_DIAMONDS");
		string title = LocalizationManager.GetText("LOC_NOT_ENOUGH_DIAMONDS_TITLE");
		confirmation.SetContent(title, message, LocalizationManager.GetText("LOC_OK"), LocalizationManager.GetText("LOC_CANCEL"));
		confirmation.SetListeners(delegate(GUIEventTarget t, string e) {
			if (okHandler != null) {
                okHandler(null, null);
            }
            OnClickShopDiamond(null, null);
		}, null);
		confirmation.Open(true);
	}

    public void UpdateTrainPackAmount()
    {
        RecruitModel recruit = GameManager.instance.playerModel.Recruit;                
        if (recruit.RewardPackOpen 
            && recruit.CurrentInstantDeckType != DeckName.None 
            && recruit.CurrentDrawCount == 1)
        {
            TrainPackIndicator.SetActive(true);
        }
        else
        {
            TrainPackIndicator.SetActive(false);        
        }
    }

	public void UpdateHUD() {
		if (visiting) {
			MapTile visitTile = GameManager.instance.visitTile;
			if (visitTile == null || visitTile.TileType != MapTileType.RaidSite) {
				defenderName.text = townModel.Player.Name;
				defenderLevel.text = townModel.Player.Level.ToString();
			}
			if (visitTile != null) {
				if (visitTile.TileType == MapTileType.RaidSite) {
                    iconLootCows.gameObject.SetActive(visitTile.RaidSiteInfo.RewardType == LivestockType.Cow);
                    iconLootHorses.gameObject.SetActive(visitTile.RaidSiteInfo.RewardType == LivestockType.Horse);
                    GameEconomyData gameEconomyData = GameManager.instance.gameEconomyData;
					long serverTimestamp = GameManager.instance.UtcTimeStamp;
					RaidSiteType latestEventType = gameEconomyData.PosseEventData.GetLatestEvent(serverTimestamp).RaidSiteType;
					if (latestEventType == RaidSiteType.CattleBattle) {
						iconLootCows.atlas = ResolveUIAtlasForSprite(iconLootCows.spriteName);
						iconLootHorses.atlas = ResolveUIAtlasForSprite(iconLootHorses.spriteName);
					} else {
						iconLootCows.atlas = GoldRushNormalAtlas;
						iconLootHorses.atlas = GoldRushNormalAtlas;
					}

                    raidSiteAmountLoot.text = Helpers.FormatNumber(visitTile.RaidSiteInfo.RewardAmount);
                    raidSiteAmountLootScore.text = visitTile.RaidSiteInfo.WantedPointsReward.ToString();
                }
				else {
                    MapMissionData mapMissionData = townModel.Manager.GameEconomyData.MapData.GetMapMissionData(visitTile.TileType, visitTile.Level);
                    if (mapMissionData != null) {
                        int coinsReward = 0;
                        int goodsReward = 0;
                        int steelReward = 0;
                        if (townModel.Manager.VisitMode == BaseModel.VisitMode.ScoutPVE) {
                            coinsReward = mapMissionData.GoldReward;
                            goodsReward = mapMissionData.GoodsReward;
                            steelReward = mapMissionData.SteelReward;
                        } else if (townModel.Manager.VisitMode == BaseModel.VisitMode.ScoutPVP) {
                            coinsReward = visitTile.RaidRewardGold;
                            goodsReward = visitTile.RaidRewardGoods;
                            steelReward = visitTile.RaidRewardSteel;
                        }
                        amountLootCoins.text = Helpers.FormatNumber(coinsReward);
                        amountLootGoods.text = Helpers.FormatNumber(goodsReward);
                        PlayerModel player = GameManager.instance.playerModel;
                        if (steelReward > 0 && player.IsCurrencyUnlocked(CurrencyType.Steel)) {
                            amountLootSteel.text = Helpers.FormatNumber(steelReward);
                        }
                        else {
                            IconLootSteel.gameObject.SetActive(false);
                            LootGrid.repositionNow = true;
                        }

                        if (visitTile.TileType == MapTileType.PlayerOpponent) {
                            WantedScoreCategory ourCategory = townModel.Manager.GameEconomyData.GetWantedScoreCategory(player.Score);
                            int estimatedScore = ourCategory.GetWinScore(player.Score, visitTile.PlayerOpponent.Score);
                            amountLootScore.text = estimatedScore.ToString();
                        }
                        else {
                            amountLootScore.text = mapMissionData.WantedPoints.ToString();
                        }
                    }
				}
			}
			PosseButton.SetActive(false);
			EventsButton.SetActive(false);
		} 
		else {
			topicName.text = playerModel.Name;

			bool upgraded = townModel.IsRailStationUpgraded();
			PosseButton.SetActive(upgraded);
			EventsButton.SetActive(upgraded);
            ChatDialog.gameObject.SetActive(upgraded);
            UpdateEventNotificationAmount();
            UpdateTrainPackAmount();
            UpdateAchievementNotificationAmount();
		}
		
		coinsSpeed = playerModel.Coins.Value - coinsValue - GameManager.instance.PendingCoins.GetTotal();
		goodsSpeed = playerModel.Goods.Value - goodsValue - GameManager.instance.PendingGoods.GetTotal();
        steelSpeed = playerModel.Steel.Value - steelValue - GameManager.instance.PendingSteel.GetTotal();
        diamondsSpeed = playerModel.Diamonds.Value - diamondsValue - GameManager.instance.PendingDiamonds.GetTotal();
		scoreSpeed = playerModel.Score - scoreValue - GameManager.instance.PendingStars.GetTotal();

		if (coinsSpeed == 0) {
			Vector3 coinsBarScale = barCoins.transform.localScale;
			coinsBarScale.x = Mathf.Min(playerModel.Coins.Value / (float)playerModel.Coins.Max, 1);
			barCoins.transform.localScale = coinsBarScale;
		}

		if (goodsSpeed == 0) {
			Vector3 goodsBarScale = barGoods.transform.localScale;
			goodsBarScale.x = Mathf.Min(playerModel.Goods.Value / (float)playerModel.Goods.Max, 1);
			barGoods.transform.localScale = goodsBarScale;
		}

        if (steelSpeed == 0) {
            Vector3 SteelBarScale = BarSteel.transform.localScale;
            SteelBarScale.x = Mathf.Min(playerModel.Steel.Value / (float)playerModel.Steel.Max, 1);
            BarSteel.transform.localScale = SteelBarScale;
        }
    }

	public void SetRaidSiteLevelAndName() {
		if (visiting) {
			MapTile visitTile = GameManager.instance.visitTile;
			if (visitTile != null && visitTile.TileType == MapTileType.RaidSite) {
				defenderLevel.text = visitTile.DisplayLevel.ToString();
				if (visitTile != null && visitTile.RaidSiteInfo != null) {
					if (visitTile.RaidSiteInfo.RaidSiteType == RaidSiteType.CattleBattle) {
						defenderName.text = LocalizationManager.GetText("LOC_RAID_SITE_TITLE");
						topicObjective.text = LocalizationManager.GetText("LOC_DESTROY_THE_PADDOCK");
					} else if (visitTile.RaidSiteInfo.RaidSiteType == RaidSiteType.GoldRush) {
						defenderName.text = LocalizationManager.GetText("LOC_DAILY_EVENT_GOLDRUSH");
						topicObjective.text = LocalizationManager.GetText("LOC_DESTROY_THE_PADDOCK_GOLDRUSH");
					}
				}
			}
		}
	}

	public void ReturnFromVisit()
	{
		if(GameManager.instance.modelManager.VisitMode == BaseModel.VisitMode.None)
			return;

        Debug.Log("return from visit");

		if (attacking) {
            CancelInvoke("SendVerifyRaidCommand");
        }

        raidUnitButtonsInstance.SetActive(false);
        DeploymentPointBar.SetActive(false);

        if (townModel.Manager.VisitMode == BaseModel.VisitMode.Replay)
        {
            UnityEngine.Time.timeScale = 1;
            GameManager.instance.modelManager.ReplayLogic.ReplayDialogShown = true;
            GameManager.instance.modelManager.ReplayLogic.StopReplay();
            ReplayTimer.SetEnabled(false);
            replayComplete.Open(true);
        }
        else
        {
            GameManager.instance.ReturnFromVisit();
            if (attacking && playerModel.RaidResultData != null) {
                raidResult.Open(this, false);
                raidResult.SetOkListener(delegate(GUIEventTarget t, string e)
                {
                    FinishRaidResults();
                });
            }
            else {
                ReturnToTown();
                return;
            }
        }
	}

    public void ReturnToTown()
    {
        if (townModel.Manager.VisitMode == BaseModel.VisitMode.Replay)
        {
			GameManager.instance.ReturnFromReplay();
        }
        else
        {
            GameManager.instance.ReturnToTown();
        }
    }

	protected void SendVerifyRaidCommand() {
		VerifyRaidCommand command = new VerifyRaidCommand(townModel);
		GameManager.instance.modelManager.ExecuteCommand(command);
	}

	protected void OnClickShop(GUIEventTarget eventTarget, string eventType)
	{
		if (!TutorialLogic.instance.Allow("shop")) {
            return;
        }

        if (ScrollingBG || troopManagement.fading || recruitChoose.fading || recruitChoose.InTransition || troopManagement.MergeInProgress) {
            return;
        }

		DrillLog.Log("TownHUD.OnClickShop");
        HideNotification();
		if(troopManagement.isOpen) {
			troopManagement.Close(true);
		}
		if (recruitChoose.isOpen) {
			recruitChoose.Close(true);
		}
		if (usingMap) {
			GameManager.instance.ToggleMap();
            GameManager.instance.NotifyClick(eventTarget, "map");
		}
		mapIcon.spriteName = mapIconMapName;
        TopRightContainer.SetActive(true);
        TopLeftContainer.SetActive(true);
        MiddleLeftContainer.SetActive(true);
        BottomLeftContainer.SetActive(true);
        BuildingPanelContainer.SetActive(true);
        CollectPanelContainer.SetActive(true);
		shop.Open(true);
        GameManager.instance.NotifyClick(eventTarget, "shop");
    }

    IEnumerator OnApplicationPause(bool paused)
    {
        if (paused)
        {
            Debug.Log("ReleaseBuildingTextures()");
            shop.ReleaseBuildingTextures();
            yield return null;
            System.GC.Collect();
        }
        else
        {
            yield return null;
            Debug.Log("CreateBuildingTextures()");
            shop.CreateBuildingTextures();
            StartCoroutine(shop.RefreshTextures());
        }
        yield break;
    }

    protected void OnClickShopDiamond(GUIEventTarget eventTarget, string eventType) {
		if (TutorialLogic.instance.Running) {
            return;
        }

        DrillLog.Log("TownHUD.OnClickShopDiamond");
        HideNotification();
        if (diamondShop.gameObject.activeSelf) {
            diamondShop.ActivateTab(0);
        }
        else {
			diamondShop.CurrentTab = 0;
			diamondShop.Open(true);
        }
	}

	protected void OnClickSpecialOffer(GUIEventTarget eventTarget, string eventType) {
		if (TutorialLogic.instance.Running) {
			return;
		}

		DrillLog.Log("TownHUD.OnClickSpecialOffer");

		if (SpecialOfferScript != null) {
			SpecialOfferScript.Clicked();
			SpecialOfferHolder.SetActive(false);
		}

		UpdateHealingMeterPosition();

		HideNotification();
		if (diamondShop.gameObject.activeSelf) {
			diamondShop.ActivateTab(0);
		} else {
			diamondShop.CurrentTab = 0;
			diamondShop.Open(true);
		}
	}

    protected void OnClickBattleCardManagement(GUIEventTarget eventTarget, string eventType) {
		DrillLog.Log("TownHUD.OnClickBattleCardManagement");

        if (!TutorialLogic.instance.Allow("allowBattleCards") || troopManagement.MergeInProgress) {
            return;
        }

        OpenOrSwitchToCardManagement(1);        
        
    }
  
    public void OpenOrSwitchToCardManagement(int tab)
    {        
		if (ScrollingBG || recruitChoose.InTransition || troopManagement.fading || recruitChoose.fading || troopManagement.MergeInProgress)
        {
			return;
		}

        if (troopManagement.isOpen && troopManagement.CurrentTab == tab) {
            return;
        }

        if (TutorialLogic.instance.Allow("cards") && TutorialLogic.instance.Running) {
            recruitChoose.DeckOpened = false;
        }

        if (tab == (int)CardManagementTab.BattleCards) {
            GameManager.instance.NotifyClick(null, "battle-card-management");
        }
        else {
            GameManager.instance.NotifyClick(null, "town-card-management");
        }

        HideNotification();
        clickableTownCardManagement.gameObject.SetActive(true);
        clickableBattleCardManagement.gameObject.SetActive(true);
		clickableShop.gameObject.SetActive(true);
		if (troopManagement.isOpen) {
            troopManagement.SetTab(tab);
		} else if (recruitChoose.isOpen) {
            recruitChoose.CheckCooldownReset();
            ScrollToTroopManagement(tab);
		} else {
            ResetScroll();
			troopManagement.CurrentTab = tab;

			TopRightContainer.SetActive(false);
            TopLeftContainer.SetActive(false);
            MiddleLeftContainer.SetActive(false);
            BottomLeftContainer.SetActive(false);
            BuildingPanelContainer.SetActive(false);
            CollectPanelContainer.SetActive(false);
			troopManagement.Open(true);
		}

		mapIcon.spriteName = mapIconHomeName;
    }
    
    
    protected void OnClickTownCardManagement(GUIEventTarget eventTarget, string eventType) {
		DrillLog.Log("TownHUD.OnClickTownCardManagement");
        if (!TutorialLogic.instance.Allow("allowTownCards")) {
			return;
		}

        OpenOrSwitchToCardManagement((int)CardManagementTab.TownCards);
	}

	public void OpenOrSwichToRecruitChoose()
	{
        if (recruitChoose.isOpen) {
            return;
        }

		if (ScrollingBG || troopManagement.fading || recruitChoose.fading || troopManagement.MergeInProgress) {
			return;
		}
        HideNotification();
        if (!TutorialLogic.instance.Running || GameManager.instance.playerModel.Tutorial.InPremium) {
            clickableTownCardManagement.gameObject.SetActive(true);
            clickableBattleCardManagement.gameObject.SetActive(true);
            clickableShop.gameObject.SetActive(true);
        }

		mapIcon.spriteName = mapIconHomeName;

        GameManager.instance.NotifyClick(null, "open-saloon");

		if (troopManagement.isOpen) {
			TopRightContainer.SetActive(false);
            ScrollToRecruitChoose();
		} else {
            ResetScroll();
			TopLeftContainer.SetActive(false);
            MiddleLeftContainer.SetActive(false);
            BottomLeftContainer.SetActive(false);
            BuildingPanelContainer.SetActive(false);
            CollectPanelContainer.SetActive(false);
            recruitChoose.TopParticleContainer.SetActive(true);
            recruitChoose.ExplosionStill.SetActive(true);
            recruitChoose.Open(true);
            GameManager.instance.TryStartPremiumTutorial();
        }
	}

	public void OnClickSaloonDrawTimer (GUIEventTarget eventTarget, string eventType)
	{
		DrillLog.Log("TownHUD.OnClickSaloonDrawTimer");

		if (!TutorialLogic.instance.Allow("allowSaloon")) {
            return;
        }

        OpenOrSwichToRecruitChoose();		
	}

	protected void OnClickPosseManagement(GUIEventTarget eventTarget, string eventType)
    {
		if (TutorialLogic.instance.Running) {
            return;
        }

        if (!GameManager.instance.GroupManager.SocialEnabled)
        {
            this.SetNotification("LOC_POSSES_OFFLINE");
        }
        else {
            posseManagement.Open();
        }
	}
	
	protected void OnClickSettings(GUIEventTarget eventTarget, string eventType) {
		HideNotification();
		settingsMenu.Open(true);
	}

	protected void OnClickEvents(GUIEventTarget eventTarget, string eventType) {
		if (TutorialLogic.instance.Running) {
			return;
		}

		PosseEventDialog.Open(true);
	}

	protected void OnClickHealingMeter(GUIEventTarget eventTarget, string eventType) {
		if (TutorialLogic.instance.Running) {
            return;
        }
        troopRecoverySpeedup.Open(true);
	}

	protected void OnClickCampSpaceMeter(GUIEventTarget eventTarget, string eventType) {
		if (TutorialLogic.instance.Running) {
			return;
		}
		friendlyProduction.Open(FriendlyPopupType.CampSpace);
	}

	protected void OnClickAchievements(GUIEventTarget eventTarget, string eventType) {
		Achievements.Open (true, null);
	}

	protected void OnClickCoins(GUIEventTarget eventTarget, string eventType) {
		if (TutorialLogic.instance.Running) {
            return;
        }

		friendlyProduction.Open(FriendlyPopupType.Coins);
	}

	protected void OnClickGoods(GUIEventTarget eventTarget, string eventType) {
		if (TutorialLogic.instance.Running) {
            return;
        }
		
		friendlyProduction.Open(FriendlyPopupType.Goods);
	}

	protected void OnClickSteel(GUIEventTarget eventTarget, string eventType) { 
		if (TutorialLogic.instance.Running) {
			return;
		}

		friendlyProduction.Open(FriendlyPopupType.Steel);
	}

	protected void OnClickXP(GUIEventTarget eventTarget, string eventType) {
		if (TutorialLogic.instance.Running) {
			return;
		}

		friendlyProduction.Open(FriendlyPopupType.XP);
	}

	protected void OnClickWantedLevel(GUIEventTarget eventTarget, string eventType) {
		if (TutorialLogic.instance.Running) {
			return;
		}
		friendlyProduction.Open(FriendlyPopupType.WantedLevel);
	}

    protected void OnHighScoreList(GUIEventTarget eventTarget, string eventType)
    {
		if (TutorialLogic.instance.Running) {
            return;
        }
        HideNotification();
        highScoreList.Open();
    }

	public void OnClickMap(GUIEventTarget eventTarget, string eventType) 	{
		if (!TutorialLogic.instance.Allow("map"))
			return;

        if (!TutorialLogic.instance.Allow("map-toggle"))
            return;

		if(TutorialLogic.instance.Running && GameManager.instance.playerModel.Tutorial.InPremium)
			return;

        if (ScrollingBG || troopManagement.fading || recruitChoose.fading || recruitChoose.InTransition || troopManagement.MergeInProgress)
        {
			return;
		}
		DrillLog.Log("TownHUD.OnClickMap");

		if(troopManagement.isOpen) {
			CloseTroopManagement();
		}
		else if(recruitChoose.isOpen) {
			CloseRecruitChoose();
            GameManager.instance.NotifyClick(eventTarget, "close-saloon");
		}
		else if (!MapManager.instance.mapView.PonyOnTheRoad)
		{
            DoToggleMap(eventTarget);
		}
		else
		{
			MapView mapView = MapManager.instance.mapView;
			mapView.RemoveCurrentPonies();
            DoToggleMap(eventTarget);
		}
	}

	public void CloseTroopManagement()
	{
		TopRightContainer.SetActive(true);
		TopLeftContainer.SetActive(true);
		MiddleLeftContainer.SetActive(true);
		BottomLeftContainer.SetActive(true);
        BuildingPanelContainer.SetActive(true);
        CollectPanelContainer.SetActive(true);
        troopManagement.Close(true);
		mapIcon.spriteName = usingMap ? mapIconHomeName : mapIconMapName;
        clickableShop.gameObject.SetActive(!usingMap);
    }

	public void CloseRecruitChoose()
	{		
        TopLeftContainer.SetActive(true);
        MiddleLeftContainer.SetActive(true);
        BottomLeftContainer.SetActive(true);
        BuildingPanelContainer.SetActive(true);
        CollectPanelContainer.SetActive(true);
        recruitChoose.TopParticleContainer.SetActive(false);
        recruitChoose.ExplosionStill.SetActive(false);
        recruitChoose.Close(true);
		mapIcon.spriteName = usingMap ? mapIconHomeName : mapIconMapName;
        clickableShop.gameObject.SetActive(!usingMap);
    }

    private void DoToggleMap(GUIEventTarget eventTarget)
	{
		TownManager.instance.townView.SelectBuilding(null);
        HideNotification();

        GameManager.instance.ToggleMap();
        GameManager.instance.NotifyClick(eventTarget, "map");

        AudioManager.PlayEffect(AudioManager.instance.ClickMap);
	}

	protected void OnClickReplayFF(GUIEventTarget eventTarget, string eventType) {
        DrillLog.Log("Fastforward");

        if (timeScale == 1) {
            timeScale = 2;
        }
        else {
            timeScale = 1;
        }
        Time.timeScale = timeScale;

        ReplaySpeed.text = (int)timeScale + "x";
    }

	protected void OnClickReturn(GUIEventTarget eventTarget, string eventType) {
		if (TutorialLogic.instance.Running) {
			return;
		}

		DrillLog.Log("TownHUD.OnClickReturn");
		ReturnFromVisit();
	}

	protected void OnClickAttack(GUIEventTarget eventTarget, string eventType) {
		DrillLog.Log("TownHUD.OnClickAttack");

		if (GameManager.instance.LockingPlayer) {
			TownManager.instance.townView.hud.SetNotification("LOC_ALREADY_LOADING");
			return;
		}

		TroopsModel troops = GameManager.instance.playerModel.Troops;
		if (troops.GetTotalTroopAmount() == 0) 
		{
			SetNotification("LOC_NO_TROOPS", 4f);
			return;	
		}

		GameManager gm = GameManager.instance;
		MapTile visitTile = gm.visitTile;

		if (visitTile.RailroadType == MapRailroadType.RaidSite && 
			!TutorialLogic.instance.Running && 
			visitTile.IsLastCallOnRaidSite()) {
				string amount = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(visitTile.GetLastCallRemaining()));
				
				if (visitTile.RaidSiteInfo.RaidSiteType == RaidSiteType.CattleBattle) {
					SetNotificationText(LocalizationManager.GetText("LOC_EVENT_CATTLE_END_WARNING", amount));
				}
				else if (visitTile.RaidSiteInfo.RaidSiteType == RaidSiteType.GoldRush) {
					SetNotificationText(LocalizationManager.GetText("LOC_EVENT_GOLD_END_WARNING", amount));
				}

			return;
	    }

		attackButton.SetActive(false);
		if (gm.visitTile.TileType == MapTileType.PlayerOpponent && gm.visitTile.PlayerOpponent != null) {
			string hashedPlayerId = gm.visitTile.PlayerOpponent.HashedId;
			gm.LockPlayer(hashedPlayerId, OnLockPlayerCompleted);
		} else {
			raidUnitButtonsInstance.SetActive(false);
			DeploymentPointBar.SetActive(false);
			StartAttack();
		}
	}

	protected void OnLockPlayerCompleted(BaseModel.LockRespond result) {
		GameManager gameManager = GameManager.instance;
		gameManager.ReleaseLock();
		if (result.Status == BaseModel.LockRespond.LockStatus.Locked) {
            raidUnitButtonsInstance.SetActive(false);
			DeploymentPointBar.SetActive(false);
			StartAttack();
		} else if (result.Status == BaseModel.LockRespond.LockStatus.AlreadyLocked) {
			SetNotification("LOC_CANNOT_ATTACK_PLAYER_ONLINE");
			attackButton.SetActive(true);
		} else if (result.Status == BaseModel.LockRespond.LockStatus.UnkonwnPlayer) {
			SetNotification("LOC_CANNOT_ATTACK_PLAYER_NOT_FOUND");
			gameManager.visitTile.SetPlayerOpponent(null, 0);
			gameManager.CheckPlayerOpponents();
		} else if (result.Status == BaseModel.LockRespond.LockStatus.Failed) {
			Debug.LogError("LockPlayer failed: internal error");
		}
	}

    private void UpdateHealingMeterPosition()
    {
        Vector3 hmPos = healingMeterContainer.transform.localPosition;
        int newY = -120;
        if (SpecialOfferHolder.activeSelf) {
            newY = -225;
        }
        hmPos.y = newY;
        healingMeterContainer.transform.localPosition = hmPos;
    }

	protected void StartAttack()
	{
		GameManager gm = GameManager.instance;
		AttackCommand command = new AttackCommand(gm.visitTile.MapModel);
		command.X = gm.visitTile.GetX();
		command.Y = gm.visitTile.GetY();

		if (gm.visitTile.GetAttackCurrency() == CurrencyType.Steel) {
			command.CostSteel = gm.visitTile.GetAttackCost();
		} else {
			command.CostCoins = gm.visitTile.GetAttackCost();
		}

		gm.ExecuteConsumeCurrencyCommand(command, delegate(DrillModelResult result) {
			if (result == DrillModelResult.OK) {
				BaseModel.VisitMode visitMode = gm.visitTile.TileType == MapTileType.PlayerOpponent ? BaseModel.VisitMode.PVP : BaseModel.VisitMode.PVE;
				gm.LoadVisitModel(visitMode, new GridPosition(gm.visitTile.GetX(), gm.visitTile.GetY()), null);
			} else if (gm.modelManager.VisitMode == BaseModel.VisitMode.ScoutPVP || gm.modelManager.VisitMode == BaseModel.VisitMode.ScoutPVE) {
				attackButton.SetActive(true);
			}
		}, null);
	}

    public void FinishRaidResults()
    {
        if (!raidResult.inTown)
        {
            ReturnToTown();
        }
    }
  
    public UIAtlas ResolveUIAtlasForSprite(string name, bool grayscale = false, bool teaser = false) {
        if (CompressedNormalAtlas.GetSprite(name) != null) {
            return grayscale ? CompressedBlackAndWhiteAtlas : CompressedNormalAtlas;
        } else if (UncompressedNormalAtlas.GetSprite(name) != null) {
            return grayscale ? UncompressedBlackAndWhiteAtlas : UncompressedNormalAtlas;
        } else if (SaloonNormalAtlas.GetSprite(name) != null) {
            return teaser ? SaloonTeaserAtlas : grayscale ? SaloonBlackAndWhiteAtlas : SaloonNormalAtlas;
        } else if (Saloon2NormalAtlas.GetSprite(name) != null) {
            return teaser ? Saloon2TeaserAtlas : grayscale ? Saloon2BlackAndWhiteAtlas : Saloon2NormalAtlas;
        } else if (ShopNormalAtlas.GetSprite(name) != null) {
            return grayscale ? ShopBlackAndWhiteAtlas : ShopNormalAtlas;
        } else if (GoldRushNormalAtlas.GetSprite(name) != null) {
            return GoldRushNormalAtlas;
        } else {
            return null;
        }
    }

    public void CreateDialog(string title, string message, GUIEventHandler onOk, GUIEventHandler onCancel) {
        DrillLog.Log("TownHUD.CreateDialog");

        Confirmation dialog = confirmation;
        dialog.SetContent(title, message, string.Empty, string.Empty);
        dialog.SetListeners(onOk, onCancel);
        dialog.Open(true);
    }

    public IEnumerator LoadNewsPaper()
    {
        News.SetLoading(true);
        NewsPrefabResource resource = null;

        if (AssetBundleLoader.Instance == null)
        {
            News.SetLoading(false);
            yield break;
        }

        while (BuildConfiguration.Active.UseBundles && !AssetBundleLoader.Instance.BundlesLoaded)
        {
            yield return null;
        }        
        if (Helpers.IsHDAssetsRequired() || GameManager.instance.ForceHD)
        {
            while (!AssetBundleLoader.Instance.IsDownloadComplete(AssetBundleContentType.NewsHD))
            {
                yield return null;
            }
            AssetBundleLoader.Instance.LoadBundles(AssetBundleContentType.NewsHD);

            if (AssetBundleLoader.Instance.NewsHDAssetBundle == null)
            {
                News.SetLoading(false);
                yield break;
            }
            resource = AssetBundleLoader.Instance.NewsHDAssetBundle.LoadAsset<NewsPrefabResource>("IssueHD");
        }
        else
        {
            while (!AssetBundleLoader.Instance.IsDownloadComplete(AssetBundleContentType.News))
            {
                yield return null;
            }
            AssetBundleLoader.Instance.LoadBundles(AssetBundleContentType.News);

            if (AssetBundleLoader.Instance.NewsAssetBundle == null)
            {
                News.SetLoading(false);
                yield break;
            }
            resource = AssetBundleLoader.Instance.NewsAssetBundle.LoadAsset<NewsPrefabResource>("Issue");
        }

        if (!GameManager.instance.NewsLocalizationsAdded)
        {
            LocalizationManager.Instance.AddNewsLanguages(resource.Localizations);
            GameManager.instance.SetNewsLocalizationsAdded(true);
        }

        News.Load(resource);
    }
}
