/*
 * Drives the action popup shown over a selected town building. SetBuilding subscribes to the
 * building's model and producer events, SetupButtons picks the action buttons that apply in a
 * fixed order, MoveButtons fans them out with tweens, and UpdateGUI fills the title, level and
 * health labels. Update runs every frame while a building is attached: it repaints diamond finish
 * costs in the alert colour when the player cannot afford them, ticks the party healing countdown,
 * and retries a one-time camera fit until the button tweens stop. The click handlers open other
 * HUD panels, run model commands that spend currency, or change town state. Closing or destroying
 * the menu detaches the building, which removes its event subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WestModel;

/// <summary>
/// One inspector entry linking a character type to a sprite name; GetIconName searches an array of
/// these.
/// </summary>
[Serializable]
public class GuardIcon
{
    public CharacterType characterType;
    public string spriteName;
}

public class BuildingMenu : GUIController
{
    public Clickable clickableFinishBuilding;

    public Clickable clickableFinishTraining;

    public Clickable clickableFinishGuard;

    public Clickable clickableCollect;

    public Clickable clickableUpgrade;

    public Clickable clickableTrain;

    public Clickable clickableTrainingPaused;

    public Clickable clickableGuardSlot;

    public Clickable clickableUpgradeTroop;

    public Clickable clickableInfo;

    public Clickable clickableGuardInfo;

    public Clickable clickableGuardMove;

    public Clickable clickableGuardUpgrade;

    public Clickable clickableFinishTroopUpgrade;

    public Clickable clickableFinishParty;

    public Clickable clickableFlipBuilding;

    /// <summary>
    /// Horizontal distance between neighbouring buttons; MoveButtons centres the row on x = 0 using
    /// this value.
    /// </summary>
    public float buttonSpacing;

    /// <summary>
    /// Collect icon sprite names, chosen by SetCollectButtonColor from the building's production
    /// currency.
    /// </summary>
    public string collectCoinsName;

    public string collectGoodsName;

    public string CollectSteelName;

    public string upgradeCoinsName;

    public string upgradeGoodsName;

    public UISprite flipIcon;

    public UILabel topicName;

    public UILabel topicLevel;

    public UILabel amountHealth;

    public UISprite healthIcon;

    public UILabel diamondCostBuilding;

    public UILabel diamondCostTraining;

    public UILabel diamondCostGuard;

    public UILabel diamondCostParty;

    public UILabel finishTopicBuilding;

    public UILabel finishTopicTraining;

    public UILabel finishTopicGuard;

    public UILabel diamondCostTroopUpgrade;

    public UILabel finishTopicTroopUpgrade;

    public UILabel finishTopicParty;

    public UISprite iconCollect;

    public UISprite iconUpgrade;

    public UILabel amountUpgrade;

    public UILabel labelRecruit;

    public UILabel guardLevel;

    public UILabel guardName;

    public UISprite guardImage;

    public GuardInfo guardInfo;

    public Vector3 desiredLocation;

    /// <summary>
    /// GetIconName searches these in order, and the first entry with a matching type wins.
    /// </summary>
    public GuardIcon[] guardIcons;

    /// <summary>
    /// While true, Update counts down the recruit cooldown label, and clears this flag once the
    /// cooldown reaches zero.
    /// </summary>
    protected bool updateRecruit;

    /// <summary>
    /// Set by SetupButtons when a medicine wagon shows the finish-party button; Update then
    /// refreshes that countdown and its cost every frame.
    /// </summary>
    protected bool updateParty;

    /// <summary>
    /// Buttons chosen by the last SetupButtons call, in left-to-right order; MoveButtons and
    /// AdjustCameraOnReady iterate this list.
    /// </summary>
    private List<GameObject> buttons = new List<GameObject>();

    /// <summary>
    /// Raised by every SetBuilding call and cleared once the camera has been fitted to the menu.
    /// </summary>
    private bool adjustCamera;

    [HideInInspector]
    public bool InGuardMenu;

    [HideInInspector]
    public CharacterView Guard;

    [HideInInspector]
    public BuildingView building;

    /// <summary>
    /// Diamond cost labels switch to this colour when the player's diamonds fall below the cost,
    /// and use CurrencyColor otherwise.
    /// </summary>
    public Color CurrencyAlertColor;

    public Color CurrencyColor;

    public GameObject AbilityUpgradeArrow;

    protected override void Start()
    {
        base.Start();
        SetEventHandler(clickableFinishBuilding, OnClickFinishBuilding);
        SetEventHandler(clickableFinishGuard, OnClickFinishGuard);
        SetEventHandler(clickableCollect, OnClickCollect);
        SetEventHandler(clickableUpgrade, OnClickUpgrade);
        SetEventHandler(clickableTrain, OnClickFort);
        SetEventHandler(clickableGuardSlot, OnClickGuardSlot);
        SetEventHandler(clickableInfo, OnClickInfo);
        SetEventHandler(clickableUpgradeTroop, OnClickUpgradeTroops);
        SetEventHandler(clickableFinishParty, OnClickFinishParty);
        SetEventHandler(clickableGuardInfo, OnClickGuardInfo);
        SetEventHandler(clickableGuardMove, OnClickGuardMove);
        SetEventHandler(clickableGuardUpgrade, OnClickGuardUpgrade);
        SetEventHandler(clickableFlipBuilding, OnClickFlipBuilding);
        InGuardMenu = false;
        Guard = null;
        // Leaves the menu hidden, with no building attached, until it is opened with one.
        Close();
    }

    protected override void OnClose()
    {
        InGuardMenu = false;
        Guard = null;
        // Detaching the building unsubscribes its model events, so a closed menu stops reacting to
        // changes.
        SetBuilding(null);
    }

    private void OnDestroy()
    {
        // Removes this menu's handlers from the models so their events no longer call into a
        // destroyed object.
        SetBuilding(null);
    }

    public void Update()
    {
        // There is nothing to refresh without a building, and the code below dereferences it.
        if (building == null)
        {
            return;
        }
        TroopsModel troops = GameManager.instance.playerModel.Troops;
        if (building.model.BuildTime > 0)
        {
            // Recomputed every frame because the remaining time keeps shrinking; TimeToDiamonds
            // turns that remaining time into a diamond price.
            int buildingCost = GameManager.instance.gameEconomyData.TimeToDiamonds(building.model.BuildTime);
            diamondCostBuilding.text = Helpers.FormatNumber(buildingCost);
            // The colour is reset first, so a label returns to normal once the player can afford
            // the cost again.
            diamondCostBuilding.color = CurrencyColor;
            if (GameManager.instance.playerModel.Diamonds.Value < buildingCost)
            {
                diamondCostBuilding.color = CurrencyAlertColor;
            }
        }
        if (building.model.Guard != null && building.model.Guard.BuildTime > 0)
        {
            int guardCost = GameManager.instance.gameEconomyData.TimeToDiamonds(building.model.Guard.BuildTime);
            diamondCostGuard.text = Helpers.FormatNumber(guardCost);
            diamondCostGuard.color = CurrencyColor;
            if (GameManager.instance.playerModel.Diamonds.Value < guardCost)
            {
                diamondCostGuard.color = CurrencyAlertColor;
            }
        }
        if (updateRecruit)
        {
            long recruitCooldownTime = building.model.GetRecruitCooldownTime();
            // A cooldown of zero means recruiting is available again, so the label is blanked and
            // the countdown stops.
            if (recruitCooldownTime == 0)
            {
                labelRecruit.text = string.Empty;
                updateRecruit = false;
            }
            else
            {
                labelRecruit.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(recruitCooldownTime));
            }
        }
        if (updateParty)
        {
            long totalHealingTime = troops.TotalHealingTime;
            if (totalHealingTime > 0)
            {
                finishTopicParty.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(totalHealingTime));
                int partyFinishCost = troops.GetPartyFinishCost(CharacterType.None);
                diamondCostParty.text = Helpers.FormatNumber(partyFinishCost);
                diamondCostParty.color = CurrencyColor;
                if (GameManager.instance.playerModel.Diamonds.Value < partyFinishCost)
                {
                    diamondCostParty.color = CurrencyAlertColor;
                }
            }
            else
            {
                // Healing has ended. Rebuilding drops the finish-party button and leaves
                // updateParty false, because SetupButtons adds that button only while healing time
                // remains.
                SetupButtons();
                MoveButtons();
                UpdateGUI();
            }
        }
        // Called every frame, but it acts only once per SetBuilding, after the buttons have
        // stopped animating.
        AdjustCameraOnReady();
    }

    private void OnProducerChange(BaseModel.ModelObject m, string changed, object args)
    {
        // Only the produced amount matters, because it decides whether the collect icon is shown
        // in colour or greyed out.
        if (changed == "amount")
        {
            SetCollectButtonColor();
        }
    }

    public void SetBuilding(BuildingView building)
    {
        // Every call requests a camera fit, but Update performs it only while a building is
        // attached.
        adjustCamera = true;
        if (this.building != null)
        {
            // The old building's handlers are removed before the reference is dropped; otherwise
            // its model would keep calling OnModelChange for a building this menu no longer shows.
            this.building.model.Changed -= OnModelChange;
            if (this.building.model.Producer != null)
            {
                this.building.model.Producer.Changed -= OnProducerChange;
            }
            this.building = null;
        }
        if (building != null)
        {
            this.building = building;
            building.model.Changed += OnModelChange;
            // Producer is optional, and only a building that has one raises amount changes.
            if (building.model.Producer != null)
            {
                building.model.Producer.Changed += OnProducerChange;
            }
            // All three calls read this.building, so they must run after it is assigned.
            SetupButtons();
            MoveButtons();
            UpdateGUI();
            // Selecting a courthouse or saloon is reported through NotifyClick under a fixed key;
            // other types report nothing.
            if (building.model.Type == BuildingType.Courthouse)
            {
                GameManager.instance.NotifyClick(null, "building-courthouse");
            }
            else if (building.model.Type == BuildingType.Saloon)
            {
                GameManager.instance.NotifyClick(null, "building-saloon");
            }
        }
    }

    protected void UpdateGUI()
    {
        if (building == null)
        {
            return;
        }
        GameManager instance = GameManager.instance;
        if (building.model.Guard != null)
        {
            // A building that holds a guard is titled with the guard's character name instead of
            // the building name.
            topicName.text = instance.GetCharacterName(building.model.Guard.Type);
        }
        else
        {
            topicName.text = instance.GetBuildingName(building.model.Type);
        }
        topicLevel.text = LocalizationManager.GetText("LOC_SCOUT_LEVEL", building.model.Level);
        amountHealth.enabled = true;
        healthIcon.enabled = true;
        // For example, 750 hit points out of 1000 shows as the two formatted numbers joined by a
        // slash, current value first.
        amountHealth.text = Helpers.FormatNumber(building.model.HitPoints) + "/" + Helpers.FormatNumber(building.model.MaxHitPoints);
    }

    protected string GetIconName(CharacterType characterType)
    {
        // Linear scan that returns the first matching sprite name, or an empty string when no
        // entry matches.
        for (int i = 0; i < guardIcons.Length; i++)
        {
            GuardIcon guardIcon = guardIcons[i];
            if (guardIcon.characterType == characterType)
            {
                return guardIcon.spriteName;
            }
        }
        return string.Empty;
    }

    protected void SetupButtons()
    {
        // Every button starts hidden, so only those appended below become visible; the order of
        // appending is also their left-to-right order.
        clickableFinishBuilding.gameObject.SetActive(false);
        clickableFinishTraining.gameObject.SetActive(false);
        clickableFinishGuard.gameObject.SetActive(false);
        clickableCollect.gameObject.SetActive(false);
        clickableUpgrade.gameObject.SetActive(false);
        clickableTrain.gameObject.SetActive(false);
        clickableGuardSlot.gameObject.SetActive(false);
        clickableTrainingPaused.gameObject.SetActive(false);
        clickableInfo.gameObject.SetActive(false);
        clickableUpgradeTroop.gameObject.SetActive(false);
        clickableFinishTroopUpgrade.gameObject.SetActive(false);
        clickableFinishParty.gameObject.SetActive(false);
        clickableGuardInfo.gameObject.SetActive(false);
        clickableGuardMove.gameObject.SetActive(false);
        clickableGuardUpgrade.gameObject.SetActive(false);
        clickableFlipBuilding.gameObject.SetActive(false);
        // Cleared here and set again only if the finish-party button is added below.
        updateParty = false;
        TroopsModel troops = GameManager.instance.playerModel.Troops;
        buttons.Clear();
        if (building.model.Guard != null && building.model.Guard.BuildTime > 0)
        {
            buttons.Add(clickableFinishGuard.gameObject);
            finishTopicGuard.text = LocalizationManager.GetText("LOC_GUARD_UPGRADE");
        }
        if (building.model.Guard != null)
        {
            CharacterModel guard = building.model.Guard;
            // A guard upgrade is offered only when the building is not under construction and both
            // the guard and the building are below their max levels.
            if (building.model.BuildTime <= 0 && guard.Level < guard.Data.MaxLevel && building.model.Level < building.model.Data.MaxLevel)
            {
                buttons.Add(clickableGuardUpgrade.gameObject);
            }
        }
        if (building.model.Type == BuildingType.Fort && building.model.Completed)
        {
            buttons.Add(clickableTrain.gameObject);
            // The arrow marks a fort whose rally or deployment ability can be upgraded, while the
            // fort is not building and no battle ability upgrade is already running. For other
            // buildings the arrow keeps its previous state.
            bool showAbilityArrow = (building.model.Town.Player.CanUgradeBattleAbility(BattleAbilityType.Rally) || building.model.Town.Player.CanUgradeBattleAbility(BattleAbilityType.Deployment))
                && !building.model.IsBuilding() && !building.town.model.Player.IsBattleAbilityUpgrading();
            AbilityUpgradeArrow.SetActive(showAbilityArrow);
        }
        // While BuildTime is positive, only the finish button comes from this branch; the party,
        // collect, upgrade and flip actions need BuildTime at zero or below.
        if (building.model.BuildTime > 0)
        {
            buttons.Add(clickableFinishBuilding.gameObject);
            finishTopicBuilding.text = LocalizationManager.GetText("LOC_BUILDING_UPGRADE");
        }
        else
        {
            if (building.model.Type == BuildingType.MedicineWagon && troops.TotalHealingTime > 0)
            {
                buttons.Add(clickableFinishParty.gameObject);
                updateParty = true;
            }
            CurrencyType productionType = building.model.Data.ProductionType;
            // Any nonzero production type counts as a producer and gets a collect button.
            if (productionType != 0)
            {
                SetCollectButtonColor();
                buttons.Add(clickableCollect.gameObject);
            }
            // Clamped to MaxLevel, so a max-level building gets nextLevel equal to its Level and
            // no upgrade button. Buildings with a guard never show this button.
            int nextLevel = Mathf.Min(building.model.Level + 1, building.model.Data.MaxLevel);
            if (nextLevel != building.model.Level && building.model.Guard == null)
            {
                buttons.Add(clickableUpgrade.gameObject);
            }
            // These four building types never get the flip button.
            if (building.model.Type != BuildingType.XmasTree && building.model.Type != BuildingType.Pumpkin && building.model.Type != BuildingType.MudPit && building.model.Type != BuildingType.Mine)
            {
                buttons.Add(clickableFlipBuilding.gameObject);
            }
            // Left orientation mirrors the flip icon horizontally and the enum's default value
            // restores it; any other orientation leaves the scale unchanged.
            if (building.model.Orientation == BuildingOrientation.Left)
            {
                flipIcon.gameObject.transform.localScale = new Vector3(-1f, 1f, 1f);
            }
            else if (building.model.Orientation == default(BuildingOrientation))
            {
                flipIcon.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }
        // Roadblocks get no info button. A building whose data names a guard type gets the guard
        // info button; all others get the plain one.
        if (building.model.Type != BuildingType.Roadblock)
        {
            if (building.model.Data.Guard == CharacterType.None)
            {
                buttons.Add(clickableInfo.gameObject);
            }
            else
            {
                buttons.Add(clickableGuardInfo.gameObject);
            }
        }
        for (int i = 0; i < buttons.Count; i++)
        {
            // Each chosen button starts at the same point above the row, and MoveButtons then
            // tweens it out to its own slot.
            buttons[i].transform.localPosition = new Vector3(0f, 50f, -1f);
            buttons[i].SetActive(true);
        }
    }

    protected void MoveButtons()
    {
        // The row is centred on x = 0. With 3 buttons and a spacing of 100, the targets are -100,
        // 0 and 100.
        float buttonX = -0.5f * buttonSpacing * (buttons.Count - 1);
        int i = 0;
        while (i < (buttons == null ? 0 : buttons.Count))
        {
            TweenPosition tweenPosition = TweenPosition.Begin(buttons[i], 0.1f, new Vector3(buttonX, 0f, -1f));
            // Delays run in reverse, so the rightmost button moves first; with 3 buttons the
            // delays are 0.04, 0.02 and 0 seconds.
            tweenPosition.delay = 0.02f * (buttons.Count - 1 - i);
            tweenPosition.method = UITweener.Method.Linear;
            // The callback is one-shot, so laying the buttons out again does not stack extra scale
            // pops.
            EventDelegate.Add(tweenPosition.onFinished, ScaleButtonUp, true);
            buttonX += buttonSpacing;
            i++;
        }
    }

    protected void ScaleButtonUp()
    {
        // UITweener.current is the tweener whose onFinished is running, so the pop applies to the
        // button that just arrived; it grows to 1.025 times its size over 0.1 seconds.
        TweenScale tweenScale = TweenScale.Begin(UITweener.current.gameObject, 0.1f, new Vector3(Vector3.one.x + 0.025f, Vector3.one.y + 0.025f, Vector3.one.z + 0.025f));
        tweenScale.method = UITweener.Method.EaseIn;
        tweenScale.style = UITweener.Style.Once;
        // Once grown, ScaleButtonDown returns it to normal size, giving a short pop.
        EventDelegate.Add(tweenScale.onFinished, ScaleButtonDown, true);
    }

    protected void ScaleButtonDown()
    {
        TweenScale tweenScale = TweenScale.Begin(UITweener.current.gameObject, 0.1f, Vector3.one);
        tweenScale.method = UITweener.Method.EaseIn;
        tweenScale.style = UITweener.Style.Once;
    }

    private void AdjustCameraOnReady()
    {
        if (!adjustCamera)
        {
            return;
        }
        bool ready = true;
        // Waits while any button's first UITweener is still enabled; an empty button list counts
        // as ready immediately.
        for (int i = 0; i < buttons.Count && ready; i++)
        {
            if (buttons[i].GetComponent<UITweener>().enabled)
            {
                ready = false;
            }
        }
        if (ready)
        {
            // Fits the town camera so this menu is visible in the HUD camera, then clears the flag
            // so the fit happens once per SetBuilding.
            TownManager.instance.townView.cameraController.AdjustToFitUI(base.gameObject, TownManager.instance.townView.hud.hudCamera);
            adjustCamera = false;
        }
    }

    private void SetCollectButtonColor()
    {
        CurrencyType productionType = building.model.Data.ProductionType;
        // Production types other than coins, goods and steel keep whatever sprite was set before.
        if (productionType != 0)
        {
            if (productionType == CurrencyType.Coins)
            {
                iconCollect.spriteName = collectCoinsName;
            }
            else if (productionType == CurrencyType.Goods)
            {
                iconCollect.spriteName = collectGoodsName;
            }
            else if (productionType == CurrencyType.Steel)
            {
                iconCollect.spriteName = CollectSteelName;
            }
            TownHUD hud = TownManager.instance.townView.hud;
            // The full-colour atlas shows while the producer holds something to collect, and the
            // black-and-white one while it is empty. A Producer must exist whenever the production
            // type is nonzero.
            if (building.model.Producer.Amount > 0)
            {
                iconCollect.atlas = hud.UncompressedNormalAtlas;
            }
            else
            {
                iconCollect.atlas = hud.UncompressedBlackAndWhiteAtlas;
            }
            // Resizes the sprite to its native pixel size after the atlas swap.
            iconCollect.MakePixelPerfect();
        }
    }

    protected void OnModelChange(BaseModel.ModelObject m, string changed, object args)
    {
        // Events arriving while the menu is hidden or detached are ignored.
        if (isOpen && !(building == null))
        {
            // A level change can alter which buttons apply, so they are rebuilt and laid out
            // again; every change refreshes the labels.
            if (changed == "level")
            {
                SetupButtons();
                MoveButtons();
            }
            UpdateGUI();
        }
    }

    protected void OnClickCollect(GUIEventTarget target, string eventType)
    {
        building.Collect();
    }

    protected void OnClickFort(GUIEventTarget target, string eventType)
    {
        building.town.hud.HideNotification();
        building.town.hud.fort.Open();
    }

    protected void OnClickGuardSlot(GUIEventTarget target, string eventType)
    {
        // The guard menu opens only when no guard is being moved or placed; otherwise the player
        // is asked to place the guard first, for four seconds.
        if (!building.town.IsMovingGuard())
        {
            if (!building.town.isPlacingGuard)
            {
                InGuardMenu = true;
                SetupButtons();
                MoveButtons();
                return;
            }
        }
        building.town.hud.SetNotification("LOC_PLACE_GUARD_FIRST", 4f);
    }

    protected void OnClickRecruit(GUIEventTarget target, string eventType)
    {
        if (!TutorialLogic.instance.Allow("recruit"))
        {
            return;
        }
        DrillLog.Log("OnClickRecruit");
        // If recruiting is available, the saloon draw opens. Otherwise the click buys out the
        // cooldown at its diamond finish cost, charging no coins or goods.
        if (building.model.CanRecruitNow())
        {
            building.town.hud.OnClickSaloonDrawTimer(target, eventType);
            return;
        }
        FinishRecruitCooldownCommand finishRecruitCooldownCommand = new FinishRecruitCooldownCommand(GameManager.instance.playerModel.Recruit);
        finishRecruitCooldownCommand.CostCoins = 0;
        finishRecruitCooldownCommand.CostGoods = 0;
        finishRecruitCooldownCommand.CostDiamonds = GameManager.instance.playerModel.Recruit.GetFinishCost();
        GameManager.instance.ExecuteConsumeCurrencyCommand(finishRecruitCooldownCommand, null, null, true);
    }

    protected void OnClickInfo(GUIEventTarget target, string eventType)
    {
        DrillLog.Log("OnClickInfo");
        // The HUD is looked up by its tag, and saloons have their own info panel.
        TownHUD hud = GameObject.FindGameObjectWithTag("HUD").GetComponent<TownHUD>();
        if (building.model.Type == BuildingType.Saloon)
        {
            hud.saloonInfo.Open(building.model.Type, building.model.Level);
        }
        else
        {
            hud.buildingInfo.Open(building.model.Type, building.model.Level);
        }
        // Hides the menu by deactivating its GameObject while the info panel is open.
        base.gameObject.SetActive(false);
    }

    protected void OnClickGuardInfo(GUIEventTarget target, string eventType)
    {
        DrillLog.Log("OnClickGuardInfo");
        // With no guard stationed, the info shows the building's configured guard type at level 1.
        if (building.model.Guard == null)
        {
            building.town.hud.unitInfo.Open(building.model.Data.Guard, 1, false);
        }
        else
        {
            building.town.hud.unitInfo.Open(building.model.Guard.Type, building.model.Guard.Level, false);
        }
        base.gameObject.SetActive(false);
    }

    protected void OnClickGuardMove(GUIEventTarget target, string eventType)
    {
        DrillLog.Log("OnClickGuardMove");
        // Selection is turned off while the guard is being moved, and the building is deselected.
        building.town.selectEnabled = false;
        building.town.StartGuardMove(building.model);
        building.town.SelectBuilding(null);
    }

    protected void OnClickGuardUpgrade(GUIEventTarget target, string eventType)
    {
        DrillLog.Log("OnClickGuardUpgrade");
        building.town.hud.unitUpgradeConfirm.Open(building);
        base.gameObject.SetActive(false);
    }

    protected void OnClickFlipBuilding(GUIEventTarget target, string eventType)
    {
        DrillLog.Log("OnClickFlipBuilding");
        // Clicks made while the selection animation plays are ignored.
        if (building.InSelectAnimation)
        {
            return;
        }
        DrillModelCommandRespond drillModelCommandRespond = GameManager.instance.modelManager.ExecuteCommand(new FlipBuildingCommand(building.model)) as DrillModelCommandRespond;
        // A nonzero model result means the flip was rejected; it is only logged.
        if (drillModelCommandRespond.GetModelResult() != 0)
        {
            Debug.LogError("Building rotation failed");
        }
    }

    protected void OnClickUpgradeTroops(GUIEventTarget target, string eventType)
    {
        // This handler only logs the click.
        DrillLog.Log("OnClickUpgradeTroops");
    }

    protected void OnClickUpgrade(GUIEventTarget target, string eventType)
    {
        if (!TutorialLogic.instance.Allow("upgrade"))
        {
            return;
        }
        // The tutorial can block upgrades; an allowed click is reported before a confirmation
        // dialog opens.
        GameManager.instance.NotifyClick(target, "building-menu-upgrade");
        TownHUD hud = GameObject.FindGameObjectWithTag("HUD").GetComponent<TownHUD>();
        // The saloon and the courthouse have their own confirmation dialogs, and all other
        // buildings share one.
        if (building.model.Type == BuildingType.Saloon)
        {
            hud.saloonUpgradeConfirm.Open(building);
        }
        else if (building.model.Type == BuildingType.Courthouse)
        {
            hud.courthouseUpgradeConfirm.Open(building);
        }
        else
        {
            hud.buildingUpgradeConfirm.Open(building);
        }
        base.gameObject.SetActive(false);
    }

    protected void OnClickFinishBuilding(GUIEventTarget target, string eventType)
    {
        // Does nothing once construction has ended.
        if (building.model.BuildTime > 0)
        {
            FinishBuildingCommand finishBuildingCommand = new FinishBuildingCommand(building.model);
            finishBuildingCommand.ComebackMessageTranslations = LocalizationManager.GetTextForNotification("LOC_COME_BACK_TO_GAME");
            finishBuildingCommand.CostCoins = 0;
            finishBuildingCommand.CostGoods = 0;
            // Only diamonds are charged, at the model's finish cost. The command runs through the
            // currency path, and the town selection is cleared afterwards.
            finishBuildingCommand.CostDiamonds = building.model.GetFinishCost();
            GameManager.instance.ExecuteConsumeCurrencyCommand(finishBuildingCommand, null, null, false);
            TownManager.instance.townView.SelectBuilding(null);
        }
    }

    protected void OnClickFinishGuard(GUIEventTarget target, string eventType)
    {
        // Does nothing unless a guard upgrade is still running. Otherwise it pays the upgrade's
        // diamond finish cost and clears the selection.
        if (building.model.Guard != null && building.model.Guard.BuildTime > 0)
        {
            FinishGuardUpgradeCommand finishGuardUpgradeCommand = new FinishGuardUpgradeCommand(building.model.Guard);
            finishGuardUpgradeCommand.CostCoins = 0;
            finishGuardUpgradeCommand.CostGoods = 0;
            finishGuardUpgradeCommand.CostDiamonds = building.model.Guard.GetFinishCost();
            GameManager.instance.ExecuteConsumeCurrencyCommand(finishGuardUpgradeCommand, null, null, false);
            TownManager.instance.townView.SelectBuilding(null);
        }
    }

    protected void OnClickFinishParty(GUIEventTarget target, string eventType)
    {
        // Opens the troop recovery speed-up panel rather than paying from here.
        TownManager.instance.townView.hud.troopRecoverySpeedup.Open();
    }
}
