/*
 * Shows a popup for one battle ability: its name, description, a card graphic, its current stats
 * with per-level gains, and the cost, time and requirement text for the next upgrade. It also
 * offers buttons that send a normal or a diamond-priced instant upgrade through the game manager.
 * SetAbility must be called before Open, because OnOpen runs UpdateGUI, which reads the stored
 * ability type to rebuild every widget. The card and the statistic rows are made from prefabs on
 * each refresh, and the previous ones are destroyed first, so repeated opens don't stack objects.
 * Both upgrade handlers look the ability up again at click time and close the popup only on an OK
 * result.
 */
using UnityEngine;
using System.Collections.Generic;
using WestModel;
using System;

public class FortAbilityInfo : PopupController
{
    public GameObject AbilityStatisticPrefab;
    public GameObject AbilityStatisticContainer;
    public float AbilityStatisticSpacing;
    public GUIEventTarget ClickableDarken;
    public GUIEventTarget ClickableClose;
    public GUIEventTarget UpgradeClickable;
    public GUIEventTarget InstantUpgradeClickable;
    public UILabel AbilityNameLabel;
    public UILabel DescriptionLabel;
    public UILabel UpgradeTopicLabel;
    public UILabel UpgradeRequiredLabel;
    public UILabel DiamondsLabel;
    public UILabel CoinsLabel;
    public UILabel GoodsLabel;
    public UILabel TimeLabel;
    public UISprite CoinsSprite;
    public UISprite GoodsSprite;
    public GameObject CardContainer;
    public GameObject AbilityCardPrefab;

    /// <summary>
    /// Half the vertical gap between the coin and goods cost rows, measured in Start. It is used to
    /// centre the one remaining row when the other cost is zero.
    /// </summary>
    private float noValueOffset;
    private float originalCoinsPosition;
    private float originalGoodsPosition;
    private BattleAbilityType abilityType;
    /// <summary>
    /// Holds the rows that AddStatistic created for the current refresh. It is null when there are
    /// none, and ClearStats relies on that.
    /// </summary>
    private List<AbilityStatistic> stats;
    private FortAbilityCard abilityCard;

    protected override void Start()
    {
        base.Start();

        SetEventHandler(this.UpgradeClickable, this.OnUpgrade);
        SetEventHandler(this.InstantUpgradeClickable, this.OnInstantUpgrade);
        SetEventHandler(this.ClickableDarken, this.OnClickClose);
        SetEventHandler(this.ClickableClose, this.OnClickClose);

        // Both positions are read before Close(false) deactivates the popup and before UpdateGUI
        // moves the rows, so they stay the unshifted baselines. Example: coins at y 20 and goods
        // at y -20 give an offset of 20, so a lone goods row moves to -20 + 20 = 0 and a lone
        // coins row moves to 20 - 20 = 0.
        originalCoinsPosition = CoinsLabel.transform.localPosition.y;
        originalGoodsPosition = GoodsLabel.transform.localPosition.y;
        noValueOffset = (originalCoinsPosition - originalGoodsPosition) * 0.5f;

        Close(false);
    }

    protected override void OnOpen()
    {
        UpdateGUI();
    }

    public void SetAbility(BattleAbilityType type)
    {
        this.abilityType = type;
    }

