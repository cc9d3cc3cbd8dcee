/*
 * Shows a speech-bubble popup beside a 3D character that explains one resource or player stat:
 * coins, goods, XP, wanted level, steel or camp space. Open stores which kind to show and resets
 * the flags, and the bubbles start hidden. Update fills them only once girlAnimationReady has been
 * set to true from outside this class. Each fill method writes localized text into up to three
 * bubbles and arms a one-frame countdown, after which LateUpdate makes the table reposition so the
 * visible bubbles are laid out around their new text.
 */
using UnityEngine;
using WestModel;

public class FriendlyProduction : GUIController
{
    public Tutorial3dController character3d;
    public GUIEventTarget clickableDarken;
    public GameObject Bubble1;
    public GameObject Bubble2;
    public GameObject Bubble3;
    public UILabel Bubble1Text;
    public UILabel Bubble2Text;
    public UILabel Bubble3Text;
    public Animator leftBubbleAnimator1;
    public Animator leftBubbleAnimator2;
    public Animator leftBubbleAnimator3;
    public UITable table;

    /// <summary>
    /// Open resets this to false, and nothing in this class sets it back to true, so the bubbles
    /// stay empty until another component does.
    /// </summary>
    public bool girlAnimationReady;
    
    /// <summary>
    /// needUpdate and waitFrames form a countdown that every fill method sets and LateUpdate
    /// consumes.
    /// </summary>
    private bool needUpdate;
    private int waitFrames;
    /// <summary>
    /// Stops the bubbles from being refilled every frame once their text has been written.
    /// </summary>
    private bool infoShown;

    private FriendlyPopupType type;

    /// <summary>
    /// Calls the base Open with no parent, a fade and the default sound. The type and flags are
    /// stored before that call, even if the base Open then returns early.
    /// </summary>
    public void Open(FriendlyPopupType type)
    {
        this.type = type; 
        girlAnimationReady = false;
        infoShown = false;

        Open(true,null, true);
    }

    public void LateUpdate()
    {
        // A fill in Update sets waitFrames to 1. The same frame's LateUpdate drops it to 0 and the
        // next frame's drops it to -1, so the table repositions one frame after the text is set.
        if(needUpdate)
        {
            waitFrames--;
            if(waitFrames<0)
            {
                needUpdate = false;
                table.repositionNow = true;
                table.Reposition();
            }
        }
    }

    public void Update()
    {
        if (girlAnimationReady && !infoShown)
        {
            // Types not listed here leave infoShown false, so this check repeats every frame
            // without effect.
            switch (type)
            {
                case FriendlyPopupType.Coins:
                    FillCoinInfo();
                    infoShown = true;
                    break;
                case FriendlyPopupType.Goods:
                    FillGoodsInfo();
                    infoShown = true;
                    break;
                case FriendlyPopupType.XP:
                    FillXPInfo();
                    infoShown = true;
                    break;
                case FriendlyPopupType.WantedLevel:
                    FillWantedLevelInfo();
                    infoShown = true;
                    break;
                case FriendlyPopupType.Steel:
                    FillSteelInfo();
                    infoShown = true;
                    break;
                case FriendlyPopupType.CampSpace:
                    FillCampSpaceInfo();
                    infoShown = true;
                    break;
            }
            
        }
    }

    protected override void Start()
    {
        base.Start();

        SetEventHandler(clickableDarken, OnClickDarken);

        Close(false);
    }

    protected override void OnOpen()
    {
        // All bubbles start hidden on each open, and the fill methods turn on only the ones they
        // use.
        Bubble1.SetActive(false);
        Bubble2.SetActive(false);
        Bubble3.SetActive(false);
    }

    protected override void OnCloseComplete()
    {
        // Runs at the end of Close, before any fade-out has finished.
        character3d.BeginDisableCharacter();
    }

    protected override void OnOpenComplete()
    {
        // The base Open calls this synchronously at its end, so the character starts while the
        // fade-in is still running.
        character3d.ActivateCharacter("girl_happy_left","Intro");
    }

	/// <summary>
	/// Starts the same enter clip on all three left bubble animators.
	/// </summary>
	private void PlayBubbleAnimations()
	{
        leftBubbleAnimator1.Play("ui_tutorial_speechbubble_left_enter");
        leftBubbleAnimator2.Play("ui_tutorial_speechbubble_left_enter");
        leftBubbleAnimator3.Play("ui_tutorial_speechbubble_left_enter");
	}
    /// <summary>
    /// Bubble1 shows hourly coins from town production plus map rewards, Bubble2 shows the two
    /// parts, and Bubble3 shows capacity. Example: 120 produced and 30 rewarded show 150, then 120
    /// and 30.
    /// </summary>
    private void FillCoinInfo()
    {
        TownView townView = TownManager.instance.townView;
        MapView mapView = MapManager.instance.mapView;

        int produced = townView.GetProductionPerHour(CurrencyType.Coins);
        int rewarded = mapView.GetRewardPerHour(CurrencyType.Coins);

        int capasity = townView.GetCurrencyCapacity(CurrencyType.Coins);

        Bubble1.SetActive(true);
        Bubble1Text.text = LocalizationManager.GetText("LOC_FRIENDLY_COINS_TOWN", produced + rewarded);
        Bubble2.SetActive(true);
        Bubble2Text.text = LocalizationManager.GetText("LOC_FRIENDLY_COINS_TOTAL", produced, rewarded);
        Bubble3.SetActive(true);
        Bubble3Text.text = LocalizationManager.GetText("LOC_FRIENDLY_COINS_CAPASITY", capasity);

        needUpdate = true;
        waitFrames = 1;
    }

