/*
 * Runs the saloon recruit screen. It shows the choosable card decks (standard, silver, two
 * premium) or a pending reward pack. It plays the opening of whichever deck is picked and fans its
 * cards out as a hand. A swipe turns the hand face up, and each tapped card is recruited and moved
 * into a strip of drawn cards. After the last pick it shows a results layout with optional booster
 * banner, draw-more, done and share buttons. Events from the player, recruit and town models and
 * orientation changes call back into SetUpView, SetBoosters, UpdateLabels and UpdatePositions.
 * currentDrawStage decides which input and layout apply. The draw coroutines hold InTransition for
 * their whole run so that clicks and relayout wait for them.
 */
#define DEBUG_LOG

using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Screen controller built on GUIController. Start binds every button to its handler and subscribes
/// to model events; OnOpen builds the view and Close hides the side decks and may end a finished
/// draw.
/// </summary>
public class RecruitChoose : GUIController
{
	//==============
	// screenshot
	//==============
	
	public Texture2D Logo;
	/// <summary>
	/// Border width in pixels. TakeScreenshot passes it, with ScreenshotBorderColor and Logo, to
	/// Helpers.GetScreenShot when the shared image is built.
	/// </summary>
	public int ScreenShotBorder = 20;
	public Color ScreenshotBorderColor;
	/// <summary>
	/// Margins passed with drawnCards and the screen size to Helpers.GetCropSize. That call works
	/// out the region TakeScreenshot captures around the drawn cards.
	/// </summary>
	public float CropXPadding = 150.0f;
	public float CropYPadding = 250.0f;
	
	/// <summary>
	/// RecruitCamera is handed to the crop-size helper for the screenshot. Recruit3DCamera gets its
	/// field of view from GetFov on open and on each orientation change.
	/// </summary>
	public Camera RecruitCamera;
	public Camera Recruit3DCamera;
	
	//==================================
	// buttons
	//==================================
	
	// card selection
	public GUIEventTarget clickableStandard;
	/// <summary>
	/// Each deck button is bound in Start. Silver and the two premium buttons go through currency
	/// commands before any animation runs.
	/// </summary>
	public GUIEventTarget clickableSilver;
	public GUIEventTarget clickablePremium;
	public GUIEventTarget clickablePremium2;
	
	// swipe deck
	public GUIEventTarget clickableShow;
	
	// done button
	public GUIEventTarget clickableDone;
	
	//share button
	public GUIEventTarget clickableShare;
	
	// draw more cards
	public GUIEventTarget clickableDrawMore;
	
	// boosters
	public GUIEventTarget clickableExtraDrawBooster;
	/// <summary>
	/// The three booster buttons open BoosterAdsUI only before the first draw of a regular deck
	/// that has not been opened yet; otherwise they show a notification.
	/// </summary>
	public GUIEventTarget clickableExtraCardBooster;
	public GUIEventTarget clickableSilverPackBooster;
	
	//Booster Ads
	public BoosterAds BoosterAdsUI;
	
	//==================================
	// animations
	//==================================
	
	public AnimationClip DeckIdleAnim;
	/// <summary>
	/// CardBox animations. SetDeckAnim uses DeckReadyAnim when the recruit cooldown is zero and
	/// DeckIdleAnim while it runs. CreateDeck always starts a new box on the idle clip.
	/// </summary>
	public AnimationClip DeckReadyAnim;
	
	//==================================
	// effects
	//==================================
	
	public UIWidget ScreenShotArea; 
	
	//==================================
	// prefabs
	//==================================
	
	public GameObject ShareButton;
	/// <summary>
	/// ExplosionStill and the other prefab slots are assigned in the inspector.
	/// </summary>
	public GameObject ExplosionStill;
	public GameObject BoosterBtnGlint;
	public GameObject BoosterBannerPrefab;
	/// <summary>
	/// An opening deck is re-parented under CenterOffSet so it can fly along its open path after
	/// its holder is hidden. The blow-up effect is spawned there too.
	/// </summary>
	public GameObject CenterOffSet;
	/// <summary>
	/// Parent of every hand card, drawn card and drawn-card placeholder. All their local positions
	/// below are relative to it.
	/// </summary>
	public GameObject CardContainer;
	public GameObject Center;
	public GameObject TopLeftContainer;
	public GameObject TopParticleContainer;
	/// <summary>
	/// Looked up by DeckName in CreateDeck. Every deck name passed there needs a matching entry,
	/// because the found prefab is dereferenced without a null check.
	/// </summary>
	public List<DeckPrefab> DeckPrefabs;
	/// <summary>
	/// The four holders position the deck boxes. Clear strips leftover TweenPosition components
	/// from them, and the open coroutines fly the unchosen holders off along their remove paths.
	/// </summary>
	public GameObject DeckPremiumHolder;
	public GameObject DeckPremium2Holder;
	public GameObject DeckStandardHolder;
	public GameObject DeckSilverHolder;
	/// <summary>
	/// Shown while the hand is fanned out for swiping, hidden once the cards are turned.
	/// </summary>
	public GameObject OpenHolder;
	public GameObject RecruitCardPrefab;
	public GameObject TopContainer;
	public GameObject TopRightContainer;
	public GameObject BottomContainer;
	public GameObject PackBlowupPrefab;
	public GameObject PackUpgradeFXPrefab;
	/// <summary>
	/// Holds the draw-more button and the booster banner on the results layout. While the tutorial
	/// runs, the done handlers leave it visible.
	/// </summary>
	public GameObject DrawMoreContainer;
	public GameObject TutorialArrowSelect;
	public GameObject TutorialArrowSwipe;
	/// <summary>
	/// One placeholder per draw hand marks the slots the picked cards fly into. Update also uses
	/// their existence to slide the booster panel.
	/// </summary>
	public GameObject DrawCardHolderPrefab;
	/// <summary>
	/// Pulsed by CooldownTimerTween each time the screen finishes opening.
	/// </summary>
	public GameObject CooldownBoxHolder;
	
	//==================================
	// transforms
	//==================================
	
	public Vector3 PStandardPosition;
	/// <summary>
	/// Deck holder spots. The P variants are used when Screen.orientation is portrait or
	/// portrait-upside-down, and L otherwise. The NoSilver variants are picked when the current
	/// deck is already Silver, because the silver box is then not shown separately.
	/// </summary>
	public Vector3 PStandardPositionNoSilver;
	public Vector3 PSilverPosition;
	public Vector3 PPremiumPosition;
	public Vector3 PPremiumPositionNoSilver;
	public Vector3 PPremium2Position;
	public Vector3 PPremium2PositionNoSilver;
	
	public Vector3 LStandardPosition;
	public Vector3 LStandardPositionNoSilver;
	public Vector3 LSilverPosition;
	public Vector3 LPremiumPosition;
	public Vector3 LPremiumPositionNoSilver;
	public Vector3 LPremium2Position;
	public Vector3 LPremium2PositionNoSilver;
	
	/// <summary>
	/// Local scales for each box. The premium opens and the silver upgrade tween the box to
	/// StandardBoxScale, so it ends at the centre size.
	/// </summary>
	public Vector3 StandardBoxScale;
	public Vector3 SilverBoxScale;
	public Vector3 PremiumBoxScale;
	public Vector3 Premium2BoxScale;
	/// <summary>
	/// Scale and rotation of a card sitting in the drawn strip. They are reapplied whenever cards
	/// move back from the results layout.
	/// </summary>
	public Vector3 DrawnCardScale;
	public Vector3 TutorialSwipePosition;
	public Vector3 TutorialSelectPosition;
	
	/// <summary>
	/// x and y are the lower and upper bounds of the random tilt, in degrees about Vector3.back,
	/// given to each turned card.
	/// </summary>
	public Vector2 DrawCardMaxRotation;
	/// <summary>
	/// Slot i of the drawn strip sits at GetAnchorPosition(DrawnCardAnchor) + DrawnCardPosition +
	/// (i + 1) * DrawnCardOffset. The first slot is therefore already one offset away from the
	/// anchored base.
	/// </summary>
	public Vector3 DrawnCardOffset; //offset from anchored holders
	public Vector3 DrawnCardPosition; //position from anchor
	public Vector3 DrawnCardRotation;
	public Anchor DrawnCardAnchor;
	public Vector3 DoneButtonPositionL;
	public Vector3 DoneButtonPositionP;
	public Vector3 ShareButtonPositionL;
	public Vector3 ShareButtonPositionP;
	public Vector3 DrawMoreButtonPositionL;
	public Vector3 DrawMoreButtonPositionP;
	public Vector3 DeckOpenRotation;
	/// <summary>
	/// Target that NewDeck tweens finished drawn cards to, after moving them under BottomContainer.
	/// </summary>
	public Vector3 DoneCardsRemovePosition;
	
	/// <summary>
	/// Layouts for a turned hand. The number suffix is the card count (1 to 4), each list needs one
	/// entry per card, and P or L again follows orientation.
	/// </summary>
	public List<Vector3> CardTurnedPositionP1;
    public List<Vector3> CardTurnedPositionP2;
    public List<Vector3> CardTurnedPositionP3;
    public List<Vector3> CardTurnedPositionP4;
 		
    public List<Vector3> CardTurnedPositionL1;
    public List<Vector3> CardTurnedPositionL2;
    public List<Vector3> CardTurnedPositionL3;
    public List<Vector3> CardTurnedPositionL4;
	
	/// <summary>
	/// Results layout positions and rotations. The count selecting the list includes one extra slot
	/// when a booster banner is shown, and the banner takes the last entry.
	/// </summary>
	public List<Vector3> CardFinalPositionP1;
    public List<Vector3> CardFinalPositionP2;
    public List<Vector3> CardFinalPositionP3;
    public List<Vector3> CardFinalPositionP4;
 		
    public List<Vector3> CardFinalPositionL1;
    public List<Vector3> CardFinalPositionL2;
    public List<Vector3> CardFinalPositionL3;
    public List<Vector3> CardFinalPositionL4;
	
	public List<Vector3> CardFinalRotationP1;
    public List<Vector3> CardFinalRotationP2;
    public List<Vector3> CardFinalRotationP3;
    public List<Vector3> CardFinalRotationP4;
 		
    public List<Vector3> CardFinalRotationL1;
    public List<Vector3> CardFinalRotationL2;
    public List<Vector3> CardFinalRotationL3;
    public List<Vector3> CardFinalRotationL4;
	
	/// <summary>
	/// Fan-out layouts used while swiping. They are chosen by card count only and are shared
	/// between orientations.
	/// </summary>
	public List<Vector3> CardSwipePosition1;
	public List<Vector3> CardSwipePosition2;
    public List<Vector3> CardSwipePosition3;
	public List<Vector3> CardSwipePosition4;
	public List<Vector3> CardSwipeRotation1;
	public List<Vector3> CardSwipeRotation2;
    public List<Vector3> CardSwipeRotation3;
	public List<Vector3> CardSwipeRotation4;
	
	//==================================
	// labels
	//==================================
	
	public UILabel StandardTitle;
	public UILabel StandardName;
	public UILabel StandardAmount;
	public UISprite StandardAmountBG;
	public UILabel SilverName;
	public UILabel SilverDesc;
	public UILabel SilverAmount;
	public UISprite SilverAmountBG;
	public UILabel PremiumName;
	public UILabel PremiumDesc;
	public UILabel PremiumAmount;
	public UISprite PremiumAmountBG;
	public UILabel Premium2Name;
	public UILabel Premium2Desc;
	public UILabel Premium2Amount;
	public UISprite Premium2AmountBG;
	
	/// <summary>
	/// Price labels are filled by UpdateLabels from the deck data for the current saloon level. A
	/// deck with no data keeps its old text.
	/// </summary>
	public UILabel SilverPriceGold;
	public UILabel SilverPriceGoods;
	public UILabel PremiumPrice;
	public UILabel Premium2Price;
	public UILabel DrawCount;
	public UILabel DrawMorePrice;

	/// <summary>
	/// Each Yes/No pair is toggled by SetBoosters so exactly one shows whether the player owns that
	/// booster.
	/// </summary>
	public GameObject ExtraCardNo;
	public GameObject ExtraCardYes;
	public GameObject ExtraDrawNo;
	public GameObject ExtraDrawYes;
	public GameObject SilverPackNo;
	public GameObject SilverPackYes;
	
	public GameObject ExtraDrawBooster;
	public GameObject ExtraCardBooster;
	public GameObject SilverPackBooster;
	/// <summary>
	/// Driven from Update: played forward once drawn-card placeholders exist, and played back while
	/// the deck choice is showing and no placeholders exist.
	/// </summary>
	public UITweener BoosterTweener;
	//==================================
	// locked deck graphics
	//==================================
	
	public GameObject SilverDeckPrice;
	public GameObject PremiumDeckPrice;
	public GameObject Premium2DeckPrice;
	
	public UISprite SilverDeckLock;
	public UISprite PremiumDeckLock;
	public UISprite Premium2DeckLock;
	
	public UILabel SilverDeckUnLock;
	public UILabel PremiumDeckUnLock;
	public UILabel Premium2DeckUnLock;
	public UISprite BoosterBG;
	
	/// <summary>
	/// Sprite names swapped onto BoosterBG. The enabled one is used only while boosters can still
	/// be bought for the coming draw.
	/// </summary>
	public string BoosterEnabledBG;
	public string BoosterDisabledBG;
	
	//==================================
	// deck sprites
	//==================================
	
	public List<string> DrawAmountBGSpriteNames;
	
	public bool DebugInPortrait = false;
	
	//==================================
	// paths
	//==================================
	public LeanTweenPath StandardOpenPathL;
	public LeanTweenPath StandardOpenPathP;
	public AnimationCurve StandardOpenEase;
	public LeanTweenPath StandardPackRemovePath;
	public LeanTweenPath SilverPackRemovePath;
	public LeanTweenPath PremiumPackRemovePath;
	public LeanTweenPath Premium2PackRemovePath;
	public AnimationCurve RemovePacksEase;
	public LeanTweenPath SilverPackUpgradePathL;
	public LeanTweenPath SilverPackUpgradePathP;
	public AnimationCurve SilverPacksUpgradeEase;
	
	public LeanTweenPath PremiumOpenPathL;
	public LeanTweenPath PremiumOpenPathP;
	public LeanTweenPath PremiumNoSilverOpenPathL;
	public LeanTweenPath PremiumNoSilverOpenPathP;
	public AnimationCurve PremiumOpenEase;
	public LeanTweenPath Premium2OpenPathL;
	public LeanTweenPath Premium2OpenPathP;
	public LeanTweenPath Premium2NoSilverOpenPathL;
	public LeanTweenPath Premium2NoSilverOpenPathP;
	public AnimationCurve Premium2OpenEase;
	
	/// <summary>
	/// One turn path per hand position. TurnCards rewrites the first and last control points of
	/// path i for card i, so each list needs at least as many entries as the biggest hand.
	/// </summary>
	public List<LeanTweenPath> CardTurnPath;
	public AnimationCurve CardTurnEase;
	public List<LeanTweenPathControl> CardTurnPathLastPoint;
	public List<LeanTweenPathControl> CardTurnPathFirstPoint;
	
	//==================================
	// time intervals
	//==================================
	
	public float SwipeSensitivity = 150.0f;
	/// <summary>
	/// Durations in seconds. The open coroutines wait exactly these times before destroying the
	/// flown box, so shortening a time cuts its flight short.
	/// </summary>
	public float StandardOpenTime = 0.5f;
	public float PackRemoveTime = 0.5f;
	public float SilverPackUpgradeTime = 0.5f;
	public float PremiumOpenTime = 0.5f;
	public float Premium2OpenTime = 0.5f;
	public float CardTurnTime = 0.5f;
	/// <summary>
	/// Stagger between cards in TurnCards. The last card starts first, and each earlier card waits
	/// one more step.
	/// </summary>
	public float CardTurnDelay = 0.2f;
	