    private void UpdateGUI()
    {
        PlayerModel playerModel = GameManager.instance.playerModel;
        GameEconomyData data = GameManager.instance.gameEconomyData;

        BattleAbilityModel ability = playerModel.GetBattleAbility(this.abilityType);

        this.AbilityNameLabel.text = GameManager.instance.GetBattleAbilityName(this.abilityType);
        this.DescriptionLabel.text = GameManager.instance.GetBattleAbilityDescription(this.abilityType);

        // The old card is destroyed and its reference dropped before a new one is made, so each
        // refresh leaves a single card under CardContainer.
        if (abilityCard != null)
        {
            Destroy(abilityCard.gameObject);
            this.abilityCard = null;
        }

        GameObject cardObject = Helpers.InstantiateToParent(this.AbilityCardPrefab, this.CardContainer);
        this.abilityCard = cardObject.GetComponent<FortAbilityCard>();
        this.abilityCard.SetBattleAbilityType(this.abilityType);
        this.abilityCard.SetGraphicOnly();

        // An ability the player doesn't own has no model, so level 1 data stands in for it.
        // Otherwise levelData is for the owned level and nextLevelData for the level above it,
        // which the checks below treat as possibly null.
        int nextLevel = (ability == null) ? 1 : ability.Level;
        BattleAbilityLevelData levelData = data.GetBattleAbilityData(this.abilityType).GetLevelData(nextLevel);
        BattleAbilityLevelData nextLevelData = data.GetBattleAbilityData(this.abilityType).GetLevelData(nextLevel + 1);

        if (ability == null)
        {
            // Not owned: both upgrade buttons are hidden and the label shows the courthouse level
            // that level 1 requires.
            this.UpgradeClickable.gameObject.SetActive(false);
            this.InstantUpgradeClickable.gameObject.SetActive(false);
            this.UpgradeRequiredLabel.gameObject.SetActive(true);
            this.UpgradeRequiredLabel.text = LocalizationManager.GetText("LOC_ABILITY_COURTHOUSE_LEVEL_REQUIRED", levelData.CourthouseLevelRequired);
        }
        else if (ability.Level >= ability.Data.MaxLevel || nextLevelData == null)
        {
            // At max level, or with no data for a further level, no buttons are shown and only the
            // already-max text appears. The cost labels keep whatever a previous refresh wrote.
            this.UpgradeClickable.gameObject.SetActive(false);
            this.InstantUpgradeClickable.gameObject.SetActive(false);
            this.UpgradeRequiredLabel.gameObject.SetActive(true);
            this.UpgradeRequiredLabel.text = LocalizationManager.GetText("LOC_BATTLE_ABILITY_ALREADY_MAX_LEVEL");
        }
        else
        {
            // Both buttons appear only when CanUpgrade returns OK. A FortLevelTooLow result shows
            // the fort level the next level needs instead, and any other result shows neither
            // buttons nor a requirement.
            this.UpgradeClickable.gameObject.SetActive(ability.CanUpgrade() == DrillModelResult.OK);
            this.InstantUpgradeClickable.gameObject.SetActive(ability.CanUpgrade() == DrillModelResult.OK);

            if (ability.CanUpgrade() == DrillModelResult.FortLevelTooLow)
            {
                this.UpgradeRequiredLabel.gameObject.SetActive(true);
                this.UpgradeRequiredLabel.text = LocalizationManager.GetText("LOC_FORT_LEVEL_REQUIRED", nextLevelData.FortLevelRequired);
            }
            else
            {
                this.UpgradeRequiredLabel.gameObject.SetActive(false);
            }

            // A zero or negative coin cost hides the coin row and shifts the goods row by
            // noValueOffset toward the middle. Otherwise the goods row goes back to its baseline,
            // which undoes a shift from an earlier refresh.
            if (nextLevelData.CostCoins <= 0)
            {
                this.CoinsLabel.enabled = false;
                this.CoinsSprite.enabled = false;
                this.GoodsLabel.transform.localPosition = new Vector3(GoodsLabel.transform.localPosition.x, originalGoodsPosition + noValueOffset, GoodsLabel.transform.localPosition.z);
                this.GoodsSprite.transform.localPosition = new Vector3(GoodsSprite.transform.localPosition.x, originalGoodsPosition + noValueOffset, GoodsSprite.transform.localPosition.z);
            }
            else
            {
                this.CoinsLabel.enabled = true;
                this.CoinsSprite.enabled = true;
                this.GoodsLabel.transform.localPosition = new Vector3(GoodsLabel.transform.localPosition.x, originalGoodsPosition, GoodsLabel.transform.localPosition.z);
                this.GoodsSprite.transform.localPosition = new Vector3(GoodsSprite.transform.localPosition.x, originalGoodsPosition, GoodsSprite.transform.localPosition.z);
            }

            // Goods follow the same rule mirrored: the coin row moves down by noValueOffset when
            // goods cost nothing. If both costs are zero, both rows are hidden.
            if (nextLevelData.CostGoods <= 0)
            {
                this.GoodsLabel.enabled = false;
                this.GoodsSprite.enabled = false;
                this.CoinsLabel.transform.localPosition = new Vector3(CoinsLabel.transform.localPosition.x, originalCoinsPosition - noValueOffset, CoinsLabel.transform.localPosition.z);
                this.CoinsSprite.transform.localPosition = new Vector3(CoinsSprite.transform.localPosition.x, originalCoinsPosition - noValueOffset, CoinsSprite.transform.localPosition.z);
            }
            else
            {
                this.GoodsLabel.enabled = true;
                this.GoodsSprite.enabled = true;
                this.CoinsLabel.transform.localPosition = new Vector3(CoinsLabel.transform.localPosition.x, originalCoinsPosition, CoinsLabel.transform.localPosition.z);
                this.CoinsSprite.transform.localPosition = new Vector3(CoinsSprite.transform.localPosition.x, originalCoinsPosition, CoinsSprite.transform.localPosition.z);
            }

            // The coin and goods amounts come from the ability model, while the time comes from
            // nextLevelData.UpgradeTime, which TimeSpan.FromSeconds reads as seconds.
            this.DiamondsLabel.text = Helpers.FormatNumber(ability.InstantUpgradeCostInDiamonds());
            this.CoinsLabel.text = Helpers.FormatNumber(ability.UpgradeCostCoins);
            this.GoodsLabel.text = Helpers.FormatNumber(ability.UpgradeCostGoods);
            this.TimeLabel.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromSeconds(nextLevelData.UpgradeTime));
        }

        // Old rows are destroyed before a fresh list is built. Position counts only the stats
        // actually added, so the rows pack together without gaps.
        ClearStats();
        int position = 0;
        stats = new List<AbilityStatistic>();