    /// <summary>
    /// Goods use the same three-bubble layout as coins.
    /// </summary>
    private void FillGoodsInfo()
    {
        TownView townView = TownManager.instance.townView;
        MapView mapView = MapManager.instance.mapView;

        int produced = townView.GetProductionPerHour(CurrencyType.Goods);
        int rewarded = mapView.GetRewardPerHour(CurrencyType.Goods);

        int capasity = townView.GetCurrencyCapacity(CurrencyType.Goods);

        Bubble1.SetActive(true);
        Bubble1Text.text = LocalizationManager.GetText("LOC_FRIENDLY_GOODS_TOWN", produced + rewarded);
        Bubble2.SetActive(true);
        Bubble2Text.text = LocalizationManager.GetText("LOC_FRIENDLY_GOODS_TOTAL", produced, rewarded);
        Bubble3.SetActive(true);
        Bubble3Text.text = LocalizationManager.GetText("LOC_FRIENDLY_GOODS_CAPASITY", capasity);

        needUpdate = true;
        waitFrames = 1;
    }

    /// <summary>
    /// The XP target is NextLevelXP from the economy data for the player's current level. Bubble3
    /// stays hidden from OnOpen.
    /// </summary>
    private void FillXPInfo()
    {
        PlayerModel playerModel = GameManager.instance.playerModel;
        GameEconomyData gameEconomyData = GameManager.instance.gameEconomyData;

        int level = playerModel.Level;
        int xp = playerModel.Xp;
        int maxXp = gameEconomyData.GetPLayerLevelData(playerModel.Level).NextLevelXP;

        Bubble1.SetActive(true);
        Bubble1Text.text = LocalizationManager.GetText("LOC_PLAYER_XP", level, xp, maxXp);
        Bubble2.SetActive(true);
        Bubble2Text.text = LocalizationManager.GetText("LOC_PLAYER_XP_INFO");
        
        needUpdate=true;
        waitFrames = 1;
    }

    /// <summary>
    /// Shows the player's Score as the wanted level, with an info line in Bubble2.
    /// </summary>
    private void FillWantedLevelInfo()
    {
        PlayerModel playerModel = GameManager.instance.playerModel;

        Bubble1.SetActive(true);
        Bubble1Text.text = LocalizationManager.GetText("LOC_PLAYER_WANTED_LEVEL", playerModel.Score);
        Bubble2.SetActive(true);
        Bubble2Text.text = LocalizationManager.GetText("LOC_PLAYER_WANTED_LEVEL_INFO");

        needUpdate = true;
        waitFrames = 1;
    }

    /// <summary>
    /// Steel takes no map reward, so only town production and capacity are shown and Bubble2 is
    /// hidden.
    /// </summary>
    private void FillSteelInfo()
    {
        TownView townView = TownManager.instance.townView;

        int produced = townView.GetProductionPerHour(CurrencyType.Steel);
        int capasity = townView.GetCurrencyCapacity(CurrencyType.Steel);

        Bubble1.SetActive(true);
        Bubble1Text.text = LocalizationManager.GetText("LOC_FRIENDLY_STEEL_TOWN", produced);
        Bubble2.SetActive(false);
        Bubble3.SetActive(true);
        Bubble3Text.text = LocalizationManager.GetText("LOC_FRIENDLY_STEEL_CAPASITY", capasity);

        needUpdate = true;
        waitFrames = 1;
    }

    /// <summary>
    /// Available space is housing space minus the troop cards already held. Example: 20 housing and
    /// 12 cards show 12 allocated and 8 available. The value goes negative if the cards exceed the
    /// housing.
    /// </summary>
    private void FillCampSpaceInfo()
    {
        PlayerModel playerModel = GameManager.instance.playerModel;

        int allocated = playerModel.Troops.Cards.Count;
        int available = playerModel.GetHousingSpace() - allocated;

        Bubble1.SetActive(true);
        Bubble1Text.text = LocalizationManager.GetText("LOC_PLAYER_CAMP_INFO1", allocated, available);
        Bubble2.SetActive(false);
        Bubble3.SetActive(true);
        Bubble3Text.text = LocalizationManager.GetText("LOC_PLAYER_CAMP_INFO2");

        needUpdate = true;
        waitFrames = 1;
    }

    protected void OnClickDarken(GUIEventTarget target, string eventType)
    {
        Close();
    }
}