	//==================================
	// reward pack
	//==================================
	
	public AnimationCurve RewardPackOpenEase;
	/// <summary>
	/// Path, ease, time and effect for flying an earned reward pack. RewardPackLabel replaces the
	/// standard deck titles while such a pack waits.
	/// </summary>
	public LeanTweenPath RewardPackOpenPath;
	public float RewardPackOpenTime = 0.5f;
	public GameObject RewardPackEffect;
	public UILabel RewardPackLabel;
	
	/// <summary>
	/// Every CardBox built by CreateDeck is recorded here so GetDeck can find it and Clear can
	/// destroy it. It is null after Clear until the next CreateDeck.
	/// </summary>
	private List<CardBox> decks;
	/// <summary>
	/// The box for the player's current deck type. DeckOpen flies it, and DeckChangeAnimation
	/// replaces it.
	/// </summary>
	private CardBox currentDeck;
	/// <summary>
	/// drawCards is the hand currently on the table. drawnCards holds cards already recruited this
	/// draw, in pick order.
	/// </summary>
	private List<RecruitCard> drawCards;
	private List<RecruitCard> drawnCards;
	private List<GameObject> drawnCardPlaceHolders;
		
	private bool CooldownPositionSet = false;
	
	/// <summary>
	/// The banner on the results layout, or null. boosterVisible records that one was placed and
	/// reserves a layout slot for it.
	/// </summary>
	public BoosterBanner BoosterBanner { get; protected set; }
	
	
	/// <summary>
	/// Touch position where the current swipe began. Reset to zero after a swipe fires.
	/// </summary>
	private Vector2 swipeStart = Vector2.zero;
	
	/// <summary>
	/// True while a draw coroutine is animating. Click handlers return early on it, and
	/// UpdatePositions waits for it to clear.
	/// </summary>
	public bool InTransition { get; protected set; }
	
	
	
	/// <summary>
	/// Set while UpdatePositions runs, so repeated orientation events do not start a second
	/// relayout.
	/// </summary>
	private bool updatingPositions;
	
	
	/// <summary>
	/// Stage of the current draw. Update accepts swipes only in Swiping, and UpdatePositions picks
	/// its layout from it.
	/// </summary>
	private DrawStage currentDrawStage;
	/// <summary>
	/// None is used while a coroutine owns the screen; each coroutine sets the next stage when it
	/// ends.
	/// </summary>
	public enum DrawStage
	{
		None,
		OpeningDeck,
		Swiping,
		SelectingCard,
		ShowingAd
	}
	/// <summary>
	/// DeckOpened is set when a deck or reward pack is opened and cleared when a draw ends or an
	/// ExtraDraw booster arrives. It blocks boosters and the deck choice view. CardsTurned tells
	/// ContinueDraw whether to restore a face-up hand.
	/// </summary>
	public bool DeckOpened = false;
	public bool CardsTurned = false;
	private bool boosterVisible = false;
	
	/// <summary>
	/// RarityBasic and RaritySilver show for the current deck in CreateDecks. The badge is hidden
	/// while a reward pack is offered.
	/// </summary>
	public GameObject RarityBadge;
	public GameObject RarityBasic;
	public GameObject RaritySilver;
	
	// Use this for initialization
	protected override void Start ()
	{
		// Resetting every flag here matters because Close(false) below calls OnClose and
		// CheckCooldownReset with this state.
		base.Start();
		BoosterBanner = null;
		InTransition = false;
		
		updatingPositions = false;
		DeckOpened = false;
		CardsTurned = false;
		boosterVisible = false;
		currentDrawStage = DrawStage.None;
		
		SetEventHandler(clickableStandard,OnClickStandard);
		SetEventHandler(clickableSilver,OnClickSilver);
		SetEventHandler(clickablePremium,OnClickPremium);
		SetEventHandler(clickablePremium2,OnClickPremium2);
		SetEventHandler(clickableShow,OnClickShow);
		SetEventHandler(clickableDone,OnClickDone);
		SetEventHandler(clickableShare,OnClickShare);
		SetEventHandler(clickableDrawMore,OnClickDrawMore);
		SetEventHandler(clickableExtraDrawBooster, OnClickExtraDrawBooster);
		SetEventHandler(clickableExtraCardBooster, OnClickExtraCardBooster);
		SetEventHandler(clickableSilverPackBooster, OnClickSilverPackBooster);
		
		
		// GameManager might be destroyed in some testing scenes
		if (GameManager.instance == null)
			return;
		
		// subscribe to changes
		GameManager.instance.playerModel.Changed += HandleChanged;
		GameManager.instance.playerModel.Recruit.Changed += HandleRecruitChanged;
		GameManager.instance.playerModel.Town.Changed += HandleTownChanged;
		GameManager.instance.OnOrientationChange += HandleOnOrientationChange;
		// close this instantly
		Close(false);
	}
	
	
	
	public void Update()
	{
        // Only the first touch is read. A swipe is judged on start and end points alone, in any
        // direction.
        if (gameObject.activeInHierarchy && currentDrawStage == DrawStage.Swiping && Input.touchCount > 0)
        {
	        Touch touch = Input.GetTouch(0);
	        if (touch.phase == TouchPhase.Began)
				swipeStart = touch.position;
			if (touch.phase == TouchPhase.Ended)
			{
				// The default 150 with a pixel ratio of 2 gives a threshold of 75. Passing a null
				// target to OnClickShow runs the same path as tapping the show button.
				if (Vector2.Distance(swipeStart, touch.position) > SwipeSensitivity / Helpers.GetPixelRatio())
				{
					swipeStart = Vector2.zero;
					OnClickShow(null, string.Empty);
				}			
			}
        }
		
		if (currentDrawStage == DrawStage.OpeningDeck && CanOpenRewardPack())
		{
			// The glow on a waiting reward pack follows the HUD: it is hidden while the town
			// background scrolls or a transition runs.
			RewardPackEffect.SetActive(!TownManager.instance.townView.hud.ScrollingBG && !InTransition);
		}
		
		// Checking tweenFactor and enabled together starts the tweener only when it has fully
		// stopped at one end, so it is not restarted every frame.
		if (drawnCardPlaceHolders != null && BoosterTweener.tweenFactor == 0.0f && !BoosterTweener.enabled)
		{
			BoosterTweener.PlayForward();
		} else if (drawnCardPlaceHolders == null && currentDrawStage == DrawStage.OpeningDeck && BoosterTweener.tweenFactor == 1.0f && !BoosterTweener.enabled)
		{
			BoosterTweener.PlayReverse();
		}
	}
	