        // With no owned ability or no next level, the title shows the level number itself.
        // Otherwise it names nextLevel + 1 as the target, using the upgrading wording while
        // IsUpgrading is set.
        this.UpgradeTopicLabel.text = ((nextLevelData == null || ability == null) ? LocalizationManager.GetText("LOC_BUILDING_LEVEL", nextLevel) : LocalizationManager.GetText((ability.IsUpgrading) ? "LOC_UPGRADING_ABILITY_TO_LEVEL" : "LOC_UPGRADE_ABILITY_TO_LEVEL", nextLevel + 1));

        // Each stat appears only when its current value is positive. The gain is next minus
        // current, left blank when the ability isn't owned or has no next level. Example: Amount 3
        // now and 5 next shows 3 with a gain of 2.
        if (levelData.Amount > 0)
            AddStatistic("LOC_STATS_AMOUNT", Helpers.FormatNumber(levelData.Amount), (nextLevelData == null || ability == null) ? string.Empty : Helpers.FormatGainNumber(nextLevelData.Amount - levelData.Amount), position++);

        // Both the value and the gain are divided by 1000 before formatting.
        if (levelData.Duration > 0)
            AddStatistic("LOC_STATS_DURATION", Helpers.FormatNumber(levelData.Duration / 1000), (nextLevelData == null || ability == null) ? string.Empty : Helpers.FormatGainNumber((nextLevelData.Duration - levelData.Duration) / 1000), position++);

        if (levelData.Strength > 0f)
            AddStatistic("LOC_STATS_STRENGTH", Helpers.FormatNumber(levelData.Strength), (nextLevelData == null || ability == null) ? string.Empty : Helpers.FormatGainNumber(nextLevelData.Strength - levelData.Strength), position++);
    }

    /// <summary>
    /// Places a row at AbilityStatisticSpacing times index along local y, so the sign of the
    /// spacing decides whether the rows run up or down. A gain string equal to "0" is replaced by
    /// an empty string.
    /// </summary>
    private void AddStatistic(string localizationName, string value, string gainValue, int index)
    {
        GameObject statObject = Helpers.InstantiateToParent(this.AbilityStatisticPrefab, this.AbilityStatisticContainer);
        Vector3 pos = new Vector3(0, AbilityStatisticSpacing * index, 0);

        statObject.transform.localPosition = pos;

        AbilityStatistic statistic = statObject.GetComponent<AbilityStatistic>();
        statistic.SetStatistics(LocalizationManager.GetText(localizationName), value, (gainValue == "0") ? string.Empty : gainValue);

        stats.Add(statistic);
    }


    /// <summary>
    /// Rows are destroyed on close, so a reopened popup starts with none.
    /// </summary>
    void OnClickClose(GUIEventTarget target, string eventType)
    {
        ClearStats();
        Close();
    }

    void ClearStats()
    {
        if (stats != null)
        {
            for (int i = 0; i < stats.Count; i++)
                Destroy(stats[i].gameObject);

            stats = null;
        }
    }

    /// <summary>
    /// Builds a timed upgrade priced in the model's coin and goods costs with no diamonds, needing
    /// the fort but not the carpenter. The popup closes only when the result is OK, and an unowned
    /// ability (null model) does nothing.
    /// </summary>
    void OnUpgrade(GUIEventTarget target, string eventType)
    {
        PlayerModel playerModel = GameManager.instance.playerModel;
        BattleAbilityModel ability = playerModel.GetBattleAbility(this.abilityType);

        if (ability == null)
            return;

        UpgradeBattleAbilityCommand command = new UpgradeBattleAbilityCommand(ability);

        command.MessageTranslations = GameManager.instance.GetUpgradeNotificationMessage(ability);
        command.CostCoins = ability.UpgradeCostCoins;
        command.CostGoods = ability.UpgradeCostGoods;
        command.CostDiamonds = 0;
        command.NeedCarpenter = false;
        command.NeedFort = true;

        GameManager.instance.ExecuteConsumeCurrencyCommand(command, result =>
        {
            if (result == DrillModelResult.OK)
                Close();
        }, this, true);
    }

    /// <summary>
    /// The instant upgrade is priced only in diamonds, from InstantUpgradeCostInDiamonds. Among
    /// failures only NotEnoughCapacity posts a notice, and the popup stays open for every result
    /// other than OK.
    /// </summary>
    void OnInstantUpgrade(GUIEventTarget target, string eventType)
    {
        PlayerModel playerModel = GameManager.instance.playerModel;
        BattleAbilityModel ability = playerModel.GetBattleAbility(this.abilityType);

        if (ability == null)
            return;

        InstantBattleAbilityCommand command = new InstantBattleAbilityCommand(ability);

        command.CostCoins = 0;
        command.CostGoods = 0;
        command.CostDiamonds = ability.InstantUpgradeCostInDiamonds();
        command.NeedCarpenter = false;
        command.UseDiamonds = false;

        GameManager.instance.ExecuteConsumeCurrencyCommand(command, result =>
        {
            if (result == DrillModelResult.OK)
                Close();
            else if (result == DrillModelResult.NotEnoughCapacity)
            {
                TownManager.instance.townView.hud.SetNotification("LOC_NOT_ENOUGH_CAPACITY", 4f);
            }
        }, this, false);
    }
}
