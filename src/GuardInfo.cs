/*
 * Shows a popup that describes a guard at a given level: its portrait, name, level caption, a
 * column of stat rows, and the price and requirements for the next level of the building tied to
 * that guard. Either Open overload stores the type, level and gain flag before calling Open(true),
 * and OnOpen reads those fields to build the stat rows and the price and requirement widgets. The
 * pay buttons run OnPayDiamonds or OnPayTime, which check courthouse and player levels against
 * buildingView's model and then send an instant or a normal upgrade command through GameManager.
 * OnClose destroys the spawned rows, shows the building menu again and clears buildingView, so the
 * pay handlers need the BuildingView overload to have opened the popup.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class GuardInfo: PopupController
{
	/// <summary>
	/// When true, the level caption reads as "upgrade to level+1" instead of the plain level, and
	/// rows use StatisticsSpacingUpgrade instead of StatisticsSpacingInfo.
	/// </summary>
	public bool upgradePopup = false;

    public GUIEventTarget clickableCancel;
    public GUIEventTarget clickableBG;
    public UILabel characterName;
    public UILabel characterLevel;
    public UILabel characterDescription;
    public UISprite characterImage;
    public GameObject StatisticHolder;
    public GameObject StatisticPrefab;
    public float offset;
	/// <summary>
	/// Vertical gap between stat rows. Row i is placed at y = -i * spacing, so with the info
	/// spacing of 60 the third row (i = 2) sits at -120.
	/// </summary>
	public float StatisticsSpacingInfo = 60;
	public float StatisticsSpacingUpgrade = 76;

	public GUIEventTarget clickablePayDiamonds;
	public GUIEventTarget clickablePayTime;
    public GameObject PayDiamonds;
	public GameObject PayTime; 
	public UILabel diamondAmount;
	public UILabel coinsAmount;
	public UILabel goodsAmount;
	public UILabel buildTime;
    public UISprite coinsSprite;
    public UISprite goodsSprite;
    public float noValueOffset;
    public float origCoinsPosition;
    public float origGoodsPosition;
	public UILabel sheriffLevelRequired;

	public GameObject GoodsPrice;
	public GameObject CoinsPrice;
	/// <summary>
	/// If both the coin and the goods cost are above zero, coins go to TopPrice and goods to
	/// BottomPrice. Otherwise the one visible price sits at BottomPrice.
	/// </summary>
	public Vector2 BottomPrice;
	public Vector2 TopPrice;

	/// <summary>
	/// Rows created in OnOpen. OnClose destroys their GameObjects and sets this to null.
	/// </summary>
	private List<BuildingStatistic> statisticObjects;
    /// <summary>
    /// Set only by Open(BuildingView) and cleared in OnClose. The pay handlers and both upgrade
    /// commands read its model.
    /// </summary>
    private BuildingView buildingView;
	private WestModel.CharacterModel character;
    private WestModel.CharacterType characterType;
    private int level;
	private bool showStatUpgrades;

    protected override void Start()
    {
        base.Start();

        SetEventHandler(clickableCancel, OnCloseClick);
        SetEventHandler(clickableBG, OnCloseClick);
		SetEventHandler(clickablePayDiamonds, OnPayDiamonds);
		SetEventHandler(clickablePayTime, OnPayTime);
		
        // Hides the popup at startup, after the handlers are wired, so it stays hidden until an
        // Open overload is called.
        Close(false);
    }

    /// <summary>
    /// Builds one row per stat that is above zero at the current level: hit points come from the
    /// level data of the guard's building, deployment cost from card data, and the rest from the
    /// character's level data. With getUpgrade, each row's gain is next level minus current level
    /// and is left blank when the difference is zero. For example, DPS of 40 at level 3 and 55 at
    /// level 4 gives the value "40" and a gain formatted from 15.
    /// </summary>
    public List<Statistic> GetCharacterStatistics(WestModel.CharacterType characterType, int level, bool getUpgrade )
    {
        TownHUD hud = TownManager.instance.townView.hud;
		WestModel.GameEconomyData data = GameManager.instance.gameEconomyData;
        WestModel.CardData cardData = data.GetCardData (characterType);
        WestModel.CharacterLevelData guardData = data.GetCharacterData(characterType).GetLevelData(level);
        WestModel.CharacterLevelData guardUpgrade = null;
		// If the next level's data comes back null, guardUpgrade stays null. The guard rows below
		// then show no gain and the experience row is skipped.
		if (getUpgrade) {
			guardUpgrade = data.GetCharacterData(characterType).GetLevelData(level+1);
		}
        // The building's level data is looked up with the same level number as the guard.
        WestModel.BuildingLevelData bldData = data.GetBuildingData(data.GetBuildingForGuard(characterType)).GetLevelData(level);
        WestModel.BuildingLevelData bldDataUpgrade = null;
		if (getUpgrade) {
			bldDataUpgrade = data.GetBuildingData(data.GetBuildingForGuard(characterType)).GetLevelData(level+1);
		}
        
        List<Statistic> statistics = new List<Statistic>();
        if (bldData.HitPoints > 0)
        {
			// The hit point gain depends only on the building's next-level data, not on
			// guardUpgrade.
			if(bldDataUpgrade != null)
			{
				statistics.Add( new Statistic{ title = LocalizationManager.GetText("LOC_STATS_HITPOINTS"), 
					icon = hud.HitPointsIconName, 
					value = Helpers.FormatNumber(bldData.HitPoints), 
					gainValue = (bldDataUpgrade.HitPoints - bldData.HitPoints) == 0 ? string.Empty : Helpers.FormatGainNumber(bldDataUpgrade.HitPoints - bldData.HitPoints)} 
				);
			}
			else
			{
				statistics.Add( new Statistic{ title = LocalizationManager.GetText("LOC_STATS_HITPOINTS"), 
					icon = hud.HitPointsIconName, 
					value = Helpers.FormatNumber(bldData.HitPoints), 
					gainValue = string.Empty} 
				);
			}
        }

        if( guardData.AttackRange > 0 )
        {
			if(guardUpgrade != null)
			{
				statistics.Add( new Statistic{ title = LocalizationManager.GetText("LOC_STATS_ATTACKRANGE"),
					icon = string.Empty, 
					value = guardData.MinAttackRange == 0 ? Helpers.FormatNumber(guardData.AttackRange) : Helpers.FormatNumber(guardData.MinAttackRange) + "-" + Helpers.FormatNumber(guardData.AttackRange),
					gainValue = (guardUpgrade.AttackRange - guardData.AttackRange)== 0 ? string.Empty : Helpers.FormatGainNumber(guardUpgrade.AttackRange - guardData.AttackRange)} 
				);
			}
			else
			{
				statistics.Add( new Statistic{ title = LocalizationManager.GetText("LOC_STATS_ATTACKRANGE"),
					icon = string.Empty, 
					value = guardData.MinAttackRange == 0 ? Helpers.FormatNumber(guardData.AttackRange) : Helpers.FormatNumber(guardData.MinAttackRange) + "-" + Helpers.FormatNumber(guardData.AttackRange),
					gainValue = string.Empty} 
				);
			}
        }
        if( guardData.DamagePerSecond > 0 )
        {
			if(guardUpgrade != null)
			{
				statistics.Add( new Statistic{ title = LocalizationManager.GetText("LOC_STATS_DPS"),
					icon = string.Empty, 
					value = Helpers.FormatNumber(guardData.DamagePerSecond),
					gainValue = (guardUpgrade.DamagePerSecond - guardData.DamagePerSecond)== 0 ? string.Empty : Helpers.FormatGainNumber(guardUpgrade.DamagePerSecond - guardData.DamagePerSecond)} 
				);
			}
			else
			{
				statistics.Add( new Statistic{ title = LocalizationManager.GetText("LOC_STATS_DPS"),
					icon = string.Empty, 
					value = Helpers.FormatNumber(guardData.DamagePerSecond),
					gainValue = string.Empty} 
				);
			}
        }

		if( guardData.PartyTime > 0 )
		{
			if(guardUpgrade != null)
			{
				statistics.Add( new Statistic{ title = LocalizationManager.GetText("LOC_STATS_PARTYTIME"),
					icon = string.Empty, 
					value = Helpers.FormatNumber(guardData.PartyTime),
					gainValue =(guardUpgrade.PartyTime - guardData.PartyTime)== 0 ? string.Empty : Helpers.FormatGainNumber(guardUpgrade.PartyTime - guardData.PartyTime)} 
				);
			}
			else
			{
				statistics.Add( new Statistic{ title = LocalizationManager.GetText("LOC_STATS_PARTYTIME"),
					icon = string.Empty, 
					value = Helpers.FormatNumber(guardData.PartyTime),
					gainValue = string.Empty} 
				);
			}
		}

        if( guardData.DamageRadius > 0 )
        {
			if(guardUpgrade != null)
			{
				statistics.Add( new Statistic{ title = LocalizationManager.GetText("LOC_STATS_SPLASHRANGE"),
					icon = string.Empty, 
					value = Helpers.FormatNumber(guardData.DamageRadius),
					gainValue = (guardUpgrade.DamageRadius - guardData.DamageRadius) == 0 ? string.Empty : Helpers.FormatGainNumber(guardUpgrade.DamageRadius - guardData.DamageRadius)} 
				);
			}
			else
			{
				statistics.Add( new Statistic{ title = LocalizationManager.GetText("LOC_STATS_SPLASHRANGE"),
					icon = string.Empty, 
					value = Helpers.FormatNumber(guardData.DamageRadius),
					gainValue = string.Empty} 
				);
			}
        }

        // cardData may be null, and this row never carries a gain.
        if( cardData != null && cardData.DeploymentCost > 0 )
        {
            statistics.Add( new Statistic{ title = LocalizationManager.GetText("LOC_STATS_DEPLOYMENTCOST"),
                icon = string.Empty, 
                value = Helpers.FormatNumber(cardData.DeploymentCost),
                gainValue = string.Empty} 
            );
        }

		// The experience row has an empty value. Its gain is the next level's Xp itself, not a
		// difference between levels.
		if( getUpgrade && guardUpgrade != null)
		{
				statistics.Add( new Statistic{ title = LocalizationManager.GetText("LOC_STATS_EXPERIENCE"),
					icon = string.Empty, 
					value = string.Empty,
					gainValue = Helpers.FormatGainNumber(guardUpgrade.Xp)} 
				);
		}
        
        return statistics;
    }

    /// <summary>
    /// Takes the guard's type and level from the building's model and always asks for upgrade
    /// gains.
    /// </summary>
    public void Open(BuildingView buildingView)
    {
		this.buildingView = buildingView;
		this.Open(buildingView.model.Guard.Type, buildingView.model.Guard.Level, true);
    }

	/// <summary>
	/// Stores the state that OnOpen reads and does not touch buildingView. After a close that field
	/// is null, so the pay buttons then have no building to work on.
	/// </summary>
	public void Open(WestModel.CharacterType characterType, int level, bool showStatUpgrades)
	{
		this.characterType = characterType;
		this.level = level;
		this.showStatUpgrades = showStatUpgrades;
		Open(true);
	}

    protected override void OnOpen()
    {
        // A new list is made on each opening, because OnClose nulls the previous one after
        // destroying its rows.
        statisticObjects = new List<BuildingStatistic>();

        GameManager gameManager = GameManager.instance;

        characterImage.spriteName = Helpers.GetImageName(characterType);
        characterName.text = gameManager.GetCharacterName(characterType);
		if(upgradePopup)
		{
			characterLevel.text = LocalizationManager.GetText("LOC_UPGRADE_TO_LEVEL", level+1);
		}
		else
		{
			characterLevel.text = LocalizationManager.GetText("LOC_INFO_LEVEL", level);
		}
        if (characterDescription != null)
        {
            characterDescription.text = gameManager.GetCharacterDescription(characterType);
        }
		
		float spacing = upgradePopup? StatisticsSpacingUpgrade : StatisticsSpacingInfo;
        List<Statistic> characterStats;
		// Gains are shown whenever the popup was opened from a building, whatever the
		// showStatUpgrades value.
		if( buildingView != null || showStatUpgrades)
		{
	        characterStats = GetCharacterStatistics(characterType , level, true);
		}
		else
		{
	        characterStats = GetCharacterStatistics(characterType , level, false);
		}

        for (int i = 0; i < characterStats.Count; i++)
        {
            Statistic statistic = characterStats[i];
            GameObject statObject = Helpers.InstantiateToParent(StatisticPrefab, StatisticHolder);
            Vector3 position = statObject.transform.localPosition;
            position.y = -i * spacing;
            statObject.transform.localPosition = position;
            BuildingStatistic bstat = statObject.GetComponent<BuildingStatistic>();
            bstat.SetStatistics(statistic.title, statistic.icon, statistic.value, statistic.gainValue);
            statisticObjects.Add(bstat);
        }
		
		// The next-level data of the guard's building drives all price labels and the requirement
		// checks below. When it is null, all of them are skipped and keep their previous state.
		WestModel.BuildingLevelData courthouseAccessData = gameManager.gameEconomyData.GetBuildingData(gameManager.gameEconomyData.GetBuildingForGuard(characterType)).GetLevelData(level + 1);

		if(diamondAmount != null && courthouseAccessData != null)
		{
			// The diamond price adds the diamond equivalents of the coin cost, the goods cost and
			// the build time. BuildTime is in seconds, as the FromSeconds call below shows, and is
			// multiplied by 1000 before TimeToDiamonds.
			diamondAmount.text = Helpers.FormatNumber(
				gameManager.gameEconomyData.CurrencyToDiamonds(courthouseAccessData.CostCoins)
				+ gameManager.gameEconomyData.CurrencyToDiamonds(courthouseAccessData.CostGoods)
				+ gameManager.gameEconomyData.TimeToDiamonds (courthouseAccessData.BuildTime * 1000));
		}
		if(coinsAmount != null && courthouseAccessData != null)
		{
            coinsAmount.text = Helpers.FormatNumber(courthouseAccessData.CostCoins);
		}
		if(goodsAmount != null && courthouseAccessData != null)
		{
            goodsAmount.text = Helpers.FormatNumber(courthouseAccessData.CostGoods);
		}
        // The price layout runs only when all four labels and sprites exist. CoinsPrice and
        // GoodsPrice themselves are used without a null check.
        if (courthouseAccessData != null && coinsAmount != null && coinsSprite != null
            && goodsAmount != null && goodsSprite != null)
        {
            CoinsPrice.SetActive(courthouseAccessData.CostCoins > 0);
            GoodsPrice.SetActive(courthouseAccessData.CostGoods > 0);
            // For example, coins 500 and goods 0 hide GoodsPrice and put the coin price at
            // BottomPrice.
            if (courthouseAccessData.CostCoins > 0 && courthouseAccessData.CostGoods > 0)
            {
                CoinsPrice.transform.localPosition = TopPrice;
                GoodsPrice.transform.localPosition = BottomPrice;
            }
            else
            {
				CoinsPrice.transform.localPosition = BottomPrice;
				GoodsPrice.transform.localPosition = BottomPrice;
            }
        }
		
		if(buildTime != null && courthouseAccessData != null)
		{
			buildTime.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromSeconds(courthouseAccessData.BuildTime));
        }

		// The requirement label is hidden by default and enabled below only when a requirement
		// fails.
		if(sheriffLevelRequired != null)
		{
			sheriffLevelRequired.enabled = false;
		}
		if(courthouseAccessData != null)
		{
			// The courthouse requirement is checked first, so when both requirements fail only the
			// courthouse message is shown. Either failure hides both pay buttons.
			if(GameManager.instance.playerModel.Town.GetBuilding(WestModel.BuildingType.Courthouse).Level < courthouseAccessData.CourthouseLevelRequired)
			{
				if(PayDiamonds != null)
				{
					PayDiamonds.SetActive(false);						
				}
				if(PayTime != null)
				{
					PayTime.SetActive(false);
				}
				if(sheriffLevelRequired != null)
				{
					sheriffLevelRequired.enabled = true;
					sheriffLevelRequired.text = LocalizationManager.GetText("LOC_COURTHOUSE_LEVEL_REQUIRED", courthouseAccessData.CourthouseLevelRequired);
				}
			}
			else if(GameManager.instance.playerModel.Level < courthouseAccessData.PlayerLevelRequired)
			{
				if(PayDiamonds != null)
				{
					PayDiamonds.SetActive(false);						
				}
				if(PayTime != null)
				{
					PayTime.SetActive(false);
				}
				if(sheriffLevelRequired != null)
				{
					sheriffLevelRequired.enabled = true;
					sheriffLevelRequired.text = LocalizationManager.GetText("LOC_PLAYER_LEVEL_REQUIRED", courthouseAccessData.PlayerLevelRequired);
				}
			}
			else
			{
				if(PayDiamonds != null)
				{
					PayDiamonds.SetActive(true);						
				}
				if(PayTime != null)
				{
					PayTime.SetActive(true);
				}
				if(sheriffLevelRequired != null)
				{
					sheriffLevelRequired.enabled = false;
				}
			}
		}
    }

    /// <summary>
    /// Ignored while the tutorial runs. Unlike OnOpen, it looks up the building's own type at its
    /// level+1. A failed requirement shows a four-second notification instead of upgrading.
    /// </summary>
    public void OnPayDiamonds(GUIEventTarget eventTarget, string eventType)
    {
		if(TutorialLogic.instance.Running)
		{
			return;
		}
		WestModel.BuildingLevelData data = GameManager.instance.gameEconomyData.GetBuildingData(buildingView.model.Type).GetLevelData(buildingView.model.Level + 1);
		if(GameManager.instance.playerModel.Town.GetBuilding(WestModel.BuildingType.Courthouse).Level < data.CourthouseLevelRequired)
		{
			TownManager.instance.townView.hud.SetNotification("LOC_ALREADY_MAX_AMOUNT_BUILDING_UPGRADE", 4.0f);
		}
		else if(GameManager.instance.playerModel.Level < data.PlayerLevelRequired)
		{
			TownManager.instance.townView.hud.SetNotification("LOC_ALREADY_MAX_AMOUNT_BUILDING_UPGRADE_LEVEL", 4.0f);
		}
		else
		{
			RunInstantUpgrade();
		}
    }

    /// <summary>
    /// Charges only diamonds: the coin and goods costs are converted and added to the converted
    /// build time, and the currency costs are set to zero. On OK it deselects the building and
    /// closes the popup. NotEnoughCapacity shows a notification, and other results do nothing here.
    /// </summary>
    private void RunInstantUpgrade()
    {
        WestModel.BuildingModel  buildingModel = buildingView.model;
        WestModel.BuildingLevelData data = GameManager.instance.gameEconomyData.GetBuildingData(buildingView.model.Type).GetLevelData(buildingView.model.Level + 1);

        WestModel.InstantBuildingCommand command = new WestModel.InstantBuildingCommand(buildingModel);
        command.CostCoins = 0;
        command.CostGoods = 0;
        command.CostDiamonds = GameManager.instance.gameEconomyData.CurrencyToDiamonds(buildingView.model.GetBuildCostCoins(buildingView.model.Level + 1));
        command.CostDiamonds += GameManager.instance.gameEconomyData.CurrencyToDiamonds(buildingView.model.GetBuildCostGoods(buildingView.model.Level + 1));
        command.CostDiamonds += GameManager.instance.gameEconomyData.TimeToDiamonds( data.BuildTime * 1000);
        command.NeedCarpenter = false;
        command.UseDiamonds = false;
        GameManager.instance.ExecuteConsumeCurrencyCommand(command, delegate(WestModel.DrillModelResult result)
        {
            if (result == WestModel.DrillModelResult.OK)
            {
                TownManager.instance.townView.SelectBuilding(null);
                Close();
            }
            else if (result == WestModel.DrillModelResult.NotEnoughCapacity)
            {
                TownManager.instance.townView.hud.SetNotification("LOC_NOT_ENOUGH_CAPACITY", 4.0f);
            }
        }, this, false);
    }

    /// <summary>
    /// Charges the next level's coins, goods and steel with no diamonds, and requires a carpenter.
    /// The popup closes only when the result is OK.
    /// </summary>
    private void RunNormalUpgrade(GUIEventTarget eventTarget )
    {
        WestModel.UpgradeBuildingCommand command = new WestModel.UpgradeBuildingCommand(buildingView.model);
        command.MessageTranslations = GameManager.instance.GetUpgradeNotificationMessage(buildingView.model);
        command.CostCoins = buildingView.model.GetBuildCostCoins(buildingView.model.Level + 1);
        command.CostGoods = buildingView.model.GetBuildCostGoods(buildingView.model.Level + 1);
        command.CostSteel = buildingView.model.GetBuildCostSteel(buildingView.model.Level + 1);
        command.CostDiamonds = 0;
        command.NeedCarpenter = true;
        GameManager.instance.ExecuteConsumeCurrencyCommand(command, delegate(WestModel.DrillModelResult result)
        {
            if (result == WestModel.DrillModelResult.OK)
            {
                TownManager.instance.townView.SelectBuilding(null);
                Close();
            }
        }, this, true);
    }

    /// <summary>
    /// Makes the same two requirement checks as OnPayDiamonds, but has no tutorial guard, and then
    /// runs the normal upgrade.
    /// </summary>
    public void OnPayTime(GUIEventTarget eventTarget, string eventType)
    {
		if(GameManager.instance.playerModel.Town.GetBuilding(WestModel.BuildingType.Courthouse).Level < GameManager.instance.gameEconomyData.GetBuildingData(buildingView.model.Type).GetLevelData(buildingView.model.Level + 1).CourthouseLevelRequired)
		{
			TownManager.instance.townView.hud.SetNotification("LOC_ALREADY_MAX_AMOUNT_BUILDING_UPGRADE", 4.0f);
		}
		else if(GameManager.instance.playerModel.Level < GameManager.instance.gameEconomyData.GetBuildingData(buildingView.model.Type).GetLevelData(buildingView.model.Level + 1).PlayerLevelRequired)
		{
			TownManager.instance.townView.hud.SetNotification("LOC_ALREADY_MAX_AMOUNT_BUILDING_UPGRADE_LEVEL", 4.0f);
		}
		else
		{
			RunNormalUpgrade(eventTarget);
		}
    }

    protected override void OnClose()
    {
        // This is null if the popup closes before any opening, or if it has already closed.
        if (statisticObjects != null)
        {
            foreach (BuildingStatistic item in statisticObjects)
            {
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
            }
            statisticObjects = null;
        }
        // Each link is null-checked, so closing works even when the town manager, view, HUD or
        // building menu is absent.
        TownManager manager = TownManager.instance;
        if (manager != null && manager.townView != null)
        {
            TownHUD hud = manager.townView.hud;
            if (hud != null)
            {
                BuildingMenu buildingMenu = manager.townView.hud.GetBuildingMenuHUD();
                if (buildingMenu != null && buildingMenu.gameObject != null)
                {
                    buildingMenu.gameObject.SetActive(true);
                }
            }
        }
        buildingView = null;
    }

    public void OnCloseClick(GUIEventTarget eventTarget, string eventType)
    {
        Close();
    }
}