	/// <summary>
	/// Recursively sets the layer on all descendants but not on transform itself; callers set the
	/// root layer themselves.
	/// </summary>
	private void SetLayerInChildren(Transform transform, int layer)
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			var child = transform.GetChild(i).gameObject;
			child.layer = layer;
			SetLayerInChildren(child.transform, layer);
		}
	}
	
	/// <summary>
	/// Cards the player picks per draw for a deck. The value starts at 1 when the deck has no data
	/// at this saloon level, and the ExtraDraw booster adds its EffectAmount. Example: DrawHands 3
	/// with EffectAmount 1 gives 4. Extra-card purchases are not included; UpdateLabels adds that
	/// separately.
	/// </summary>
	public int GetDrawHands(WestModel.DeckName deckName)
	{
		WestModel.PlayerModel player = GameManager.instance.playerModel;
		WestModel.GameEconomyData ged = GameManager.instance.gameEconomyData;
			
		int hands = 1;
		
		WestModel.DeckData deckData = ged.GetDeckData(deckName, GetSaloonLevel());
		if (deckData != null)
			hands = deckData.DrawHands;
		
		return player.HasBooster(WestModel.BoosterType.ExtraDraw) ? hands + ged.GetBoosterData(WestModel.BoosterType.ExtraDraw).EffectAmount : hands;
	}
	
	/// <summary>
	/// A missing saloon counts as level 1.
	/// </summary>
	private int GetSaloonLevel()
	{
		WestModel.BuildingModel buildingExtraDraw = GameManager.instance.playerModel.Town.GetBuilding(WestModel.BuildingType.Saloon);
		return buildingExtraDraw != null ? buildingExtraDraw.Level : 1;
	}
	
	/// <summary>
	/// Re-syncs the booster row with the player model. It is called after each action that changes
	/// DeckOpened or boosters.
	/// </summary>
	private void SetBoosters()
	{
		WestModel.PlayerModel player = GameManager.instance.playerModel;
		
		if (player.IsSilverPackAvailable())
			SilverPackBooster.SetActive(true);
		else
			SilverPackBooster.SetActive(false);
		
		if (player.HasBooster(WestModel.BoosterType.ExtraDraw))
		{
			ExtraDrawYes.SetActive(true);
			ExtraDrawNo.SetActive(false);		
		}
		else
		{
			ExtraDrawYes.SetActive(false);
			ExtraDrawNo.SetActive(true);		
		}	
		
		if (player.HasBooster(WestModel.BoosterType.ExtraCard))
		{
			ExtraCardYes.SetActive(true);
			ExtraCardNo.SetActive(false);		
		}
		else
		{
			ExtraCardYes.SetActive(false);
			ExtraCardNo.SetActive(true);		
		}
		
		if (player.HasBooster(WestModel.BoosterType.SilverPack))
		{
			SilverPackYes.SetActive(true);
			SilverPackNo.SetActive(false);
		}
		else
		{
			SilverPackYes.SetActive(false);
			SilverPackNo.SetActive(true);			
		}
	
		WestModel.RecruitModel recruit = GameManager.instance.playerModel.Recruit;
		
		// Booster purchases only make sense before the first pick of a regular deck. Otherwise the
		// panel gets the disabled background and loses its glint.
		if (recruit.CurrentInstantDeckType == WestModel.DeckName.None && recruit.CurrentDrawCount == 1 && !DeckOpened)
		{
			BoosterBG.spriteName = BoosterEnabledBG;
			// The glint stays off once both ExtraCard and ExtraDraw are owned, whatever the silver
			// pack state.
			if (player.HasBooster(WestModel.BoosterType.ExtraCard) && player.HasBooster(WestModel.BoosterType.ExtraDraw))
			{
				BoosterBtnGlint.SetActive(false);
			} else
			{
				BoosterBtnGlint.SetActive(true);
			}
		}
		else
		{
			BoosterBG.spriteName = BoosterDisabledBG;	
			BoosterBtnGlint.SetActive(false);		
		}
		
	}

	/// <summary>
	/// Activates the object before SetUpView so the coroutines it may start can run.
	/// </summary>
	protected override void OnOpen ()
	{
		gameObject.SetActive(true);
		Recruit3DCamera.fieldOfView = GetFov();
		GameManager.instance.NotifyClick(null, "saloon-open");
		SetUpView();
		
		SetBoosters();
	}
	
	protected override void OnOpenComplete()
	{
		// Started by name, so StopCoroutine("CooldownTimerTween") would stop it.
		StartCoroutine("CooldownTimerTween");
	}
	
	/// <summary>
	/// Pulses the cooldown box to 1.2 scale over 0.4 s, then back to 1 over 0.1 s.
	/// </summary>
	public IEnumerator CooldownTimerTween()
	{
		TweenScale.Begin(CooldownBoxHolder, 0.4f, new Vector3(1.2f, 1.2f, 1.2f));
		yield return new WaitForSeconds(0.4f);
		TweenScale.Begin(CooldownBoxHolder, 0.1f, Vector3.one);
	}
	
	/// <summary>
	/// Smallest SaloonLevel among all deck data entries with this name. With entries at levels 5
	/// and 3 it returns 3. With none it returns Int32.MaxValue, which would then appear in the
	/// unlock text.
	/// </summary>
	public int GetDeckUnlockLevel(WestModel.DeckName deckName)
	{
		List<WestModel.DeckData> deckData = GameManager.instance.gameEconomyData.DeckData;
		int smallestSaloonLevel = Int32.MaxValue ;  
		for (int i = 0; i < deckData.Count; i++)
		{
			if (deckData[i].Name == deckName)
			{
				if (deckData[i].SaloonLevel < smallestSaloonLevel)
					smallestSaloonLevel = deckData[i].SaloonLevel;
			} 
		}
		return smallestSaloonLevel;
	}
	
	/// <summary>
	/// Prepares the reward-pack offer: only the standard holder stays visible, and it holds a box
	/// for the instant deck type in its ready animation. Opening is left to OnClickStandard.
	/// </summary>
	protected void ShowOpenRewardPack()
	{
		GameManager game = GameManager.instance;
		WestModel.RecruitModel model = game.playerModel.Recruit;
		
		CardsTurned = false;
		ClearDrawnCards();
		DeckStandardHolder.SetActive(true);
		DeckSilverHolder.SetActive(false);
		DeckPremiumHolder.SetActive(false);
		DeckPremium2Holder.SetActive(false);
		OpenHolder.SetActive(false);
		TopContainer.SetActive(false);
		DrawMoreContainer.SetActive(false);
		
		// create the deck under the drawholder
		CardBox deck = CreateDeck(model.CurrentInstantDeckType, DeckStandardHolder, Vector3.zero);
		deck.SetAnimation(DeckReadyAnim);
		StandardTitle.enabled = false;
		StandardName.enabled = false;
		RewardPackLabel.enabled = true;
		
		// With no queued reward packs the deck name is shown. Otherwise the count is list size
		// plus one, so two queued entries show 3.
		if (model.RewardPacks.Count == 0) {
			RewardPackLabel.text = game.GetDeckName(model.CurrentInstantDeckType);			
		}
		else {
			int amount = model.RewardPacks.Count + 1; 
			RewardPackLabel.text = LocalizationManager.GetText("LOC_DECK_TRAINPACKS", amount);
		}
		
		currentDrawStage = DrawStage.OpeningDeck;
	}
	
	/// <summary>
	/// Picks one of three views: a waiting reward pack, the deck choice, or resuming a draw in
	/// progress via ContinueDraw.
	/// </summary>
	void SetUpView()
	{
		WestModel.RecruitModel recruit = GameManager.instance.playerModel.Recruit;
		RarityBadge.SetActive(true);
		
		// show the decks
		if (CanOpenRewardPack())
		{
			RarityBadge.SetActive(false);
			ShowOpenRewardPack();
		} else if (recruit.CurrentInstantDeckType == WestModel.DeckName.None 
			&& recruit.CurrentDrawCount == 1 
			&& !DeckOpened || (recruit.CurrentDrawCount == 1 && GameManager.instance.playerModel.Tutorial.InPremium && TutorialLogic.instance.Running))
		{
			CardsTurned = false;
			ClearDrawnCards();
			DeckStandardHolder.SetActive(true);
			// A non-negative tutorial step means the tutorial is on. Only the standard deck is
			// offered, at the world origin.
			if (GameManager.instance.playerModel.GetTutorialStep() >= 0)
			{
				DeckSilverHolder.SetActive(false);
				DeckPremiumHolder.SetActive(false);
				DeckPremium2Holder.SetActive(false);
				DeckStandardHolder.transform.position = Vector3.zero;
			} else
			{
				DeckSilverHolder.SetActive(true);
				DeckPremiumHolder.SetActive(true);
				DeckPremium2Holder.SetActive(true);
			}
			
			OpenHolder.SetActive(false);
			TopContainer.SetActive(false);
			
			DrawMoreContainer.SetActive(false);
			
			// create the decks
			CreateDecks();
			UpdateLabels();
			
	
			currentDrawStage = DrawStage.OpeningDeck;
		}
		else
		{
			
			// hide decks
			DeckStandardHolder.SetActive(false);
			DeckSilverHolder.SetActive(false);
			DeckPremiumHolder.SetActive(false);
			DeckPremium2Holder.SetActive(false);
			TopContainer.SetActive(true);
			
			OpenHolder.SetActive(false);
			
			DrawMoreContainer.SetActive(false);
		
			// Resuming rebuilds the hand and drawn strip from the model over a frame or more, so
			// it runs as a coroutine.
			StartCoroutine(ContinueDraw());
		}
	}
	
	/// <summary>
	/// Destroys every box, hand card, drawn card and placeholder. SetUpView rebuilds from the model
	/// on the next open.
	/// </summary>
	protected override void OnClose()
	{
		if (GameManager.instance == null)
			return;
		Clear();
		ClearCards();
		ClearDrawnCards();
		ClearDrawnCardHolders();
	}
	
	private void HandleChanged(BaseModel.ModelObject model, string changed, object args)
	{
		if (changed == "boosters")
		{
			// args must be a boxed int for this double cast; any other boxed type throws
			// InvalidCastException.
			WestModel.BoosterType type = (WestModel.BoosterType)(int)args;
			
			if (type == WestModel.BoosterType.ExtraDraw) 
			{
				// An ExtraDraw booster raises the hand count of an unopened draw, so the view is
				// rebuilt to show it.
				DeckOpened = false;
				
				SetBoosters();
				
				SetUpView();
					
			}
			if (type == WestModel.BoosterType.SilverPack || type == WestModel.BoosterType.ExtraCard )
			{
				// A SilverPack or ExtraCard booster bought mid-draw ends that draw the same way
				// the done button does, sending the drawn cards away through NewDeck. If the deck
				// choice is already showing, the view is simply rebuilt.
				if (currentDrawStage != DrawStage.OpeningDeck)
				{
					currentDrawStage = DrawStage.OpeningDeck;
					// remove the draw more container immediately
					if(!TutorialLogic.instance.Running)
						DrawMoreContainer.SetActive(false);
					
					DeckOpened = false;
					
	                AudioManager.PlayEffect(AudioManager.instance.DoneDrawing);
					
					SetBoosters();
					
					
					// StartCoroutine needs an active object, and the screen may be closed when the
					// event arrives.
					if (gameObject.activeSelf)
						StartCoroutine(NewDeck());
				
				}
				else 
				{
					SetBoosters();
					SetUpView();
				}
			}
		}

	}
	
	/// <summary>
	/// Cooldown changes swap the deck between idle and ready animations and refresh the title and
	/// labels.
	/// </summary>
	private void HandleRecruitChanged(BaseModel.ModelObject model, string changed, object args)
	{
		if (changed == "cooldown")
		{
			UpdateLabels();
			SetDeckAnim();
		
		}
	}
	
	/// <summary>
	/// A saloon change can unlock decks or change prices, so labels, boosters and locked colouring
	/// are all refreshed.
	/// </summary>
	private void HandleTownChanged(BaseModel.ModelObject model, string changed, object args)
	{
		if (changed == "saloon")
		{
			UpdateLabels();
			SetBoosters();
			UpdateDeckColor();
		}
	}
	
	/// <summary>
	/// Mirrors the subscriptions made in Start, with the same missing-GameManager guard.
	/// </summary>
	public void OnDestroy()
	{
		if (GameManager.instance == null)
			return;
		GameManager.instance.playerModel.Changed -= HandleChanged;
		GameManager.instance.playerModel.Recruit.Changed -= HandleRecruitChanged;
		GameManager.instance.playerModel.Town.Changed -= HandleTownChanged;
		GameManager.instance.OnOrientationChange -= HandleOnOrientationChange;
	}
	
	public void HandleOnOrientationChange(ScreenOrientation changed, object args)
	{
		Recruit3DCamera.fieldOfView = GetFov();
		// The relayout runs only while the screen is visible; SetUpView positions things anew on
		// the next open.
		if (gameObject.activeInHierarchy && !updatingPositions)
			StartCoroutine(UpdatePositions());	
	}
	
	/// <summary>
	/// Builds the deck choice. The current deck type goes in the standard holder, and each other
	/// deck in its own holder unless it is the current one, in which case that holder is hidden.
	/// Clear first so old boxes are not left behind.
	/// </summary>
	protected void CreateDecks()
	{
		
		
		Clear();
		WestModel.DeckName deck = GameManager.instance.playerModel.Recruit.CurrentDeckType;
		
		bool portrait = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
		
		// Nested ternary: orientation picks P or L, then a current Silver deck picks the NoSilver
		// spot.
		currentDeck = CreateDeck(deck ,DeckStandardHolder, portrait ? deck == WestModel.DeckName.Silver ? PStandardPositionNoSilver : PStandardPosition : deck == WestModel.DeckName.Silver ? LStandardPositionNoSilver : LStandardPosition);
		currentDeck.gameObject.transform.localScale = StandardBoxScale;
		RarityBasic.SetActive(deck != WestModel.DeckName.Silver);
		RaritySilver.SetActive(deck == WestModel.DeckName.Silver);
		if (deck != WestModel.DeckName.Silver)
		{
			CardBox silver = CreateDeck(WestModel.DeckName.Silver, DeckSilverHolder, portrait ? PSilverPosition : LSilverPosition);	
			silver.gameObject.transform.localScale = SilverBoxScale;
		}
		else
			DeckSilverHolder.SetActive(false);
		
		if (deck != WestModel.DeckName.Premium1)
		{
			CardBox premium = CreateDeck(WestModel.DeckName.Premium1, DeckPremiumHolder, portrait ? deck == WestModel.DeckName.Silver ? PPremiumPositionNoSilver : PPremiumPosition : deck == WestModel.DeckName.Silver ? LPremiumPositionNoSilver : LPremiumPosition);
			premium.gameObject.transform.localScale = PremiumBoxScale;	
		}
		else
			DeckPremiumHolder.SetActive(false);
		
		if (deck != WestModel.DeckName.Premium2)
		{
			CardBox premium2 = CreateDeck(WestModel.DeckName.Premium2, DeckPremium2Holder, portrait ? deck == WestModel.DeckName.Silver ? PPremium2PositionNoSilver : PPremium2Position : deck == WestModel.DeckName.Silver ? LPremium2PositionNoSilver : LPremium2Position);
			premium2.gameObject.transform.localScale = Premium2BoxScale;	
		}
		else
			DeckPremium2Holder.SetActive(false);
		
		SetDeckAnim();
	}
	
	/// <summary>
	/// In the tutorial premium step the current deck idles and Premium1 shows ready unless idle is
	/// requested. Outside it Premium1 idles and the current deck follows the cooldown.
	/// </summary>
	public void SetPremiumDeckAnim(bool idle = false)
	{
		WestModel.RecruitModel recruit = GameManager.instance.playerModel.Recruit;
		
		CardBox cardBox = GetDeck(recruit.CurrentDeckType);
		if (GameManager.instance.playerModel.Tutorial.InPremium)
		{
			if (cardBox != null)
				cardBox.SetAnimation(DeckIdleAnim);
			
			cardBox = GetDeck(WestModel.DeckName.Premium1);
			if (cardBox != null)
			{
				if (idle)
					cardBox.SetAnimation(DeckIdleAnim);
				else
					cardBox.SetAnimation(DeckReadyAnim);
			}
		} else
		{
			cardBox = GetDeck(WestModel.DeckName.Premium1);
			if (cardBox != null)
				cardBox.SetAnimation(DeckIdleAnim);
			
			SetDeckAnim();
		}
	}
	
	public float GetFov()
	{
		return 1.0f / ((768 / (Screen.height / Helpers.GetPixelRatio()))) * 20.0f;	
	}
	
	/// <summary>
	/// Does nothing when no box for the current deck exists, for example while a draw is under way.
	/// </summary>
	protected void SetDeckAnim()
	{
		WestModel.RecruitModel recruit = GameManager.instance.playerModel.Recruit;
		
		CardBox cardBox = GetDeck(recruit.CurrentDeckType);
		
		if (cardBox != null)
		{
			if (recruit.CooldownTime != 0)
				cardBox.SetAnimation(DeckIdleAnim);
			else
				cardBox.SetAnimation(DeckReadyAnim);
		}
	}
	
	/// <summary>
	/// Instantiates the matching prefab under holder and moves the holder, not the box, to
	/// position. The tutorial's Basic deck goes to the holder's local origin. The box is flagged as
	/// locked when the economy has no data for it at this saloon level.
	/// </summary>
	protected CardBox CreateDeck(WestModel.DeckName name, GameObject holder, Vector3 position)
	{
		
		WestModel.GameEconomyData ged = GameManager.instance.gameEconomyData;
		
		// find a matching prefab
		GameObject prefab = null;
		for (int i = 0; i < DeckPrefabs.Count; i++)
		{
			if (DeckPrefabs[i].DeckName == name)	
			{
				prefab = Helpers.InstantiateToParent(DeckPrefabs[i].Prefab, holder);
				break;
			}
		}
		
		
		if (name == WestModel.DeckName.Basic && GameManager.instance.playerModel.GetTutorialStep() >= 0)
		{
			holder.transform.localPosition = Vector3.zero;
		} else
			holder.transform.localPosition = position;
		
		CardBox deckBox = prefab.GetComponent<CardBox>();
		deckBox.SetType(name, ged.GetDeckData(name, GetSaloonLevel()) == null);
		
		AnimationClip animation = DeckIdleAnim; 
		
		deckBox.SetAnimation(animation);
		
		if (decks == null)
			decks = new List<CardBox>();
		
		decks.Add(deckBox);
		return deckBox;
	}
	
	/// <summary>
	/// Re-applies the locked flag to every existing box after the saloon level changes.
	/// </summary>
	protected void UpdateDeckColor()
	{
		if (decks == null)
			return;
	
		WestModel.GameEconomyData ged = GameManager.instance.gameEconomyData;
	
		for (int i = 0; i < decks.Count; i++)
		{
			decks[i].SetType(decks[i].DeckName, ged.GetDeckData(decks[i].DeckName, GetSaloonLevel()) == null);
		}
	}
	
	/// <summary>
	/// First box in decks with that name, or null when none matches or decks is null.
	/// </summary>
	protected CardBox GetDeck(WestModel.DeckName deckName)
	{
		if (decks != null)
		{
			for (int i = 0; i < decks.Count; i++)
			{
				if (decks[i].DeckName == deckName)
					return decks[i];	
			}
		}
		return null;
	}
	
	/// <summary>
	/// Background sprite for a draw count. Counts past the list end give an empty string.
	/// </summary>
	public string GetDrawBG(int number)
	{
		if (number - 1 >= DrawAmountBGSpriteNames.Count)
			return string.Empty;
		return DrawAmountBGSpriteNames[number-1];
	}
	
	/// <summary>
	/// Refreshes every label and lock graphic from the model. The draw-count text depends on
	/// whether the tutorial runs and whether it is in its premium step.
	/// </summary>
	public void UpdateLabels()
	{
		GameManager game = GameManager.instance;
		WestModel.GameEconomyData ged = game.gameEconomyData;
		WestModel.RecruitModel recruit = GameManager.instance.playerModel.Recruit;
		
		
		RewardPackLabel.enabled = false;
		StandardName.enabled = true;
		
		// the current selected deck
		StandardName.text = LocalizationManager.GetText("LOC_TM_DECKNAME", game.GetDeckName(recruit.CurrentDeckType));
		
		// the other deck names
		SilverName.text = LocalizationManager.GetText("LOC_TM_DECKNAME", game.GetDeckName(WestModel.DeckName.Silver));
		PremiumName.text = LocalizationManager.GetText("LOC_TM_DECKNAME", game.GetDeckName(WestModel.DeckName.Premium1));
		Premium2Name.text = LocalizationManager.GetText("LOC_TM_DECKNAME", game.GetDeckName(WestModel.DeckName.Premium2));
		
				
		WestModel.BuildingModel building = GameManager.instance.playerModel.Town.GetBuilding(WestModel.BuildingType.Saloon);
		// Assumes the saloon exists; building is dereferenced without a null check.
		if (building.BuildTime == 0 && recruit.CooldownTime == 0)
		{		
			StandardTitle.enabled = false;
		}
		else
		{
			StandardTitle.enabled = true;		
		}
		
		// update counts
		WestModel.DeckData silverDeckData = ged.GetDeckData(WestModel.DeckName.Silver, GetSaloonLevel());
		if (silverDeckData != null)
		{
			
			SilverPriceGold.text = Helpers.FormatNumber(silverDeckData.GoldCost);
			SilverPriceGoods.text = Helpers.FormatNumber(silverDeckData.GoodsCost);
					
		}
		
		WestModel.DeckData premiumDeckData = ged.GetDeckData(WestModel.DeckName.Premium1, GetSaloonLevel());
		if (premiumDeckData != null)
		{
			if (GameManager.instance.playerModel.Tutorial.InPremium)
			{
				PremiumPrice.text = LocalizationManager.GetText("LOC_PREMIUM_FREE");
			}
			else
				PremiumPrice.text = Helpers.FormatNumber(premiumDeckData.DiamondCost);
		}
		
		WestModel.DeckData premium2DeckData = ged.GetDeckData(WestModel.DeckName.Premium2, GetSaloonLevel());
		if (premium2DeckData != null)
		{
			Premium2Price.text = Helpers.FormatNumber(premium2DeckData.DiamondCost);
		}
		
		DrawMorePrice.text = Helpers.FormatNumber(ged.DrawOneMorePrice);
		
		
		// update unlock graphics
		if (ged.GetDeckData(WestModel.DeckName.Silver, GetSaloonLevel()) != null)
		{
			
			SilverDeckPrice.SetActive(true);
			SilverDeckLock.enabled = false;
			SilverDeckUnLock.enabled = false;
			SilverDesc.enabled = true;
			
		}
		else
		{
			SilverDeckPrice.SetActive(false);
			SilverDeckLock.enabled = true;
			SilverDeckUnLock.enabled = true;
			SilverDesc.enabled = false;
			SilverDeckUnLock.text = LocalizationManager.GetText("LOC_SILVER_DECK_LOCKED", GetDeckUnlockLevel(WestModel.DeckName.Silver));
		}
		
		if (ged.GetDeckData(WestModel.DeckName.Premium1, GetSaloonLevel()) != null)
		{
			PremiumDeckPrice.SetActive(true);
			PremiumDeckLock.enabled = false;
			PremiumDeckUnLock.enabled = false;
			PremiumDesc.enabled = true;
			
		}
		else
		{
			PremiumDeckPrice.SetActive(false);
			PremiumDeckLock.enabled = true;
			PremiumDeckUnLock.enabled = true;
			PremiumDesc.enabled = false;
			PremiumDeckUnLock.text = LocalizationManager.GetText("LOC_PREMIUM_DECK_LOCKED", GetDeckUnlockLevel(WestModel.DeckName.Premium1));
		}
		
		if (ged.GetDeckData(WestModel.DeckName.Premium2, GetSaloonLevel()) != null)
		{
			Premium2DeckPrice.SetActive(true);
			Premium2DeckLock.enabled = false;
			Premium2DeckUnLock.enabled = false;
			Premium2Desc.enabled = true;
		}
		else
		{
			Premium2DeckPrice.SetActive(false);
			Premium2DeckLock.enabled = true;
			Premium2DeckUnLock.enabled = true;
			Premium2Desc.enabled = false;
			Premium2DeckUnLock.text = LocalizationManager.GetText("LOC_PREMIUM2_DECK_LOCKED", GetDeckUnlockLevel(WestModel.DeckName.Premium2));
		}
		
		
		// Treasure box at start of the game
		if (TutorialLogic.instance.Running)
		{
			WestModel.PlayerModel player = GameManager.instance.playerModel;
			if (player.Tutorial.InPremium)
			{
				SilverDeckPrice.SetActive(false);
				Premium2DeckPrice.SetActive(false);
				
				// The tutorial premium step shows progress out of a fixed 3, or 4 with ExtraDraw.
				// The current count is capped at 3.
				DrawCount.text = LocalizationManager.GetText("LOC_TM_DRAWCOUNT", Mathf.Min(recruit.CurrentDrawCount, 3), 3 + (player.HasBooster(WestModel.BoosterType.ExtraDraw) ? 1 : 0));
			}
			else
			{
				DrawCount.text = LocalizationManager.GetText("LOC_TM_DRAWCOUNT_TUTORIAL_REVEAL");
			}
			
		}
		else
		{
			// The instant deck, when set, decides the hand count. A bought extra card adds one.
			// Example: 3 hands plus an extra card gives 4, and a CurrentDrawCount of 5 still reads
			// 4 of 4.
			int drawh = GetDrawHands(recruit.CurrentInstantDeckType == WestModel.DeckName.None ? recruit.CurrentDeckType : recruit.CurrentInstantDeckType);
			drawh = recruit.ExtraCardBought ? drawh+1 : drawh;
			DrawCount.text = LocalizationManager.GetText("LOC_TM_DRAWCOUNT", Mathf.Min(recruit.CurrentDrawCount, drawh), drawh);
		}
		
	}
	
	/// <summary>
	/// Replaces the hand with one face-down card per id. Ids come from the instant deck when one is
	/// active, else from the regular deck. continueDraw shows each card's character and rank banner
	/// immediately, for restoring a turned hand.
	/// </summary>
	private void CreateCards(bool continueDraw = false)
	{
		
		ClearCards();
		List<string> cardIds;
		
		if (GameManager.instance.playerModel.Recruit.CurrentInstantDeckType == WestModel.DeckName.None)
		{
			cardIds = GameManager.instance.playerModel.Recruit.Cards;
		}
		else
		{
			cardIds = GameManager.instance.playerModel.Recruit.InstantDeckCards;
		}
		
		drawCards = new List<RecruitCard>();
		
		for (int i = 0; i < cardIds.Count; i++)
		{
			GameObject cardGO = Helpers.InstantiateToParent(RecruitCardPrefab, CardContainer);
			// A 180 degree turn about the up axis shows the card's back; TurnCard later swaps to
			// the face.
			cardGO.transform.rotation = Quaternion.AngleAxis(180.0f, Vector3.up);
			cardGO.layer = LayerMask.NameToLayer("GUI3D");
			SetLayerInChildren(cardGO.transform, LayerMask.NameToLayer("GUI3D"));
			
			// The tutorial arrows are re-parented onto the second card, so they travel with it.
			if (i == 1 && TutorialArrowSelect != null && TutorialArrowSwipe != null)
			{
				TutorialArrowSelect.transform.parent = cardGO.transform;
				TutorialArrowSelect.transform.localPosition = TutorialSelectPosition;
				TutorialArrowSwipe.transform.parent = cardGO.transform;
				TutorialArrowSwipe.transform.localPosition = TutorialSwipePosition;
			}
			
			RecruitCard cGO = cardGO.GetComponent<RecruitCard>();
			
			cGO.SetType(cardIds[i], i);
			// Depth steps of 18 keep each card's widgets above the card before it.
			cGO.SetDepth(i*18);
			
			Clickable card = cardGO.GetComponent<Clickable>();
			SetEventHandler(card,OnClickCard);
			
			cGO.characterSprite.gameObject.SetActive(continueDraw);
			cGO.RankBannerBGSprite.gameObject.SetActive(continueDraw);
			
			drawCards.Add(cGO);
		}
	}
	
	/// <summary>
	/// Destroys all deck boxes and the booster banner. It also removes TweenPosition components
	/// left on the four holders, so an unfinished tween cannot keep moving a holder after new decks
	/// are placed.
	/// </summary>
	protected void Clear()
	{
		if (decks != null)
		{
			for (int i = 0; i < decks.Count; i++)
			{
				if (decks[i] != null)
				{
					Destroy(decks[i].gameObject);
				}
			}
			decks = null;	
		}
		
		TweenPosition[] t = DeckSilverHolder.GetComponents<TweenPosition>();
		
		
		if (t != null)
		{
			for (int i = 0; i < t.Length; i++)
			{
				Destroy(t[i]);	
			}
		}
		
		t = DeckStandardHolder.GetComponents<TweenPosition>();
		
		
		if (t != null)
		{
			for (int i = 0; i < t.Length; i++)
			{
				Destroy(t[i]);	
			}
		}
		
		t = DeckPremiumHolder.GetComponents<TweenPosition>();
		
		
		if (t != null)
		{
			for (int i = 0; i < t.Length; i++)
			{
				Destroy(t[i]);	
			}
		}
		
		t = DeckPremium2Holder.GetComponents<TweenPosition>();
		
		
		if (t != null)
		{
			for (int i = 0; i < t.Length; i++)
			{
				Destroy(t[i]);	
			}
		}
		
		if (BoosterBanner != null && BoosterBanner.gameObject != null)
		{
			Destroy(BoosterBanner.gameObject);
			BoosterBanner = null;
			boosterVisible = false;
			
		}
	}
	
	/// <summary>
	/// The three Clear methods destroy their objects and null the list. Later code rebuilds the
	/// list instead of reusing it.
	/// </summary>
	private void ClearCards()
	{
		
		if (drawCards != null)
		{
			for (int i = 0; i < drawCards.Count; i++)
			{
				if (drawCards[i] != null)
				{
					Destroy(drawCards[i].gameObject);
				}		
			}
			drawCards = null;
		}
	}
	
	private void ClearDrawnCards()
	{
		if (drawnCards != null)
		{
			for (int i = 0; i < drawnCards.Count; i++)
			{
				if (drawnCards[i] != null)
				{
					Destroy(drawnCards[i].gameObject);
				}		
			}	
			drawnCards = null;
		}
	}
	
	private void ClearDrawnCardHolders()
	{
		if (drawnCardPlaceHolders != null)
		{
			for (int i = 0; i < drawnCardPlaceHolders.Count; i++)
			{
				Destroy(drawnCardPlaceHolders[i]);
			}	
			drawnCardPlaceHolders = null;
		}
	}
	
	/// <summary>
	/// One placeholder per draw hand of the active deck, laid out with the drawn-strip formula.
	/// Slot 0 sits one DrawnCardOffset from the base.
	/// </summary>
	private void CreateDrawnCardHolders()
	{
		WestModel.RecruitModel recruit = GameManager.instance.playerModel.Recruit;
		ClearDrawnCardHolders();
		drawnCardPlaceHolders = new List<GameObject>();
		
		for (int i = 0; i < GetDrawHands(recruit.CurrentInstantDeckType == WestModel.DeckName.None ? recruit.CurrentDeckType : recruit.CurrentInstantDeckType ); i++)
		{
			GameObject cardPlaceholder = Helpers.InstantiateToParent(DrawCardHolderPrefab, CardContainer);
			cardPlaceholder.layer = LayerMask.NameToLayer("GUI3D");
			SetLayerInChildren(cardPlaceholder.transform, LayerMask.NameToLayer("GUI3D"));
			
			cardPlaceholder.transform.localPosition = new Vector3(GetAnchorPosition(DrawnCardAnchor).x + DrawnCardPosition.x + (i+1) * DrawnCardOffset.x,
				GetAnchorPosition(DrawnCardAnchor).y + DrawnCardPosition.y + (i+1) * DrawnCardOffset.y,
				GetAnchorPosition(DrawnCardAnchor).z + DrawnCardPosition.z + (i+1) * DrawnCardOffset.z);
			cardPlaceholder.transform.localRotation = Quaternion.Euler(DrawnCardRotation);
			drawnCardPlaceHolders.Add(cardPlaceholder);
		}
	}
	
	/// <summary>
	/// Re-applies the drawn-strip positions after the screen size changes, since the anchor depends
	/// on it.
	/// </summary>
	private void UpdateDrawnCardHolders()
	{
		if (drawnCardPlaceHolders != null)
		{
			for (int i = 0; i < drawnCardPlaceHolders.Count; i++)
			{
				GameObject go = drawnCardPlaceHolders[i];
				go.transform.localPosition = new Vector3(GetAnchorPosition(DrawnCardAnchor).x + DrawnCardPosition.x + (i+1) * DrawnCardOffset.x,
				GetAnchorPosition(DrawnCardAnchor).y + DrawnCardPosition.y + (i+1) * DrawnCardOffset.y,
				GetAnchorPosition(DrawnCardAnchor).z + DrawnCardPosition.z + (i+1) * DrawnCardOffset.z);
			}
		}
	}
	
	/// <summary>
	/// Tweens each hand card to its fan position over 0.5 s. The layout lists exist only for 1 to 4
	/// cards; any other count gives an empty list, which the indexing here cannot use.
	/// </summary>
	private void FanOutCards()
	{
		AudioManager.PlayEffect(AudioManager.instance.FanOutCards);
		if (drawCards != null)
		{
			List<Vector3> swipePositions = GetSwipeCardPositions(drawCards.Count);
			List<Quaternion> swipeRotations = GetSwipeCardRotations(drawCards.Count);
						
			for (int i = 0; i < drawCards.Count; i++)
			{
				RecruitCard card = drawCards[i];
				TweenPosition.Begin(card.gameObject, 0.5f, swipePositions[i]);
				TweenRotation.Begin(card.gameObject, 0.5f, swipeRotations[i]);
			}
		}
	}
	
	/// <summary>
	/// Picks the layout list by count and orientation. Counts outside 1 to 4 return a new empty
	/// list.
	/// </summary>
	public List<Vector3> GetTurnedCardPositions(int cardAmount)
	{
		bool portrait = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
		
		List<Vector3> positions = new List<Vector3>();
        switch(cardAmount)
        {
          case 1:
              positions = portrait ? CardTurnedPositionP1 : CardTurnedPositionL1;
              break;
          case 2:
              positions = portrait ? CardTurnedPositionP2 : CardTurnedPositionL2;
              break;
          case 3:
              positions = portrait ? CardTurnedPositionP3 : CardTurnedPositionL3;
              break;
          case 4:
              positions = portrait ? CardTurnedPositionP4 : CardTurnedPositionL4;
              break;
        }
		return positions;
	}
	
	public List<Vector3> GetFinalCardPositions(int cardAmount)
	{
		bool portrait = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
		
		List<Vector3> positions = new List<Vector3>();
        switch(cardAmount)
        {
          case 1:
              positions = portrait ? CardFinalPositionP1 : CardFinalPositionL1;
              break;
          case 2:
              positions = portrait ? CardFinalPositionP2 : CardFinalPositionL2;
              break;
          case 3:
              positions = portrait ? CardFinalPositionP3 : CardFinalPositionL3;
              break;
          case 4:
              positions = portrait ? CardFinalPositionP4 : CardFinalPositionL4;
              break;
        }
		return positions;
	}
	
	/// <summary>
	/// Same selection as the position lists, with each Euler vector turned into a quaternion.
	/// </summary>
	public List<Quaternion> GetFinalCardRotation(int cardAmount)
	{
		bool portrait = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
		
		List<Vector3> vectors = new List<Vector3>();
        switch(cardAmount)
        {
          case 1:
              vectors = portrait ? CardFinalRotationP1 : CardFinalRotationL1;
              break;
          case 2:
              vectors = portrait ? CardFinalRotationP2 : CardFinalRotationL2;
              break;
          case 3:
              vectors = portrait ? CardFinalRotationP3 : CardFinalRotationL3;
              break;
          case 4:
              vectors = portrait ? CardFinalRotationP4 : CardFinalRotationL4;
              break;
        }
		
		List<Quaternion> quaternions = new List<Quaternion>();
		for (int i = 0; i < vectors.Count; i++)
		{
			quaternions.Add(Quaternion.Euler(vectors[i]));	
		}
		
		return quaternions;
	}
	
	public List<Vector3> GetSwipeCardPositions(int cardAmount)
	{
		List<Vector3> positions = new List<Vector3>();
        switch(cardAmount)
        {
          case 1:
              positions = CardSwipePosition1;
              break;
          case 2:
              positions = CardSwipePosition2;
              break;
          case 3:
              positions = CardSwipePosition3;
              break;
          case 4:
              positions = CardSwipePosition4;
              break;
        }
		return positions;
	}
	
	public List<Quaternion> GetSwipeCardRotations(int cardAmount)
	{
		List<Quaternion> quaternions = new List<Quaternion>();
		List<Vector3> vectors = new List<Vector3>();
        switch(cardAmount)
        {
          case 1:
              vectors = CardSwipeRotation1;
              break;
          case 2:
              vectors = CardSwipeRotation2;
              break;
          case 3:
              vectors = CardSwipeRotation3;
              break;
          case 4:
              vectors = CardSwipeRotation4;
              break;
        }
		
		for (int i = 0; i < vectors.Count; i++)
		{
			quaternions.Add(Quaternion.Euler(vectors[i]));	
		}
		
		return quaternions;
	}
	
	/// <summary>
	/// Moves each card along its turn path from where it is now to its turned spot, tilting it at
	/// random within DrawCardMaxRotation. Cards are staggered so the last starts first. With 3
	/// cards and a 0.2 s step, the delays are 0.4, 0.2 and 0.
	/// </summary>
	private void TurnCards()
	{
		if (drawCards != null)
		{
			List<Vector3> positions = GetTurnedCardPositions(drawCards.Count);
			for (int i = 0; i < drawCards.Count; i++)
			{
				RecruitCard card = drawCards[i];
				
				// The turn path's end points are rewritten per card, so the same path assets serve
				// every hand.
				CardTurnPathLastPoint[i].gameObject.transform.localPosition = positions[i];
				CardTurnPathFirstPoint[i].gameObject.transform.localPosition = card.gameObject.transform.localPosition;
                LeanTween.move(card.gameObject, CardTurnPath[i].vec3, CardTurnTime).setEase(CardTurnEase).setDelay((drawCards.Count - 1 - i) * CardTurnDelay);
				
				TweenRotation tweenrotation = TweenRotation.Begin(card.gameObject, CardTurnTime, Quaternion.AngleAxis(UnityEngine.Random.Range(DrawCardMaxRotation.x, DrawCardMaxRotation.y), Vector3.back));
				tweenrotation.delay = (drawCards.Count - 1 - i) * CardTurnDelay;
				
				// The face is revealed halfway through each card's move, when it is edge-on.
				StartCoroutine(TurnCard(i, (drawCards.Count - 1 - i) * CardTurnDelay + CardTurnTime * 0.5f));
			}
		}
		
	}
	
	/// <summary>
	/// Looks the card up by index after the wait, so the hand must not be replaced while turns are
	/// pending.
	/// </summary>
	private IEnumerator TurnCard(int i, float delay)
	{
		yield return new WaitForSeconds(delay);
		RecruitCard card = drawCards[i];
		
		card.characterSprite.gameObject.SetActive(true);
		card.RankBannerBGSprite.gameObject.SetActive(true);
		
		card.SetBackface(false);
		card.SetDepth(drawCards.Count - 1 - i * 18);
	}
	 
	/// <summary>
	/// Moves face-up cards to the current orientation's turned layout without turning them again.
	/// </summary>
	private void UpdateSelectCards()
	{
		if (drawCards != null)
		{
			List<Vector3> positions = GetTurnedCardPositions(drawCards.Count);
			for (int i = 0; i < drawCards.Count; i++)
			{
				RecruitCard card = drawCards[i];
				TweenPosition.Begin(card.gameObject, 0.5f, positions[i]);
			}
		}
	}
	
	/// <summary>
	/// Places a restored hand directly in its turned layout, face up, with no animation.
	/// </summary>
	private void SetSelectCards()
	{
		if (drawCards != null)
		{
			List<Vector3> positions = GetTurnedCardPositions(drawCards.Count);
			for (int i = 0; i < drawCards.Count; i++)
			{
				RecruitCard card = drawCards[i];
				card.gameObject.transform.localPosition = positions[i];
				card.gameObject.transform.rotation = Quaternion.AngleAxis(-180.0f, Vector3.up);
				card.gameObject.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(DrawCardMaxRotation.x, DrawCardMaxRotation.y), Vector3.back);
				card.SetBackface(false);
			}
		}
	}
	
	/// <summary>
	/// Tweens drawn cards back to their strip slots after the screen size changes.
	/// </summary>
	private void UpdateDrawnCards()
	{
		if (drawnCards != null)
		{
			for (int i = 0; i < drawnCards.Count; i++)
			{
				RecruitCard card = drawnCards[i];
				TweenPosition.Begin(card.gameObject, 0.5f, new Vector3(
					GetAnchorPosition(DrawnCardAnchor).x + DrawnCardPosition.x + (i+1) * DrawnCardOffset.x,
					GetAnchorPosition(DrawnCardAnchor).y + DrawnCardPosition.y + (i+1) * DrawnCardOffset.y,
					GetAnchorPosition(DrawnCardAnchor).z + DrawnCardPosition.z + (i+1) * DrawnCardOffset.z));
			}
		}
	}
	
	/// <summary>
	/// Results layout relayout. A placed banner adds one slot, so three cards plus a banner use the
	/// four-card layout with the banner in the last slot.
	/// </summary>
	private void UpdateDrawMoreCards()
	{
		if (drawnCards != null)
		{
			int totalCards = drawnCards.Count;
			
			if (boosterVisible && BoosterBanner != null)
				totalCards++;
			
			List<Vector3> positions = GetFinalCardPositions(totalCards);
			for (int i = 0; i < drawnCards.Count; i++)
			{
				RecruitCard card = drawnCards[i];
				TweenPosition.Begin(card.gameObject, 0.5f, positions[i]);
			}
		}
	}
	
	/// <summary>
	/// Waits for any running transition, then re-lays out the objects that belong to the current
	/// stage for the new orientation.
	/// </summary>
	public IEnumerator UpdatePositions()
	{
		updatingPositions = true;
		
		while(InTransition)
			yield return null;
		
		bool portrait = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
	
		
		switch(currentDrawStage)
		{
			case DrawStage.OpeningDeck:
				
				// A waiting reward pack sits at the origin of the standard holder, so the deck
				// spots are not tweened.
				if(!CanOpenRewardPack())
				{
				
					WestModel.DeckName deck = GameManager.instance.playerModel.Recruit.CurrentDeckType;
				
					if (GameManager.instance.playerModel.GetTutorialStep() >= 0)
					{
						TweenPosition.Begin(DeckStandardHolder, 0.5f, Vector3.zero);
					} else
						TweenPosition.Begin(DeckStandardHolder, 0.5f, portrait ? deck == WestModel.DeckName.Silver ? PStandardPositionNoSilver : PStandardPosition : deck == WestModel.DeckName.Silver ? LStandardPositionNoSilver : LStandardPosition);
				
					TweenPosition.Begin(DeckSilverHolder, 0.5f, portrait ? PSilverPosition : LSilverPosition);
					TweenPosition.Begin(DeckPremiumHolder, 0.5f, portrait ? deck == WestModel.DeckName.Silver ? PPremiumPositionNoSilver : PPremiumPosition : deck == WestModel.DeckName.Silver ? LPremiumPositionNoSilver : LPremiumPosition);
					TweenPosition.Begin(DeckPremium2Holder, 0.5f, portrait ? deck == WestModel.DeckName.Silver ? PPremium2PositionNoSilver : PPremium2Position : deck == WestModel.DeckName.Silver ? LPremium2PositionNoSilver : LPremium2Position);
				}
				
				break;
				
			
			case DrawStage.Swiping:
				FanOutCards();
				UpdateDrawnCards();
				UpdateDrawnCardHolders();
				break;
				
			case DrawStage.SelectingCard:
				UpdateSelectCards();
				UpdateDrawnCards();
				UpdateDrawnCardHolders();
				break;
				
			// The results layout also moves the draw-more, done and share buttons and the banner.
			case DrawStage.ShowingAd:
				UpdateDrawMoreCards();
				clickableDrawMore.gameObject.transform.localPosition = portrait ? DrawMoreButtonPositionP : DrawMoreButtonPositionL;
				if (boosterVisible && BoosterBanner != null)
				{
					List<Vector3> positions = GetFinalCardPositions(drawnCards.Count+1);
					TweenPosition tween = TweenPosition.Begin(BoosterBanner.gameObject, 0.5f, positions[positions.Count - 1]);
					tween.delay = 0.0f;		
				}
			
				clickableDone.gameObject.transform.localPosition = portrait ? DoneButtonPositionP : DoneButtonPositionL;
				ShareButton.transform.localPosition = portrait ? ShareButtonPositionP : ShareButtonPositionL;
				break;
			case DrawStage.None:
				break;
		}
		
		updatingPositions = false;
	}
	
	/// <summary>
	/// Opens the current regular deck. The box flies and rotates along the open path while the
	/// other holders fly off. After StandardOpenTime it bursts, the box is destroyed and the hand
	/// is created. One second later the hand fans out with its placeholders, and half a second
	/// after that swiping starts.
	/// </summary>
	protected IEnumerator DeckOpen()
	{
		InTransition = true;
		
		bool portrait = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
		
		currentDeck.StopAnimation();
		
		OpenHolder.SetActive(true);
		
		// The box is taken out of its holder before the holder is hidden, so it stays visible.
		Transform deckTransform = GetDeck(currentDeck.DeckName).transform;
		deckTransform.parent = CenterOffSet.transform;
		DeckStandardHolder.SetActive(false);
		
		TweenRotation.Begin(deckTransform.gameObject, StandardOpenTime, Quaternion.Euler(new Vector3(90.0f, 180.0f, 0.0f)));
		LeanTween.move(deckTransform.gameObject, portrait ? StandardOpenPathP.vec3 : StandardOpenPathL.vec3, StandardOpenTime).setEase(StandardOpenEase);
		
		// Each remove path starts where its holder currently is, so the fly-off starts without a
		// jump.
		SilverPackRemovePath.transform.localPosition = DeckSilverHolder.transform.localPosition;
		PremiumPackRemovePath.transform.localPosition = DeckPremiumHolder.transform.localPosition;
		Premium2PackRemovePath.transform.localPosition = DeckPremium2Holder.transform.localPosition;
		
		LeanTween.move(DeckSilverHolder, SilverPackRemovePath.vec3, PackRemoveTime).setEase(RemovePacksEase);
		LeanTween.move(DeckPremiumHolder, PremiumPackRemovePath.vec3, PackRemoveTime).setEase(RemovePacksEase);
		LeanTween.move(DeckPremium2Holder, Premium2PackRemovePath.vec3, PackRemoveTime).setEase(RemovePacksEase);
		
		AudioManager.PlayEffect(AudioManager.instance.OpenRegularPack);
		
		yield return new WaitForSeconds(StandardOpenTime);
		
		Helpers.InstantiateToParent(PackBlowupPrefab, CenterOffSet);
		
		// Removing the box from decks before destroying it stops GetDeck from returning a
		// destroyed object.
		decks.Remove(deckTransform.gameObject.GetComponent<CardBox>());
		Destroy(deckTransform.gameObject);
		
		CreateCards();
		
		yield return new WaitForSeconds(1.0f);
		
		FanOutCards();
		CreateDrawnCardHolders();
		
		yield return new WaitForSeconds(0.5f);
		
		currentDrawStage = DrawStage.Swiping;
		
		InTransition = false;
	}
	
	/// <summary>
	/// True only when a reward pack is flagged open in the model, an instant deck is set, no card
	/// has been picked yet, and no deck has been opened in this view.
	/// </summary>
	protected bool CanOpenRewardPack()
	{
		WestModel.RecruitModel model = GameManager.instance.playerModel.Recruit;
		if (model.RewardPackOpen && model.CurrentInstantDeckType != WestModel.DeckName.None && model.CurrentDrawCount == 1 && !DeckOpened)
		{
			return true; 
		}
		return false;
	}
	
	
	/// <summary>
	/// Same sequence as DeckOpen for the reward pack's box, with no rotation and without moving
	/// other holders.
	/// </summary>
	protected IEnumerator OpenRewardPack()
	{
		InTransition = true;
		
		RewardPackEffect.SetActive(false);
		OpenHolder.SetActive(true);

		WestModel.RecruitModel recruit = GameManager.instance.playerModel.Recruit;
		CardBox deck = GetDeck(recruit.CurrentInstantDeckType);
		deck.StopAnimation();
		deck.transform.parent = CenterOffSet.transform;
		DeckStandardHolder.SetActive(false);
		
		LeanTween.move(deck.gameObject, RewardPackOpenPath.vec3, RewardPackOpenTime).setEase(RewardPackOpenEase);
		
		AudioManager.PlayEffect(AudioManager.instance.OpenTrainPack);
		
		yield return new WaitForSeconds(RewardPackOpenTime);
		
		Helpers.InstantiateToParent(PackBlowupPrefab, CenterOffSet);
		
		decks.Remove(deck);
		Destroy(deck.gameObject);
		
		CreateCards();
		
		yield return new WaitForSeconds(1.0f);
		
		FanOutCards();
		CreateDrawnCardHolders();
		
		yield return new WaitForSeconds(0.5f);
		
		currentDrawStage = DrawStage.Swiping;
		
		InTransition = false;
	}
	
	
	/// <summary>
	/// Opens Premium1 while the standard, silver and Premium2 holders fly off. The box rotates,
	/// scales to the standard size and flies a path that depends on whether the current deck is
	/// Silver. The top container and labels are shown before the burst.
	/// </summary>
	protected IEnumerator PremiumDeckOpen()
	{
		InTransition = true;
		
		OpenHolder.SetActive(true);
		
		bool portrait = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
				
		LeanTween.move(DeckSilverHolder, SilverPackRemovePath.vec3, PackRemoveTime).setEase(RemovePacksEase);
		LeanTween.move(DeckStandardHolder, StandardPackRemovePath.vec3, PackRemoveTime).setEase(RemovePacksEase);
		LeanTween.move(DeckPremium2Holder, Premium2PackRemovePath.vec3, PackRemoveTime).setEase(RemovePacksEase);
		
		CardBox deck = GetDeck(WestModel.DeckName.Premium1);
		deck.StopAnimation();
		deck.transform.parent = CenterOffSet.transform;
		DeckPremiumHolder.SetActive(false);
	
		
		TweenRotation.Begin(deck.gameObject, PremiumOpenTime, Quaternion.Euler(new Vector3(90.0f, 180.0f, 0.0f)));
		LeanTween.move(deck.gameObject, GameManager.instance.playerModel.Recruit.CurrentDeckType == WestModel.DeckName.Silver ? portrait ? PremiumNoSilverOpenPathP.vec3 : PremiumNoSilverOpenPathL.vec3 : portrait ? PremiumOpenPathP.vec3 : PremiumOpenPathL.vec3, PremiumOpenTime).setEase(PremiumOpenEase);
		TweenScale.Begin(deck.gameObject, PremiumOpenTime, StandardBoxScale);
		
	  	AudioManager.PlayEffect(AudioManager.instance.OpenPremiumPack);
		
		TopContainer.SetActive(true);
		UpdateLabels();
		
		yield return new WaitForSeconds(PremiumOpenTime);
		
		Helpers.InstantiateToParent(PackBlowupPrefab, CenterOffSet);
		decks.Remove(deck);
		Destroy(deck.gameObject);
		
		CreateCards();
		
		yield return new WaitForSeconds(1.0f);
		
		FanOutCards();
		CreateDrawnCardHolders();
		
		yield return new WaitForSeconds(0.5f);
		
		currentDrawStage = DrawStage.Swiping;
		
		InTransition = false;
	}
	
	/// <summary>
	/// Premium2 version of PremiumDeckOpen, with its own path set, time and ease.
	/// </summary>
	protected IEnumerator Premium2DeckOpen()
	{
		InTransition = true;
		
		
		OpenHolder.SetActive(true);
		
		bool portrait = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
		
		LeanTween.move(DeckSilverHolder, SilverPackRemovePath.vec3, PackRemoveTime).setEase(RemovePacksEase);
		LeanTween.move(DeckStandardHolder, StandardPackRemovePath.vec3, PackRemoveTime).setEase(RemovePacksEase);
		LeanTween.move(DeckPremiumHolder, PremiumPackRemovePath.vec3, PackRemoveTime).setEase(RemovePacksEase);
		
		CardBox deck = GetDeck(WestModel.DeckName.Premium2);
		deck.StopAnimation();
		deck.transform.parent = CenterOffSet.transform;
		DeckPremium2Holder.SetActive(false);
	
		TweenRotation.Begin(deck.gameObject, Premium2OpenTime, Quaternion.Euler(new Vector3(90.0f, 180.0f, 0.0f)));
		LeanTween.move(deck.gameObject, GameManager.instance.playerModel.Recruit.CurrentDeckType == WestModel.DeckName.Silver ? portrait ? Premium2NoSilverOpenPathP.vec3 : Premium2NoSilverOpenPathL.vec3 : portrait ? Premium2OpenPathP.vec3 : Premium2OpenPathL.vec3, Premium2OpenTime).setEase(Premium2OpenEase);
		TweenScale.Begin(deck.gameObject, Premium2OpenTime, StandardBoxScale);
		
	  	AudioManager.PlayEffect(AudioManager.instance.OpenPremiumPack);
		
		TopContainer.SetActive(true);
		
		UpdateLabels();
		yield return new WaitForSeconds(Premium2OpenTime);
		
		Helpers.InstantiateToParent(PackBlowupPrefab, CenterOffSet); 
		
		decks.Remove(deck);
		Destroy(deck.gameObject);
		
		CreateCards();
		
		yield return new WaitForSeconds(1.0f);
		
		FanOutCards();
		CreateDrawnCardHolders();
		
		yield return new WaitForSeconds(0.5f);
		
		currentDrawStage = DrawStage.Swiping;
		
		InTransition = false;
	}
	
	/// <summary>
	/// The wait covers the latest finish: CardTurnTime 0.5 plus 3 cards at 0.2 gives 1.1 s, while
	/// the last card ends at 0.4 + 0.5 = 0.9 s.
	/// </summary>
	protected IEnumerator ShowCards()
	{
		InTransition = true;
		
		AudioManager.PlayEffect(AudioManager.instance.TurnCards);

		
		TurnCards();
		
		yield return new WaitForSeconds(CardTurnTime + drawCards.Count * CardTurnDelay);
		
		currentDrawStage = DrawStage.SelectingCard;
		
		InTransition = false;		
		
		// Share is hidden during the tutorial.
		ShareButton.SetActive(GameManager.instance.playerModel.GetTutorialStep() < 0);
		if (GameManager.instance.playerModel.GetTutorialStep() >= 0)
		{
			// Centres the done button by changing the public position fields themselves, so the
			// change lasts for this component's lifetime.
			DoneButtonPositionL.x = 0.0f;
			DoneButtonPositionP.x = 0.0f;
		}
	}
	
	
	
	/// <summary>
	/// Upgrade to silver. The silver box flies to the centre spot while the standard and premium
	/// holders move to their NoSilver spots. The old current box is destroyed at 90% of the time,
	/// and the silver box is parented to the standard holder at the end.
	/// </summary>
	protected IEnumerator DeckChangeAnimation(CardBox cardBox)
	{
		InTransition = true;
		
		bool portrait = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
		cardBox.StopAnimation();
		cardBox.transform.parent = CenterOffSet.transform;

		LeanTween.move(cardBox.gameObject, portrait ? SilverPackUpgradePathP.vec3 : SilverPackUpgradePathL.vec3, SilverPackUpgradeTime).setEase(SilverPacksUpgradeEase);
		TweenScale.Begin(cardBox.gameObject, SilverPackUpgradeTime, StandardBoxScale);
		Helpers.InstantiateToParent(PackUpgradeFXPrefab, DeckStandardHolder);
	
		WestModel.DeckName deck = GameManager.instance.playerModel.Recruit.CurrentDeckType;
		
		
		TweenPosition.Begin(DeckStandardHolder, SilverPackUpgradeTime, portrait ? deck == WestModel.DeckName.Silver ? PStandardPositionNoSilver : PStandardPosition : deck == WestModel.DeckName.Silver ? LStandardPositionNoSilver : LStandardPosition);
		TweenPosition.Begin(DeckPremiumHolder, SilverPackUpgradeTime, portrait ? deck == WestModel.DeckName.Silver ? PPremiumPositionNoSilver : PPremiumPosition : deck == WestModel.DeckName.Silver ? LPremiumPositionNoSilver : LPremiumPosition);
		
		AudioManager.PlayEffect(AudioManager.instance.OpenRegularPack);
		
		yield return new WaitForSeconds(SilverPackUpgradeTime * 0.9f);
		
		if (currentDeck != null)
		{
			decks.Remove(currentDeck);
			Destroy(currentDeck.gameObject);
		}
		
		yield return new WaitForSeconds(SilverPackUpgradeTime * 0.1f);
		
		cardBox.transform.parent = DeckStandardHolder.transform;
		currentDeck = cardBox;
		UpdateLabels();
		SetDeckAnim();
		
		currentDrawStage = DrawStage.OpeningDeck;
		
		InTransition = false;
	}
	
	/// <summary>
	/// Rebuilds the drawn strip from Recruit.SelectedCards in pick order, face up, at slot i with
	/// the strip formula. A null list leaves the strip empty.
	/// </summary>
	protected void LoadDrawnCards()
	{
		drawnCards = new List<RecruitCard>();
		
		List<string> cards = GameManager.instance.playerModel.Recruit.SelectedCards; 
		
		if (cards != null)
		{
			for (int i = 0; i < cards.Count; i++)
			{
				GameObject cardGO = Helpers.InstantiateToParent(RecruitCardPrefab, CardContainer);
				cardGO.layer = LayerMask.NameToLayer("GUI3D");
				SetLayerInChildren(cardGO.transform, LayerMask.NameToLayer("GUI3D"));
				
				RecruitCard cGO = cardGO.GetComponent<RecruitCard>();
				
				cardGO.transform.localScale = DrawnCardScale;
				cardGO.transform.localRotation = Quaternion.Euler(DrawnCardRotation);
				cardGO.transform.localPosition = new Vector3(GetAnchorPosition(DrawnCardAnchor).x + DrawnCardPosition.x + (i+1) * DrawnCardOffset.x,
					GetAnchorPosition(DrawnCardAnchor).y + DrawnCardPosition.y + (i+1) * DrawnCardOffset.y,
					GetAnchorPosition(DrawnCardAnchor).z + DrawnCardPosition.z + (i+1) * DrawnCardOffset.z);
				
				cGO.SetType(cards[i], i);
				
				cGO.SetDepth(i*18);
				cGO.SetBackface(false);
				drawnCards.Add(cGO);
			}
		}
	}
	
	/// <summary>
	/// Moves the picked card into the next strip slot. Because the card is added first, its slot
	/// factor is drawnCards.Count, the same as placeholder index Count - 1. The rest of the hand
	/// slides off at twice the screen width in points, and a fresh hand is dealt and fanned.
	/// </summary>
	protected IEnumerator NextDraw(RecruitCard selectedCard)
	{
		InTransition = true;
		
		if (drawnCards == null)
		{
			drawnCards = new List<RecruitCard>();
		}
		
		drawCards.Remove(selectedCard);
		selectedCard.SetDepth(drawnCards.Count*18);
		drawnCards.Add(selectedCard);
		
		selectedCard.gameObject.transform.parent = CardContainer.transform;
		
		TweenPosition tween = TweenPosition.Begin(selectedCard.gameObject, 0.5f, new Vector3(GetAnchorPosition(DrawnCardAnchor).x + DrawnCardPosition.x + (drawnCards.Count) * DrawnCardOffset.x,
					GetAnchorPosition(DrawnCardAnchor).y + DrawnCardPosition.y + (drawnCards.Count) * DrawnCardOffset.y,
					GetAnchorPosition(DrawnCardAnchor).z + DrawnCardPosition.z + (drawnCards.Count) * DrawnCardOffset.z));
		tween.delay = 0.0f;
		
		TweenScale scale = TweenScale.Begin(selectedCard.gameObject, 0.5f, DrawnCardScale);
		scale.delay = 0.0f;
		
		TweenRotation rotation = TweenRotation.Begin(selectedCard.gameObject, 0.5f, Quaternion.Euler(DrawnCardRotation));
		rotation.delay = 0.0f;
		

		for (int i = 0; i < drawCards.Count; i++)
		{
			TweenPosition turnOut = TweenPosition.Begin(drawCards[i].gameObject, 0.5f, new Vector3(Screen.width/Helpers.GetPixelRatio()*2.0f, drawCards[i].gameObject.transform.localPosition.y, drawCards[i].gameObject.transform.localPosition.z));
		
			turnOut.delay = 0.0f;
		}


		yield return new WaitForSeconds(0.5f);
		
		// CreateCards reads the model's card list again, so the new hand reflects what the recruit
		// command left there.
		ClearCards();
		CreateCards();
		FanOutCards();
		
		OpenHolder.SetActive(true);
		
		UpdateLabels();
		
		yield return new WaitForSeconds(0.5f);
		
		currentDrawStage = DrawStage.Swiping;
		
		InTransition = false;
	}
	
	/// <summary>
	/// Restores a draw after the screen reopens. An unturned hand is fanned out again; a turned one
	/// is rebuilt face up in place, with no open holder, ready for selection.
	/// </summary>
	protected IEnumerator ContinueDraw()
	{
		
		InTransition = true;
		
		// Clear stuff that is there by default
		Clear();
		ClearCards();
		ClearDrawnCards();
		
		CreateCards();
		LoadDrawnCards();
		
		if (!CardsTurned)
		{
			FanOutCards();
			CreateDrawnCardHolders();
		
			OpenHolder.SetActive(true);
			
			UpdateLabels();
			
			yield return new WaitForSeconds(0.5f);
			currentDrawStage = DrawStage.Swiping;
		}
		else
		{
			OpenHolder.SetActive(false);
			
			//set the cards
			CreateCards(true);
			SetSelectCards();
			CreateDrawnCardHolders();
			
			UpdateLabels();
			
			currentDrawStage = DrawStage.SelectingCard;
		}
		
		
		
		InTransition = false;
	}
	

	/// <summary>
	/// Decides whether to offer a banner. It is skipped below the configured saloon level, during
	/// the tutorial, with full housing, or when an instant deck draw already has ExtraDraw or a
	/// bought extra card. Otherwise it returns true at most once per interval. Returning true
	/// stores the current LifeTime, so each call that passes uses up the slot.
	/// </summary>
	public bool IsBannerTime()
	{
		WestModel.PlayerModel player = GameManager.instance.playerModel;
		WestModel.BuildingModel normalDraw = player.Town.GetBuilding(WestModel.BuildingType.Saloon);
		
		if (normalDraw == null || (normalDraw != null && normalDraw.Level < GameManager.instance.gameEconomyData.BoosterBannerSaloonLevel) || TutorialLogic.instance.Running)
			return false;
		
			
		if (player.Troops.Cards.Count >= player.GetHousingSpace())
			return false;
		
		if ((player.HasBooster(WestModel.BoosterType.ExtraDraw) || player.Recruit.ExtraCardBought)
			&& player.Recruit.CurrentInstantDeckType != WestModel.DeckName.None)
			return false;
		
			
		string lastTime = DrillPlayerPrefs.GetString("BannerBoosterShowTime", string.Empty);
		
		long time = 0L;
		// An empty or unparsable stored value leaves time at 0, so the first check passes once
		// LifeTime reaches the interval.
		Int64.TryParse(lastTime, out time);
		
		// The interval is multiplied by 1000 before comparison. An interval of 300 needs a
		// LifeTime gap of 300000.
		if (player.LifeTime - time >= GameManager.instance.gameEconomyData.BoosterBannerInterval * 1000)
		{
			DrillPlayerPrefs.SetString("BannerBoosterShowTime", player.LifeTime.ToString());
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Brings the draw-more button back when neither an extra card nor ExtraDraw is owned. It
	/// assumes a banner exists.
	/// </summary>
	public void RemoveBoosterBanner()
	{
		if (!GameManager.instance.playerModel.Recruit.ExtraCardBought && !GameManager.instance.playerModel.HasBooster(WestModel.BoosterType.ExtraDraw))
		{
			clickableDrawMore.gameObject.SetActive(true);
		}
		Destroy(BoosterBanner.gameObject);
		BoosterBanner = null;
	}
	
	/// <summary>
	/// Builds the results layout after the last pick. It chooses between the draw-more button and a
	/// banner, moves the pick into the drawn list, sends the rest of the hand off screen, and
	/// tweens every drawn card, plus the banner, into the final layout sized for that total.
	/// </summary>
	protected IEnumerator ShowAd(RecruitCard selectedCard)
	{
		if (TutorialLogic.instance.Running && !GameManager.instance.playerModel.Tutorial.InPremium)
		{
			DrawCount.text = string.Empty;	
		}
		
		InTransition = true;
		
		bool portrait = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
		WestModel.PlayerModel player = GameManager.instance.playerModel;

		bool showTime = IsBannerTime();
		// The draw-more button and a banner never show together. The button also needs neither an
		// extra card nor ExtraDraw.
		bool showClickableDrawMore = !showTime && !player.Recruit.ExtraCardBought && !player.HasBooster(WestModel.BoosterType.ExtraDraw);
		clickableDrawMore.gameObject.SetActive(showClickableDrawMore);
		if (showClickableDrawMore)
			clickableDrawMore.gameObject.transform.localPosition = portrait ? DrawMoreButtonPositionP : DrawMoreButtonPositionL;
		
		if (showTime)
		{
			bool bannerCreated = false;
			
			List<WestModel.InAppPurchaseProduct> products = GameManager.instance.gameEconomyData.InAppPurchaseProductData;
			// Sorts the shared economy product list in place by ShopOrder, so the first product
			// with an available schedule wins.
			products.Sort((a,b) => a.ShopOrder.CompareTo(b.ShopOrder));
			
			for (int i = 0; i < products.Count; i++)
			{	
				WestModel.InAppPurchaseProduct productData = products[i];

				int scheduleId = Helpers.GetAvailableIAPScheduleId(productData.Id, true);
				if (scheduleId != -1)
				{
					
					GameObject go = Helpers.InstantiateToParent(BoosterBannerPrefab, DrawMoreContainer);
					go.transform.localPosition = portrait ? DrawMoreButtonPositionP : DrawMoreButtonPositionL;
					
					BoosterBanner = go.GetComponent<BoosterBanner>();
					
					//booster bundle
					if (productData.BoosterType != WestModel.BoosterType.None && productData.CardName == WestModel.CardName.None &&
						!productData.FillCoins && !productData.FillGoods && !productData.FillSteel)
					{
						BoosterBanner.SetBoosterBundleContent(productData.BoosterType);	
					}
					else
					//card bundle
				    if (productData.BoosterType == WestModel.BoosterType.None && productData.CardName != WestModel.CardName.None &&
						!productData.FillCoins && !productData.FillGoods && !productData.FillSteel)
					{						
						BoosterBanner.SetCardBundleContent(productData.CardName, productData.CardRank, GameManager.instance.gameEconomyData.GetInAppPurchaseScheduleById(scheduleId).EndTime);
					}
					else
					{
						Destroy(go);
						BoosterBanner = null;
						continue;
					}
					
					boosterVisible = true;
					
					bannerCreated = true;
					break;
				}
			}
			
			if(!bannerCreated)
			{
				// Fallback banner for a regular deck: the first of ExtraDraw, ExtraCard,
				// SilverPack the player lacks. If all are owned, or an instant deck is active,
				// there is no banner.
				WestModel.BoosterType normalBooster = WestModel.BoosterType.None;
				if (!player.HasBooster(WestModel.BoosterType.ExtraDraw) && player.Recruit.CurrentInstantDeckType == WestModel.DeckName.None)
				{
					normalBooster = WestModel.BoosterType.ExtraDraw;	
				}
				else
					if (!player.HasBooster(WestModel.BoosterType.ExtraCard) && player.Recruit.CurrentInstantDeckType == WestModel.DeckName.None)
					{
						normalBooster = WestModel.BoosterType.ExtraCard;	
					}
				else
					if (!player.HasBooster(WestModel.BoosterType.SilverPack) && player.Recruit.CurrentInstantDeckType == WestModel.DeckName.None)
					{
						normalBooster = WestModel.BoosterType.SilverPack;	
					}
				if (normalBooster != WestModel.BoosterType.None)
				{
					GameObject go = Helpers.InstantiateToParent(BoosterBannerPrefab, DrawMoreContainer);
					go.transform.localPosition = portrait ? DrawMoreButtonPositionP : DrawMoreButtonPositionL;
					BoosterBanner = go.GetComponent<BoosterBanner>();
					
					BoosterBanner.SetContent(normalBooster);
					boosterVisible = true;
				}
				
			}
		}

		
		
		clickableDone.gameObject.transform.localPosition = portrait ? DoneButtonPositionP : DoneButtonPositionL;
		ShareButton.transform.localPosition = portrait ? ShareButtonPositionP : ShareButtonPositionL;
		
		if (drawnCards == null)
		{
			drawnCards = new List<RecruitCard>();
		}
		
		drawCards.Remove(selectedCard);
		selectedCard.SetDepth(drawnCards.Count*18);
		drawnCards.Add(selectedCard);
		
		for (int i = 0; i < drawCards.Count; i++)
		{
			TweenPosition turnOut = TweenPosition.Begin(drawCards[i].gameObject, 0.5f, new Vector3(Screen.width/Helpers.GetPixelRatio()*2.0f, drawCards[i].gameObject.transform.localPosition.y, drawCards[i].gameObject.transform.localPosition.z));
			
			turnOut.delay = 0.0f;
		}
		
		// The layout count includes the banner slot, so the banner below takes the last position
		// and rotation.
		List<Vector3> postitions = GetFinalCardPositions(drawnCards.Count+(boosterVisible?1:0));
		List<Quaternion> rotations = GetFinalCardRotation(drawnCards.Count+(boosterVisible?1:0));
		
		for (int i = 0; i < drawnCards.Count; i++)
		{
			drawnCards[i].SetDepth(i*18);
			drawnCards[i].gameObject.transform.parent = CardContainer.transform;
			TweenPosition tween = TweenPosition.Begin(drawnCards[i].gameObject, 0.5f, postitions[i]);
			tween.delay = 0.0f;
			
			TweenScale scale = TweenScale.Begin(drawnCards[i].gameObject, 0.5f, Vector3.one);
			scale.delay = 0.0f;
			TweenRotation rotation = TweenRotation.Begin(drawnCards[i].gameObject, 0.5f, rotations[i]);
			rotation.delay = 0.0f;
		}
		
		if (boosterVisible && BoosterBanner != null)
		{
            BoosterBanner.gameObject.transform.parent = CardContainer.transform;
		    TweenPosition tween = TweenPosition.Begin(BoosterBanner.gameObject, 0.5f, postitions[postitions.Count-1]);
		    tween.delay = 0.0f;
		
			TweenRotation rotation = TweenRotation.Begin(BoosterBanner.gameObject, 0.5f, rotations[postitions.Count-1]);
			rotation.delay = 0.0f;	
		}
		
		yield return new WaitForSeconds(0.5f);
		
		// Placeholders are removed only after the cards have landed. Update then sees them gone.
		ClearDrawnCardHolders();
		DrawMoreContainer.SetActive(true);
		
		currentDrawStage = DrawStage.ShowingAd;
		
		InTransition = false;
	}
	
	/// <summary>
	/// After a draw-more purchase, returns the drawn cards to the strip, hides the results buttons
	/// and deals a new hand with placeholders.
	/// </summary>
	protected IEnumerator DrawMore()
	{
		InTransition = true;
		
		for (int i = 0; i < drawnCards.Count; i++)
		{
			TweenPosition.Begin(drawnCards[i].gameObject, 0.5f, new Vector3(GetAnchorPosition(DrawnCardAnchor).x + DrawnCardPosition.x + (i+1) * DrawnCardOffset.x,
					GetAnchorPosition(DrawnCardAnchor).y + DrawnCardPosition.y + (i+1) * DrawnCardOffset.y,
					GetAnchorPosition(DrawnCardAnchor).z + DrawnCardPosition.z + (i+1) * DrawnCardOffset.z));
			TweenScale.Begin(drawnCards[i].gameObject, 0.5f, DrawnCardScale);
			TweenRotation.Begin(drawnCards[i].gameObject, 0.5f, Quaternion.Euler(DrawnCardRotation));
		}
		
		
		DrawMoreContainer.SetActive(false);
		
		yield return new WaitForSeconds(0.5f);
		
		ClearCards();
		CreateCards();
		FanOutCards();
		CreateDrawnCardHolders();
		
		OpenHolder.SetActive(true);
		
		UpdateLabels();
		
		yield return new WaitForSeconds(0.5f);
		
		currentDrawStage = DrawStage.Swiping;
		
		InTransition = false;

		
	}
	
	/// <summary>
	/// Ends a draw. The drawn cards fly to the remove spot under BottomContainer and are destroyed
	/// after 0.5 s with the hand and boxes. Then either a waiting reward pack is shown or the deck
	/// choice is rebuilt.
	/// </summary>
	protected IEnumerator NewDeck()
	{
		InTransition = true;
		
		for (int i = 0; i < drawnCards.Count; i++)
		{
			drawnCards[i].gameObject.transform.parent = BottomContainer.transform;
			TweenPosition.Begin(drawnCards[i].gameObject, 0.5f, DoneCardsRemovePosition);
			TweenScale.Begin(drawnCards[i].gameObject, 0.5f, DrawnCardScale);
		}
		
		yield return new WaitForSeconds(0.5f);
		
		ClearDrawnCards();
		ClearCards();
		Clear();
		
		// Re-activated before any new boxes are made, since this can run from a model event while
		// the screen is closing.
		gameObject.SetActive(true);
		
		InTransition = false;

		if (CanOpenRewardPack())
		{
			ShowOpenRewardPack();
			yield break;
		}
		
		DeckStandardHolder.SetActive(true);
		WestModel.GameEconomyData ged = GameManager.instance.gameEconomyData;
		
		if (GameManager.instance.playerModel.GetTutorialStep() >= 0)
		{
			DeckSilverHolder.SetActive(false);
			DeckPremiumHolder.SetActive(false);
			DeckPremium2Holder.SetActive(false);
			DeckStandardHolder.transform.position = Vector3.zero;
		} else
		{
			DeckSilverHolder.SetActive(true);
			DeckPremiumHolder.SetActive(true);
			DeckPremium2Holder.SetActive(true);
		}
		// update unlock graphics
		if (ged.GetDeckData(WestModel.DeckName.Silver, GetSaloonLevel()) != null)
		{
			
			SilverDeckPrice.SetActive(true);
			SilverDeckLock.enabled = false;
			SilverDeckUnLock.enabled = false;
			SilverDesc.enabled = true;
			
		}
		else
		{
			SilverDeckPrice.SetActive(false);
			SilverDeckLock.enabled = true;
			SilverDeckUnLock.enabled = true;
			SilverDesc.enabled = false;
			SilverDeckUnLock.text = LocalizationManager.GetText("LOC_SILVER_DECK_LOCKED", GetDeckUnlockLevel(WestModel.DeckName.Silver));
		}
		
		if (ged.GetDeckData(WestModel.DeckName.Premium1, GetSaloonLevel()) != null)
		{
			PremiumDeckPrice.SetActive(true);
			PremiumDeckLock.enabled = false;
			PremiumDeckUnLock.enabled = false;
			PremiumDesc.enabled = true;
			
		}
		else
		{
			PremiumDeckPrice.SetActive(false);
			PremiumDeckLock.enabled = true;
			PremiumDeckUnLock.enabled = true;
			PremiumDesc.enabled = false;
			PremiumDeckUnLock.text = LocalizationManager.GetText("LOC_PREMIUM_DECK_LOCKED", GetDeckUnlockLevel(WestModel.DeckName.Premium1));
		}
		
		if (ged.GetDeckData(WestModel.DeckName.Premium2, GetSaloonLevel()) != null)
		{
			Premium2DeckPrice.SetActive(true);
            Premium2DeckLock.enabled = false;
			Premium2DeckUnLock.enabled = false;
			Premium2Desc.enabled = true;
			
		}
		else
		{
			Premium2DeckPrice.SetActive(false);
			Premium2DeckLock.enabled = true;
			Premium2DeckUnLock.enabled = true;
			Premium2Desc.enabled = false;
			Premium2DeckUnLock.text = LocalizationManager.GetText("LOC_PREMIUM_DECK_LOCKED", GetDeckUnlockLevel(WestModel.DeckName.Premium2));
		}
		
		OpenHolder.SetActive(false);
		TopContainer.SetActive(false);
		
		CreateDecks();
		UpdateLabels();
			

		currentDrawStage = DrawStage.OpeningDeck;
	}
		
	
	
	/// <summary>
	/// Screen corner in points, relative to the centre: half the width and height divided by the
	/// pixel ratio. At 1024 by 768 with ratio 1, TopLeft is (-512, 384, 0). Any other anchor gives
	/// zero.
	/// </summary>
	public Vector3 GetAnchorPosition(Anchor anchor)
	{
		switch(anchor)
		{
			case Anchor.TopLeft:
				return new Vector3(-(Screen.width/Helpers.GetPixelRatio()*0.5f),Screen.height/Helpers.GetPixelRatio()*0.5f,0);
			case Anchor.TopRight:
				return new Vector3(Screen.width/Helpers.GetPixelRatio()*0.5f,Screen.height/Helpers.GetPixelRatio()*0.5f,0);
			case Anchor.BottomLeft:
				return new Vector3(-(Screen.width/Helpers.GetPixelRatio()*0.5f),-(Screen.height/Helpers.GetPixelRatio()*0.5f),0);
			case Anchor.BottomRight:
				return new Vector3(Screen.width/Helpers.GetPixelRatio()*0.5f,-(Screen.height/Helpers.GetPixelRatio()*0.5f),0);
		}
		return Vector3.zero;
	}
	
	/// <summary>
	/// The side holders are hidden before the base close. CheckCooldownReset runs first, so a
	/// finished draw is ended even when the player leaves without pressing done.
	/// </summary>
	public override void Close(bool playDefaultSound = true, GUIEventHandler closeHandler = null, bool fade = true)
	{
		DeckPremiumHolder.SetActive(false);
		DeckSilverHolder.SetActive(false);
		DeckPremium2Holder.SetActive(false);
		CheckCooldownReset();
		
		base.Close(playDefaultSound, closeHandler, fade);
	}
	
	/// <summary>
	/// The standard box does several jobs in priority order. It opens a waiting reward pack, else
	/// pays to finish saloon building, else pays to end the cooldown. Otherwise it checks deck data
	/// and housing space, then opens the current deck.
	/// </summary>
	protected void OnClickStandard(GUIEventTarget target, string eventType)
	{
		if (TownManager.instance.townView.hud.ScrollingBG || InTransition || !TutorialLogic.instance.Allow("recruit"))
			return;
			
		WestModel.PlayerModel player = GameManager.instance.playerModel;
		
		if (CanOpenRewardPack())
		{
			WestModel.DeckData packDeckData = GameManager.instance.gameEconomyData.GetDeckData(player.Recruit.CurrentInstantDeckType, GetSaloonLevel());
			
			// Housing check: used space plus the hand count must fit. With 18 used, 3 hands and
			// room for 20, the open is refused.
			if (player.Troops.GetHousingSpace() + GetDrawHands(packDeckData.Name) > player.GetHousingSpace())
			{
				TownManager.instance.townView.hud.SetNotification("LOC_NO_CAMP_SPACE", 4.0f);
	  			return;
			}
			
			Debug.Log("Opening reward pack");
			
			DeckOpened = true;
			SetBoosters();
			
			StartCoroutine(OpenRewardPack());
			return;
			
		}
		
		Debug.Log("Standard");
		
		// if the town is being built/repaired, speed it up
		
		WestModel.BuildingModel saloon = GameManager.instance.townModel.GetBuilding(WestModel.BuildingType.Saloon);
	    // Finishing is charged in diamonds only, and the handler returns without opening the deck.
	    if (saloon != null && saloon.BuildTime > 0)
		{
			WestModel.FinishBuildingCommand command = new WestModel.FinishBuildingCommand(saloon);
			command.ComebackMessageTranslations = LocalizationManager.GetTextForNotification("LOC_COME_BACK_TO_GAME");
			
			command.CostCoins = 0;
			command.CostGoods = 0;
			command.CostDiamonds = saloon.GetFinishCost();
			GameManager.instance.ExecuteConsumeCurrencyCommand(command);
			return;
		}
		
		//if a card is on cooldown, speed it up
		if (GameManager.instance.playerModel.Recruit.CooldownTime != 0)
		{
			WestModel.FinishRecruitCooldownCommand command = new WestModel.FinishRecruitCooldownCommand(GameManager.instance.playerModel.Recruit);
			
			command.CostCoins = 0;
			command.CostGoods= 0;
			command.CostDiamonds = GameManager.instance.playerModel.Recruit.GetFinishCost();
			GameManager.instance.ExecuteConsumeCurrencyCommand(command);
			return;
		}
		
		WestModel.DeckData deckData = GameManager.instance.gameEconomyData.GetDeckData(player.Recruit.CurrentDeckType, GetSaloonLevel());
		
		if (deckData == null)
		{
			TownManager.instance.townView.hud.SetNotification("LOC_DECK_NOT_AVAILABLE", 4.0f);
			return;
		}
		
		if (player.Troops.GetHousingSpace() + GetDrawHands(deckData.Name) > player.GetHousingSpace())
		{
			TownManager.instance.townView.hud.SetNotification("LOC_NO_CAMP_SPACE", 4.0f);
  			return;
		}
			
		
		// open the deck
		currentDrawStage = DrawStage.None;
		UpdateLabels();
		TopContainer.SetActive(true);
		
		DeckOpened = true;
		SetBoosters();
		
		StartCoroutine(DeckOpen());
		GameManager.instance.NotifyClick(null, "saloon-box");
	}
	
	
	/// <summary>
	/// Also called from Update when a swipe is long enough. CardsTurned is set right away so a
	/// reopen during the turn restores a face-up hand.
	/// </summary>
	protected void OnClickShow(GUIEventTarget target, string eventType)
	{
		if (TownManager.instance.townView.hud.ScrollingBG || InTransition || (TutorialLogic.instance.Running && !TutorialLogic.instance.Allow("recruit")))
			return;

		currentDrawStage = DrawStage.None;
		OpenHolder.SetActive(false);
		
		Debug.Log("ShowClick");
		StartCoroutine(ShowCards());
		CardsTurned = true;
		
		if (TutorialLogic.instance.Running && !GameManager.instance.playerModel.Tutorial.InPremium)
		{
			DrawCount.text = LocalizationManager.GetText("LOC_TM_DRAWCOUNT_TUTORIAL_CHOOSE");	
		}
		
		GameManager.instance.NotifyClick(null, "saloon-swipe");
	}
	
	/// <summary>
	/// Needs room for one more troop. The state changes only after the purchase callback reports
	/// OK.
	/// </summary>
	protected void OnClickDrawMore(GUIEventTarget target, string eventType)
	{
		if (TutorialLogic.instance.Running || TownManager.instance.townView.hud.ScrollingBG || InTransition)
			return;
	
		WestModel.PlayerModel player = GameManager.instance.playerModel;
		
		// add new cards
		if (player.Troops.GetHousingSpace()+1 > player.GetHousingSpace())
		{
			TownManager.instance.townView.hud.SetNotification("LOC_NO_CAMP_SPACE", 4.0f);
  			return;
		} 		
		
		WestModel.DrawMoreCommand command = new WestModel.DrawMoreCommand(GameManager.instance.playerModel.Recruit);
		command.CostDiamonds = GameManager.instance.gameEconomyData.DrawOneMorePrice;
		
		GameManager.instance.ExecuteConsumeCurrencyCommand(command,delegate(WestModel.DrillModelResult result) 
		{
			if (result == WestModel.DrillModelResult.OK)
			{
				currentDrawStage = DrawStage.None;
				StartCoroutine(DrawMore());
				
			}
		}, this, false);
	}
	
	protected void OnClickDone(GUIEventTarget target, string eventType)
	{
		if (TownManager.instance.townView.hud.ScrollingBG || InTransition)
			return;
		
		DrawDone();
		
	}
	
	/// <summary>
	/// The crop is computed while the cards are still on screen. The HUD, count, buttons and banner
	/// are then hidden for one frame; WaitForEndOfFrame lets the frame finish rendering before the
	/// capture. Everything is restored, the image is shared, and the share is recorded once the
	/// manager's ScreenShotReady flag is set.
	/// </summary>
	IEnumerator TakeScreenshot()
	{
		float[] size = Helpers.GetCropSize(RecruitCamera,drawnCards, CropXPadding, CropYPadding, Screen.width, 0, Screen.height, 0);
		
		TownManager.instance.townView.hud.HideNotification();
		
		TownManager.instance.townView.hud.gameObject.SetActive(false);
		DrawCount.gameObject.SetActive(false);
		bool showClickableDrawMore = clickableDrawMore.gameObject.activeSelf;
		clickableDrawMore.gameObject.SetActive(false);
		clickableDone.gameObject.SetActive(false);
		ShareButton.SetActive(false);
		
		bool boosterActive = false;
		if (BoosterBanner != null && BoosterBanner.gameObject != null)
		{
			boosterActive = BoosterBanner.gameObject.activeSelf;
			BoosterBanner.gameObject.SetActive(false);
		}
			
		yield return new WaitForEndOfFrame();
	
		byte[] screenshot = Helpers.GetScreenShot(size, ScreenShotBorder, ScreenshotBorderColor, Logo);
		
		TownManager.instance.townView.hud.gameObject.SetActive(true);
		
		clickableDone.gameObject.SetActive(true);
		DrawCount.gameObject.SetActive(true);
		if (BoosterBanner != null && BoosterBanner.gameObject != null)
		{
			BoosterBanner.gameObject.SetActive(boosterActive);
		}
		clickableDrawMore.gameObject.SetActive(showClickableDrawMore);
	
		// The share button reappears only after ScreenShotReady turns true; OnApplicationPause
		// sets it when the app resumes.
		GameManager.instance.facebookManager.ShareNative(screenshot);
		
		while (!GameManager.instance.facebookManager.ScreenShotReady)
			yield return null;
		
		WestModel.ShareDrawCommand command = new WestModel.ShareDrawCommand();
		command.InGameLocation = "Saloon";
		GameManager.instance.modelManager.ExecuteCommand(command);
		
		ShareButton.SetActive(true);
		
	}
	
	protected void OnClickShare(GUIEventTarget target, string eventType)
	{
		if (TutorialLogic.instance.Running || TownManager.instance.townView.hud.ScrollingBG || InTransition)
			return;
		
		StartCoroutine(TakeScreenshot());
		
	}
	
	/// <summary>
	/// Common end of a draw for the done button. Stage None blocks input, a finished draw may start
	/// its cooldown, and NewDeck clears the table.
	/// </summary>
	private void DrawDone()
	{
		currentDrawStage = DrawStage.None;
		if (!TutorialLogic.instance.Running)
			DrawMoreContainer.SetActive(false);
		
	
		CheckCooldownReset();
		
        AudioManager.PlayEffect(AudioManager.instance.DoneDrawing);
		
		SetBoosters();
		
		
		StartCoroutine(NewDeck());
		GameManager.instance.NotifyClick(null, "draw-done");
		RarityBadge.SetActive(true);
	}
	
	/// <summary>
	/// Upgrading to silver is not instant: it changes the deck type and plays DeckChangeAnimation
	/// instead of opening anything.
	/// </summary>
	protected void OnClickSilver(GUIEventTarget target, string eventType)
	{
		if (TutorialLogic.instance.Running || TownManager.instance.townView.hud.ScrollingBG || InTransition)
			return;
		
		WestModel.DeckData deckData = GameManager.instance.gameEconomyData.GetDeckData(WestModel.DeckName.Silver, GetSaloonLevel());
		
		if (deckData == null)
		{
			TownManager.instance.townView.hud.SetNotification("LOC_DECK_NOT_AVAILABLE", 4.0f);
			return;
		}
		
		WestModel.ChangeDeckCommand command = new WestModel.ChangeDeckCommand(GameManager.instance.playerModel.Recruit);
		command.IsInstant = false;
		command.DeckName = WestModel.DeckName.Silver;
		
		command.CostCoins = deckData.GoldCost;
		command.CostGoods = deckData.GoodsCost;
		command.CostDiamonds = deckData.DiamondCost;
		
				
		GameManager.instance.ExecuteConsumeCurrencyCommand(command,delegate(WestModel.DrillModelResult result) 
		{
			if (result == WestModel.DrillModelResult.OK)
			{
				currentDrawStage = DrawStage.None;
				StartCoroutine(DeckChangeAnimation(GetDeck(WestModel.DeckName.Silver)));
				RarityBasic.SetActive(false);
				RaritySilver.SetActive(true);
				DeckSilverHolder.SetActive(false);
				
			}
		}, this, true);
	}
	
	/// <summary>
	/// Premium decks are instant draws gated by housing space. In the tutorial premium step the
	/// cost fields are left unset, so the deck is opened free.
	/// </summary>
	protected void OnClickPremium(GUIEventTarget target, string eventType)
	{
		if (TownManager.instance.townView.hud.ScrollingBG || InTransition || !TutorialLogic.instance.Allow("premium-deck"))
			return;
		
		WestModel.PlayerModel player = GameManager.instance.playerModel;
		
		WestModel.DeckData deckData = GameManager.instance.gameEconomyData.GetDeckData(WestModel.DeckName.Premium1, GetSaloonLevel());
		
		if (deckData == null)
		{
			TownManager.instance.townView.hud.SetNotification("LOC_DECK_NOT_AVAILABLE", 4.0f);
			return;
		}
		
		if (player.Troops.GetHousingSpace() + GetDrawHands(deckData.Name) > player.GetHousingSpace())
		{
			TownManager.instance.townView.hud.SetNotification("LOC_NO_CAMP_SPACE", 4.0f);
  			return;
		}
		
		WestModel.ChangeDeckCommand command = new WestModel.ChangeDeckCommand(GameManager.instance.playerModel.Recruit);
		command.IsInstant = true;
		command.DeckName = WestModel.DeckName.Premium1;
		
		if (!GameManager.instance.playerModel.Tutorial.InPremium)
		{
			command.CostCoins = deckData.GoldCost;
			command.CostGoods = deckData.GoodsCost;
			command.CostDiamonds = deckData.DiamondCost;
		}
		
		GameManager.instance.ExecuteConsumeCurrencyCommand(command,delegate(WestModel.DrillModelResult result) 
		{
			if (result == WestModel.DrillModelResult.OK)
			{
				currentDrawStage = DrawStage.None;
				
				DeckOpened = true;
				SetBoosters();
		
				StartCoroutine(PremiumDeckOpen());
			}
		}, this, false);
	
		
		GameManager.instance.NotifyClick(null, "saloon-box-premium");
	}
	
	/// <summary>
	/// Like OnClickPremium for Premium2, but blocked for the whole tutorial and always charged.
	/// </summary>
	protected void OnClickPremium2(GUIEventTarget target, string eventType)
	{
		if (TownManager.instance.townView.hud.ScrollingBG || InTransition  || TutorialLogic.instance.Running)
			return;
		
		
		WestModel.PlayerModel player = GameManager.instance.playerModel;
		
		WestModel.DeckData deckData = GameManager.instance.gameEconomyData.GetDeckData(WestModel.DeckName.Premium2, GetSaloonLevel());
		
		if (deckData == null)
		{
			TownManager.instance.townView.hud.SetNotification("LOC_DECK_NOT_AVAILABLE", 4.0f);
			return;
		}
		
		if (player.Troops.GetHousingSpace() + GetDrawHands(deckData.Name) > player.GetHousingSpace())
		{
			TownManager.instance.townView.hud.SetNotification("LOC_NO_CAMP_SPACE", 4.0f);
  			return;
		}
		
		WestModel.ChangeDeckCommand command = new WestModel.ChangeDeckCommand(GameManager.instance.playerModel.Recruit);
		command.IsInstant = true;
		command.DeckName = WestModel.DeckName.Premium2;
		
		command.CostCoins = deckData.GoldCost;
		command.CostGoods = deckData.GoodsCost;
		command.CostDiamonds = deckData.DiamondCost;
		
		GameManager.instance.ExecuteConsumeCurrencyCommand(command,delegate(WestModel.DrillModelResult result) 
		{
			if (result == WestModel.DrillModelResult.OK)
			{
				currentDrawStage = DrawStage.None;
				
				DeckOpened = true;
				SetBoosters();
		
				StartCoroutine(Premium2DeckOpen());
			}
		}, this, false);
	
		
		GameManager.instance.NotifyClick(null, "saloon-box-premium");
	}
	
	/// <summary>
	/// The three booster buttons share one rule: boosters open only before the first pick of an
	/// unopened regular deck.
	/// </summary>
	protected void OnClickExtraDrawBooster(GUIEventTarget target, string eventType)
	{
		if (TutorialLogic.instance.Running)
			return;
		WestModel.RecruitModel recruit = GameManager.instance.playerModel.Recruit;
		TownHUD hud = TownManager.instance.townView.hud;
		
		if (recruit.CurrentInstantDeckType == WestModel.DeckName.None && recruit.CurrentDrawCount == 1 && !DeckOpened)
		BoosterAdsUI.Open(WestModel.BoosterType.ExtraDraw);
		else
			hud.SetNotification("LOC_BOOSTERS_NOT_AVAILABLE", 4.0f);
	}
	protected void OnClickExtraCardBooster(GUIEventTarget target, string eventType)
	{

		if (TutorialLogic.instance.Running)
			return;
		WestModel.RecruitModel recruit = GameManager.instance.playerModel.Recruit;
		TownHUD hud = TownManager.instance.townView.hud;
		
		if (recruit.CurrentInstantDeckType == WestModel.DeckName.None && recruit.CurrentDrawCount == 1 && !DeckOpened)
		BoosterAdsUI.Open(WestModel.BoosterType.ExtraCard);
		else
			hud.SetNotification("LOC_BOOSTERS_NOT_AVAILABLE", 4.0f);
	}
	
	protected void OnClickSilverPackBooster(GUIEventTarget target, string eventType)
	{

		if (TutorialLogic.instance.Running)
			return;
		WestModel.RecruitModel recruit = GameManager.instance.playerModel.Recruit;
		TownHUD hud = TownManager.instance.townView.hud;
		
		if (recruit.CurrentInstantDeckType == WestModel.DeckName.None && recruit.CurrentDrawCount == 1 && !DeckOpened)
		BoosterAdsUI.Open(WestModel.BoosterType.SilverPack);
		else
			hud.SetNotification("LOC_BOOSTERS_NOT_AVAILABLE", 4.0f);
	}
	
	/// <summary>
	/// Recruits the tapped card. During the tutorial only the required card is accepted. After a
	/// successful recruit it deals the next hand or, when the hand limit is passed, shows the
	/// results layout.
	/// </summary>
	protected void OnClickCard(GUIEventTarget target, string eventType)
	{
		if (TownManager.instance.townView.hud.ScrollingBG || InTransition || (TutorialLogic.instance.Running && !TutorialLogic.instance.Allow("recruit")))
			return;
		
		RecruitCard selectedCard = null;
		string cardId = null;
		
		if (target != null)
		{
			selectedCard = target.GetComponent<RecruitCard>();
			cardId = selectedCard.CardId;
			DrillLog.Log("RecruitChoose.OnClickCard " + selectedCard.CardId);
		}
		else
		{
			Debug.LogError("Trying to recruit null");
			return;
			
		}
		
		if (TutorialLogic.instance.Running && TutorialLogic.instance.Allow("recruit-amman") && selectedCard.CardId != WestModel.CardData.GetId(WestModel.CardName.JakobAmmann,WestModel.CardRank.Rank1))
			return;
		
		if (TutorialLogic.instance.Running && TutorialLogic.instance.Allow("recruit-slinger") && selectedCard.CardId != WestModel.CardData.GetId(WestModel.CardName.Gunslinger,WestModel.CardRank.Rank1))
			return;
		
		GameManager game = GameManager.instance;
		WestModel.PlayerModel player = game.playerModel;
		
		if (!player.Tutorial.InPremium)
		{
			// The tutorial premium step skips the housing check.
			if (player.Troops.GetHousingSpace() >= player.GetHousingSpace())
			{
				TownManager.instance.townView.hud.SetNotification("LOC_NO_CAMP_SPACE", 4.0f);
	  			return;
			}
		}
		
		WestModel.RecruitCommand command = new WestModel.RecruitCommand(player.Recruit);

		command.CardId = cardId;
		WestModel.DrillModelResult result = (game.modelManager.ExecuteCommand(command) as WestModel.DrillModelCommandRespond).GetModelResult();
		
		if (result == WestModel.DrillModelResult.OK)
		{
			AudioManager.PlayEffect(AudioManager.instance.PickCard);
			
			// Compares the hand count with the model's draw count after the recruit. With 3 hands,
			// a count of 3 deals another hand and 4 goes to the results.
			if (GetDrawHands(player.Recruit.CurrentInstantDeckType == WestModel.DeckName.None ? player.Recruit.CurrentDeckType : player.Recruit.CurrentInstantDeckType) >= player.Recruit.CurrentDrawCount)
			{
				currentDrawStage = DrawStage.None;
				CardsTurned = false;
				StartCoroutine(NextDraw(selectedCard));
			}
			else
			{
				currentDrawStage = DrawStage.None;
				CardsTurned = false; 
				StartCoroutine(ShowAd (selectedCard));
			}
		
			//no more selecting
			Clickable cardClickable = selectedCard.gameObject.GetComponent<Clickable>();
			// Clearing the handler stops the picked card from being recruited twice while it moves
			// into the strip.
			SetEventHandler(cardClickable, null);
		
		}
		
		game.NotifyClick(null, "saloon-card");
	}
	
	/// <summary>
	/// Ends the draw in the model once the draw count passes the hand count and any bought extra
	/// card has been drawn. A failed EndDrawCommand is only logged, but DeckOpened is still
	/// cleared.
	/// </summary>
	public void CheckCooldownReset()
	{
		GameManager instance = GameManager.instance;
		
	    //reset cooldown if all the cards has been drawn
		WestModel.RecruitModel recruit = instance.playerModel.Recruit;
		
	    if (recruit.CurrentDrawCount > GetDrawHands(recruit.CurrentInstantDeckType == WestModel.DeckName.None ? recruit.CurrentDeckType : recruit.CurrentInstantDeckType))
		{
			if (!recruit.ExtraCardBought || (recruit.ExtraCardBought && recruit.ExtraCardDrawn))
			{
				bool hasSeenPopUp = false;
				// The rate-app alert appears once, after finishing a regular silver deck draw, and
				// HasRatedApp is set so it does not repeat.
				if(recruit.CurrentInstantDeckType == WestModel.DeckName.None && recruit.CurrentDeckType == WestModel.DeckName.Silver && !instance.HasRatedApp)
				{
				hasSeenPopUp = true;
				}
				
		        WestModel.EndDrawCommand endDrawCommand = new WestModel.EndDrawCommand(instance.playerModel.Recruit);
	  			endDrawCommand.MessageTranslations = LocalizationManager.GetTextForNotification("LOC_NEW_CARDS_AVAILABLE");
	  			WestModel.DrillModelResult endDrawCommandResult = (instance.modelManager.ExecuteCommand(endDrawCommand) as WestModel.DrillModelCommandRespond).GetModelResult();
	  			if (endDrawCommandResult != WestModel.DrillModelResult.OK)
	  			{
	  				Debug.LogError("Could not start recruit cooldown");
	  			}
				
				DeckOpened = false;
				
				if(hasSeenPopUp)
				{
					instance.HasRatedApp = true;
					instance.Helpshift.ShowAlertToRateApp();
				}
			}
			
			
		}
	}
	
	/// <summary>
	/// On resume it calls the library's Unity resume helper and sets ScreenShotReady. That ends the
	/// wait loop in TakeScreenshot after the native share returns.
	/// </summary>
	protected void OnApplicationPause(bool t)
	{
		if (!t) {
			VoxelBusters.Utility.MonoBehaviourExtensions.ResumeUnity(this);
			GameManager.instance.facebookManager.ScreenShotReady = true;
		}
		
	}
}
