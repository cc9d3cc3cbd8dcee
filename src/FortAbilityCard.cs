/*
 * Shows one battle ability on a card in the fort popup: its state, its upgrade availability and
 * the hurry cost. Fort or another caller sets the type, and optionally graphic-only mode, before
 * Start runs. Start then resolves the player's ability and the fort building and draws the card.
 * Player and fort change events redraw the card through UpdateCard. Update drives the countdown
 * only while EnableTimer has turned it on. The info and hurry clicks open the ability popup or
 * spend diamonds to finish an upgrade.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Inspector data giving a per-ability icon position. GetIconOffset uses the first entry matching
/// the type and falls back to zero.
/// </summary>
[Serializable]
public class AbilityIconOffset
{
    public WestModel.BattleAbilityType type;
    public Vector3 offset;
}

public class FortAbilityCard : MonoBehaviour
{
    public GameObject DiamondsInfoContainer;
    public GameObject TimerContainer;
    public UILabel NameLabel;
    public UILabel Level;
    public UILabel LevelRequiredLabel;
    public UILabel DiamondCostLabel;
    public UILabel TimeLeft;
    public UISprite AbilitySprite;
    public UISprite TimerFill;
    public UISprite BG;
    public Color DisabledFontColor;
    public GUIEventTarget OpenInfoClickable;
    public GUIEventTarget HurryClickable;
    public GameObject UpgradeContainer1;
    public GameObject UpgradeContainer2;
    public List<AbilityIconOffset> IconOffsets;
    public GameObject CardDestroyEffect;

    /// <summary>
    /// This field is read in Start, so SetBattleAbilityType has to be called before the first
    /// frame.
    /// </summary>
    private WestModel.BattleAbilityType type;
    private Color originalFontColor;
    private WestModel.BuildingModel fortModel;
    /// <summary>
    /// This is null while the ability is not yet owned. OnPlayerModelChanged fills it once the
    /// player gains the ability.
    /// </summary>
    private WestModel.BattleAbilityModel abilityModel;
    private Fort fort;
    /// <summary>
    /// While true, Update refreshes the fill and the remaining time from abilityModel each frame.
    /// </summary>
    private bool upgradeTimer = false;
    private bool graphicOnly = false;

    private void Awake()
    {
        originalFontColor = NameLabel.color;
        WestModel.PlayerModel player = GameManager.instance.playerModel;
        // The player subscription is made in Awake so that it also covers graphic-only cards;
        // OnDestroy removes it.
        player.Changed += OnPlayerModelChanged;
    }

    public void Start()
    {
        WestModel.PlayerModel player = GameManager.instance.playerModel;
        abilityModel = player.GetBattleAbility(type);
        // Graphic-only cards get no click handlers and no fort subscription. SetGraphicOnly must
        // therefore run before Start.
        if (!graphicOnly)
        {
            OpenInfoClickable.SetEventHandler(OnClickInfo);
            HurryClickable.SetEventHandler(OnClickHurry);
            fortModel = player.Town.GetBuilding(WestModel.BuildingType.Fort);
            if (fortModel == null)
            {
                Debug.LogError("No Fort model found in Fort popup!?");
            }
            fortModel.Changed += OnFortModelChanged;
        }

        UpdateCard();
    }

    public void OnDestroy()
    {
        if (fortModel != null)
        {
            fortModel.Changed -= OnFortModelChanged;
        }

        WestModel.PlayerModel player = GameManager.instance.playerModel;
        player.Changed -= OnPlayerModelChanged;
    }

    /// <summary>
    /// This turns the card into a bare icon. Clicks are cleared now, and UpdateCard hides every
    /// other element.
    /// </summary>
    public void SetGraphicOnly()
    {
        OpenInfoClickable.SetEventHandler(null);
        HurryClickable.SetEventHandler(null);
        graphicOnly = true;
    }

    public void SetBattleAbilityType(WestModel.BattleAbilityType type)
    {
        this.type = type;
    }

    public void SetFort(Fort fort)
    {
        this.fort = fort;
    }

    private Vector3 GetIconOffset(WestModel.BattleAbilityType type)
    {
        if (IconOffsets != null)
        {
            for (int i = 0; i < IconOffsets.Count; ++i)
            {
                if (IconOffsets[i].type == type)
                {
                    return IconOffsets[i].offset;
                }
            }
        }

        return Vector3.zero;
    }

    private void UpdateCard()
    {
        if (graphicOnly)
        {
            EnableTimer(false);
            DiamondsInfoContainer.SetActive(false);
            EnableCardSprite(true);
            NameLabel.gameObject.SetActive(false);
            Level.gameObject.SetActive(false);
            LevelRequiredLabel.gameObject.SetActive(false);
            UpgradeContainer1.gameObject.SetActive(false);
            UpgradeContainer2.gameObject.SetActive(false);
            BG.enabled = false;

            AbilitySprite.gameObject.transform.localPosition = GetIconOffset(type);
            AbilitySprite.MakePixelPerfect();
            
            return;
        }

        // The placeholder card shows the greyed coming-soon text with no icon colour, timer or
        // level.
        if (type == WestModel.BattleAbilityType.None)
        {
            EnableCardSprite(false);
            EnableTimer(false);
            DiamondsInfoContainer.SetActive(false);
            Level.gameObject.SetActive(false);
            NameLabel.text = LocalizationManager.GetText("LOC_FORT_COMING_SOON");
            NameLabel.color = DisabledFontColor;
            LevelRequiredLabel.gameObject.SetActive(false);
            UpgradeContainer1.gameObject.SetActive(false);
            UpgradeContainer2.gameObject.SetActive(false);
        }
        else
        {
            NameLabel.text = GameManager.instance.GetBattleAbilityName(type);
            NameLabel.color = originalFontColor;
            Level.color = originalFontColor;

            // A card for an ability that is not owned yet shows the courthouse level needed for
            // level 1.
            if (abilityModel == null)
            {
                EnableCardSprite(false);
                EnableTimer(false);
                Level.gameObject.SetActive(false);
                DiamondsInfoContainer.SetActive(false);

                int level = GetCourthouseLevelRequired(1);
                LevelRequiredLabel.gameObject.SetActive(true);
                LevelRequiredLabel.text = LocalizationManager.GetText("LOC_ABILITY_COURTHOUSE_LEVEL_REQUIRED", level);
                UpgradeContainer1.gameObject.SetActive(false);
                UpgradeContainer2.gameObject.SetActive(false);
            }
            else
            {
                WestModel.PlayerModel player = GameManager.instance.playerModel;
                int currentLevel = abilityModel == null ? 1 : abilityModel.Level;
                Level.gameObject.SetActive(true);
                Level.text = LocalizationManager.GetText("LOC_ABILITY_LEVEL", abilityModel.Level);

                WestModel.BattleAbilityLevelData nextModel = GameManager.instance.gameEconomyData.GetBattleAbilityData(type).GetLevelData(currentLevel + 1);

                // With no next level, or with a fort too low for it, the icon turns black and
                // white. For example, if level 3 needs fort level 4 and the fort is at 3, the card
                // shows the fort requirement of 4. If no level data exists beyond the current one,
                // it shows the max-level text instead.
                if (nextModel == null || nextModel.FortLevelRequired > player.Town.GetBuilding(WestModel.BuildingType.Fort).Level)
                {
                    EnableCardSprite(false);
                    LevelRequiredLabel.gameObject.SetActive(true);
                    if (nextModel != null && nextModel.FortLevelRequired > player.Town.GetBuilding(WestModel.BuildingType.Fort).Level)
                    {
                        LevelRequiredLabel.text = LocalizationManager.GetText("LOC_FORT_LEVEL_REQUIRED", nextModel.FortLevelRequired);
                    }
                    else
                    {
                        LevelRequiredLabel.text = LocalizationManager.GetText("LOC_BATTLE_ABILITY_ALREADY_MAX_LEVEL");
                    }
                    UpgradeContainer1.gameObject.SetActive(false);
                    UpgradeContainer2.gameObject.SetActive(false);
                }
                else
                {
                    LevelRequiredLabel.gameObject.SetActive(false);

                    EnableCardSprite(true);

                    UpgradeContainer1.gameObject.SetActive(true);
                    UpgradeContainer2.gameObject.SetActive(true);
                }

                // An upgrade in progress overrides the branch above. The card shows the timer and
                // the diamond finish cost and hides the upgrade containers.
                if (abilityModel.IsUpgrading)
                {
                    EnableTimer(true);
                    DiamondsInfoContainer.SetActive(true);

                    DiamondCostLabel.text = Helpers.FormatNumber(abilityModel.GetFinishCost());

                    UpgradeContainer1.gameObject.SetActive(false);
                    UpgradeContainer2.gameObject.SetActive(false);
                }
                else
                {
                    EnableTimer(false);
                    DiamondsInfoContainer.SetActive(false);
                }
            }
        }

        // The icon offset is applied after the sprite and atlas are set, so MakePixelPerfect sizes
        // the final sprite.
        AbilitySprite.gameObject.transform.localPosition = GetIconOffset(type);
        AbilitySprite.MakePixelPerfect();
    }

    void Update()
    {
        if (upgradeTimer)
        {
            // InverseLerp from the duration down to 0 makes the fill grow as the remaining time
            // shrinks. With a 60000 ms duration and 15000 ms left, the fill is 0.75.
            TimerFill.fillAmount = Mathf.InverseLerp(abilityModel.UpgradeDuration, 0f, abilityModel.UpgradeTime);
            TimeLeft.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(abilityModel.UpgradeTime));
        }
    }

    private void EnableTimer(bool enabled)
    {
        upgradeTimer = enabled;
        // SetActive is skipped when the state already matches.
        if (TimerContainer.activeSelf != enabled)
        {
            TimerContainer.SetActive(enabled);
        }
    }

    /// <summary>
    /// The sprite name is set every time. Only the atlas changes, between the full-colour and
    /// black-and-white versions of the same sprite.
    /// </summary>
    private void EnableCardSprite(bool enabled)
    {
        AbilitySprite.spriteName = Helpers.GetAbilityFortSpriteName(type);
        AbilitySprite.atlas = enabled ?
            TownManager.instance.townView.hud.CompressedNormalAtlas :
            TownManager.instance.townView.hud.CompressedBlackAndWhiteAtlas;
    }

    private int GetCourthouseLevelRequired(int level)
    {
        WestModel.GameEconomyData economy = GameManager.instance.gameEconomyData;
        WestModel.BattleAbilityData data = economy.GetBattleAbilityData(type);            
        // The level data for the requested level must exist, since its field is read without a
        // null check.
        return data.GetLevelData(level).CourthouseLevelRequired;
    }

    private void OnFortModelChanged(BaseModel.ModelObject m, string changed, object arg)
    {
        UpdateCard();
    }

    private void OnPlayerModelChanged(BaseModel.ModelObject m, string changed, object arg)
    {
        // Only these three change names redraw the card. A newly unlocked ability is looked up the
        // first time one of them arrives.
        if (changed == "newAbility" || changed == "abilityUpgrading" || changed == "abilityUpgraded")
        {
            if (abilityModel == null)
            {
                abilityModel = GameManager.instance.playerModel.GetBattleAbility(type);
            }
            UpdateCard();
        }

        if (changed == "abilityUpgraded")
        {
            if (arg is WestModel.BattleAbilityType)
            {
                // The effect spawns only on the card whose type matches the upgraded ability, and
                // never on graphic-only cards.
                if ((WestModel.BattleAbilityType)arg == type && !graphicOnly)
                {
                    Helpers.InstantiateToParent(CardDestroyEffect, gameObject);
                }
            }
        }
    }

    private void OnClickInfo(GUIEventTarget target, string eventType)
    {
        // The info popup opens only while no upgrade is running, and never for the placeholder
        // card.
        if (abilityModel == null || abilityModel.IsUpgrading == false)
        {
            if (type != WestModel.BattleAbilityType.None)
            {
                var popup = TownManager.instance.townView.hud.fortAbilityInfo;
                popup.SetAbility(type);
                popup.Open(true, fort, true);
            }
        }
    }

    private void OnClickHurry(GUIEventTarget target, string eventType)
    {
        // Hurrying is possible only during an upgrade. The command charges diamonds equal to the
        // current finish cost and no coins or goods.
        if (abilityModel == null || abilityModel.IsUpgrading == false)
        {
            return;
        }

        WestModel.FinishBattleAbilityUpgradeCommand command = new WestModel.FinishBattleAbilityUpgradeCommand(abilityModel);
        command.CostCoins = 0;
        command.CostGoods = 0;
        command.CostDiamonds = abilityModel.GetFinishCost();

        GameManager.instance.ExecuteConsumeCurrencyCommand(command);
    }
}
