/*
 * Drives a building popup that shows either plain information or an upgrade offer. It lists
 * statistic rows, costs, build time and level requirements, a rendered model or a trap sprite,
 * saloon cards and courthouse unlock icons. The Open overloads and OpenTownAreaUnlock set
 * buildingType, level and buildingView before calling the base Open. OnOpen reads those fields to
 * build the content, and OnClose destroys everything it spawned. A non-null buildingView means an
 * existing building is being upgraded, so gains, next-level graphics and newly unlocked cards are
 * shown. The two pay buttons start an instant diamond upgrade or a normal timed upgrade of that
 * building.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using WestModel;
using DarkTonic.MasterAudio;

/// <summary>
/// One popup component, configured by the public inspector fields below. Each open rebuilds its
/// rows, cards and icons from the economy data, and each close destroys them again.
/// </summary>
public class BuildingInfo : PopupController {
    /// <summary>
    /// When true, the level label reads "upgrade to level+1" and rows use StatisticsSpacingUpgrade;
    /// otherwise the label shows the current level and rows use StatisticsSpacingInfo.
    /// </summary>
    public bool upgradePopup;
    public GUIEventTarget clickableCancel;
    public GUIEventTarget clickableBG;
    public UILabel buildingName;
    public UILabel buildingLevel;
	public UILabel buildingDescription;
    public GameObject StatisticHolder;
    public GameObject StatisticPrefab;
    public UISprite buildingSprite;
    public GUIEventTarget clickablePayDiamonds;
    public GUIEventTarget clickablePayTime;
    public GameObject PayDiamonds;
    public GameObject PayTime;
    public UILabel diamondAmount;
    public UILabel coinsAmount;
    public UILabel goodsAmount;
    public UILabel steelAmount;
    public UILabel buildTime;
    public UISprite coinsSprite;
    public UISprite goodsSprite;

    /// <summary>
    /// Vertical distance between statistic rows, chosen in OnOpen by upgradePopup.
    /// </summary>
    public float StatisticsSpacingInfo = 60f;
    public float StatisticsSpacingUpgrade = 76f;

    public float noValueOffset;
    public float origCoinsPosition;
    public float origGoodsPosition;

    /// <summary>
    /// Parent of the saloon card objects. Its scrollView is handed to every spawned card and reset
    /// after the cards are built.
    /// </summary>
    public UIDragScrollView SaloonUnitContainer;
    public GameObject SaloonUnitPrefab;
    /// <summary>
    /// Horizontal step and constant vertical shift applied to each saloon card by AddCard(string,
    /// int).
    /// </summary>
    public float cardSpacing;
    public float heightOffset;

    public GameObject CourthouseBuildingContainer;
    public GameObject	CourthouseBuildingPrefab;
    /// <summary>
    /// Horizontal step between courthouse icons, used both when placing each icon and when
    /// centering the row.
    /// </summary>
    public float		buildingIconSpacing;
    /// <summary>
    /// Shared label for whichever requirement blocks the upgrade: courthouse level or player level.
    /// </summary>
    public UILabel      courthouseLevelRequired;

    public UITexture    buildingTexture;
    /// <summary>
    /// Shown by OpenTownAreaUnlock. OnClose never destroys it, because that path leaves
    /// buildingType at None.
    /// </summary>
    public Texture		townAreaUnlockTexture;
	/// <summary>
	/// Template cloned on every open of a non-trap building; its TextureRenderer draws the building
	/// prefab into buildingTexture.
	/// </summary>
	public GameObject	modelRenderer;

    public GameObject	GoodsPrice;
    public GameObject	CoinsPrice;
    public GameObject	SteelPrice;
    public Vector2		BottomPrice;
    public Vector2		TopPrice;
    public UIGrid		Currencies;

    /// <summary>
    /// Objects spawned in OnOpen. OnClose destroys their game objects and sets the lists back to
    /// null.
    /// </summary>
    private List<BuildingStatistic> statisticObjects;
    private List<SaloonCardSmall> saloonCards;
    private List<CourthouseBuildingIcon> courthouseCards;

    /// <summary>
    /// Null when opened by type and level or for a town area unlock. OnPayDiamonds, OnPayTime and
    /// the upgrade runners read its model without a null check.
    /// </summary>
    private BuildingView    buildingView  = null;
    private GameObject      buildingVisualization = null;
    /// <summary>
    /// None marks the town-area-unlock popup, and OnOpen returns early for it.
    /// </summary>
    private BuildingType    buildingType = BuildingType.None;
    private int             level = 1;

    /// <summary>
    /// Static, so shared by every popup. Wrangler and Bigfoot cards stay out of both card lists
    /// until the player's courthouse reaches this level.
    /// </summary>
    public static int WranglerCourthouseShowLevel = 8;

    protected override void Start() {
        base.Start();

        // Both the cancel button and the background route to OnCloseClick, so the tutorial rule
        // there covers both.
        SetEventHandler(clickableCancel, OnCloseClick);
        SetEventHandler(clickableBG, OnCloseClick);
        SetEventHandler(clickablePayDiamonds, OnPayDiamonds);
        SetEventHandler(clickablePayTime, OnPayTime);

        // close immediately on start
        Close(false);
    }

    /// <summary>
    /// Builds rows for the two trap types: Mine shows effect_dps and MudPit shows effect_slow. With
    /// nextData, the gain is the difference to the next level, left empty when it is zero. For
    /// example, a dps of 40 now and 55 next gives value "40" with gain FormatGainNumber(15). Any
    /// other type yields only the XP row.
    /// </summary>
    private List<Statistic> GetTrapStatistics(WestModel.BuildingType buildingType, BuildingLevelData data, BuildingLevelData nextData) {
        List<Statistic> statistics = new List<Statistic>();

        if(buildingType == BuildingType.Mine) {
            // Damage
            if(nextData != null) {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_CARD_STAT_DAMAGE"), icon = string.Empty, value = Helpers.FormatNumber(data.GetEffectParamInt("effect_dps")), gainValue = nextData.GetEffectParamInt("effect_dps") - data.GetEffectParamInt("effect_dps") == 0 ? string.Empty : Helpers.FormatGainNumber(nextData.GetEffectParamInt("effect_dps") - data.GetEffectParamInt("effect_dps"))});
            } else {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_CARD_STAT_DAMAGE"), icon = string.Empty, value = Helpers.FormatNumber(data.GetEffectParamInt("effect_dps")), gainValue = string.Empty});
            }
        }

        if(buildingType == BuildingType.MudPit) {
            // Slowdown
            if(nextData != null) {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STAT_SLOWDOWN"), icon = string.Empty, value = Helpers.FormatNumber(data.GetEffectParamInt("effect_slow")), gainValue = nextData.GetEffectParamInt("effect_slow") - data.GetEffectParamInt("effect_slow") == 0 ? string.Empty : Helpers.FormatGainNumber(nextData.GetEffectParamInt("effect_slow") - data.GetEffectParamInt("effect_slow"))});
            } else {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STAT_SLOWDOWN"), icon = string.Empty, value = Helpers.FormatNumber(data.GetEffectParamInt("effect_slow")), gainValue = string.Empty});
            }
        }

        // Xp gain for last row
        if(nextData != null) {
            // The XP row has no current value; its gain is the next level's Xp itself, not a
            // difference. It is only present when a next level is known.
            statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_EXPERIENCE"), icon = string.Empty, value = string.Empty, gainValue = Helpers.FormatGainNumber(nextData.Xp)});
        }

        return statistics;
    }

    /// <summary>
    /// Returns the statistic rows for one building level. When getUpgrade is true it also loads
    /// level+1 data and fills each row's gain with the per-stat increase. The current level's data
    /// is used without a null check, so the level must exist in the economy data. Rows come out in
    /// a fixed order: hitpoints, goods/coins/steel storage, production rate and capacity, housing,
    /// defense range, recovery multiplier, pony express map areas, and XP last.
    /// </summary>
    public List<Statistic> GetBuildingStatistics(BuildingType buildingType, int level, bool getUpgrade) {
        // The HUD supplies the icon names each row displays.
        TownHUD hud = TownManager.instance.townView.hud;
        GameManager gameMan = GameManager.instance;
        BuildingLevelData data = gameMan.gameEconomyData.GetBuildingData(buildingType).GetLevelData(level);
        BuildingLevelData nextData = null;
        if(getUpgrade) {
            // If the next level is missing, nextData stays null and every row is built with an
            // empty gain, as in info mode.
            nextData = gameMan.gameEconomyData.GetBuildingData(buildingType).GetLevelData(level+1);
        }

        // Handle traps by default
        if(buildingType == BuildingType.Mine || buildingType == BuildingType.MudPit) {
            // Traps return here, so none of the generic rows below are produced for them.
            return GetTrapStatistics(buildingType, data, nextData);
        }

        // Each generic row appears only when the current level's value is positive. A stat that is
        // zero now but positive next level therefore gets no row.
        List<Statistic> statistics = new List<Statistic>();

        // Hitpoints
        if(data.HitPoints > 0) {
            if(nextData != null) {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_HITPOINTS"), icon = hud.HitPointsIconName, value = Helpers.FormatNumber(data.HitPoints), gainValue = nextData.HitPoints - data.HitPoints == 0 ? string.Empty : Helpers.FormatGainNumber(nextData.HitPoints - data.HitPoints)});
            } else {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_HITPOINTS"), icon = hud.HitPointsIconName, value = Helpers.FormatNumber(data.HitPoints), gainValue = string.Empty});
            }
        }

        // Goods capacity
        if(data.GoodsCapacity > 0) {
            if(nextData != null) {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_CAPACITY"), icon = hud.GoodsCapasityIconName, value = Helpers.FormatNumber(data.GoodsCapacity), gainValue = nextData.GoodsCapacity - data.GoodsCapacity == 0 ? string.Empty : Helpers.FormatGainNumber(nextData.GoodsCapacity - data.GoodsCapacity)});
            } else {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_CAPACITY"), icon = hud.GoodsCapasityIconName, value = Helpers.FormatNumber(data.GoodsCapacity), gainValue = string.Empty});
            }
        }

        // Coins capacity
        if(data.CoinsCapacity > 0) {
            if(nextData != null) {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_CAPACITY"), icon = hud.CoinsCapasityIconName, value = Helpers.FormatNumber(data.CoinsCapacity), gainValue = nextData.CoinsCapacity - data.CoinsCapacity == 0 ? string.Empty : Helpers.FormatGainNumber(nextData.CoinsCapacity - data.CoinsCapacity)});
            } else {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_CAPACITY"), icon = hud.CoinsCapasityIconName, value = Helpers.FormatNumber(data.CoinsCapacity), gainValue = string.Empty});
            }
        }

        // Steel capacity
        if(data.SteelCapacity > 0) {
            if(nextData != null) {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_CAPACITY"), icon = hud.SteelCapasityIconName, value = Helpers.FormatNumber(data.SteelCapacity), gainValue = nextData.SteelCapacity - data.SteelCapacity == 0 ? string.Empty : Helpers.FormatGainNumber(nextData.SteelCapacity - data.SteelCapacity)});
            } else {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_CAPACITY"), icon = hud.SteelCapasityIconName, value = Helpers.FormatNumber(data.SteelCapacity), gainValue = string.Empty});
            }
        }

        // Coins rate and capacity
        if(gameMan.gameEconomyData.GetBuildingData(buildingType).ProductionType == CurrencyType.Coins) {
            // Production rows depend on the building's ProductionType rather than on the values.
            // Both rate and capacity rows are added even when they are zero, and the capacity row
            // reuses the storage capacity title.
            if(nextData != null) {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_PRODUCTION"), icon = hud.CoinsProductionRateIconName, value = Helpers.FormatNumber(data.ProductionRate), gainValue = nextData.ProductionRate - data.ProductionRate == 0 ? string.Empty : Helpers.FormatGainNumber(nextData.ProductionRate - data.ProductionRate)});
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_CAPACITY"), icon = hud.CoinsCapasityIconName, value = Helpers.FormatNumber(data.ProductionCapacity), gainValue = nextData.ProductionCapacity - data.ProductionCapacity == 0 ? string.Empty : Helpers.FormatGainNumber(nextData.ProductionCapacity - data.ProductionCapacity)});
            } else {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_PRODUCTION"), icon = hud.CoinsProductionRateIconName, value = Helpers.FormatNumber(data.ProductionRate), gainValue = string.Empty});
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_CAPACITY"), icon = hud.CoinsCapasityIconName, value = Helpers.FormatNumber(data.ProductionCapacity), gainValue = string.Empty});
            }
        }

        // Goods rate and capacity
        if(gameMan.gameEconomyData.GetBuildingData(buildingType).ProductionType == CurrencyType.Goods) {
            if(nextData != null) {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_PRODUCTION"), icon = hud.GoodsProductionRateIconName, value = Helpers.FormatNumber(data.ProductionRate), gainValue = nextData.ProductionRate - data.ProductionRate == 0 ? string.Empty : Helpers.FormatGainNumber(nextData.ProductionRate - data.ProductionRate)});
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_CAPACITY"), icon = hud.GoodsCapasityIconName, value = Helpers.FormatNumber(data.ProductionCapacity), gainValue = nextData.ProductionCapacity - data.ProductionCapacity == 0 ? string.Empty : Helpers.FormatGainNumber(nextData.ProductionCapacity - data.ProductionCapacity)});
            } else {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_PRODUCTION"), icon = hud.GoodsProductionRateIconName, value = Helpers.FormatNumber(data.ProductionRate), gainValue = string.Empty});
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_CAPACITY"), icon = hud.GoodsCapasityIconName, value = Helpers.FormatNumber(data.ProductionCapacity), gainValue = string.Empty});
            }
        }

        // Steel rate and capacity
        if(gameMan.gameEconomyData.GetBuildingData(buildingType).ProductionType == CurrencyType.Steel) {
            if(nextData != null) {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_PRODUCTION"), icon = hud.SteelProductionRateIconName, value = Helpers.FormatNumber(data.ProductionRate), gainValue = nextData.ProductionRate - data.ProductionRate == 0 ? string.Empty : Helpers.FormatGainNumber(nextData.ProductionRate - data.ProductionRate)});
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_CAPACITY"), icon = hud.SteelCapasityIconName, value = Helpers.FormatNumber(data.ProductionCapacity), gainValue = nextData.ProductionCapacity - data.ProductionCapacity == 0 ? string.Empty : Helpers.FormatGainNumber(nextData.ProductionCapacity - data.ProductionCapacity)});
            } else {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_PRODUCTION"), icon = hud.SteelProductionRateIconName, value = Helpers.FormatNumber(data.ProductionRate), gainValue = string.Empty});
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_CAPACITY"), icon = hud.SteelCapasityIconName, value = Helpers.FormatNumber(data.ProductionCapacity), gainValue = string.Empty});
            }
        }

        // Housing space
        if(data.HousingSpace > 0) {
            if(nextData != null) {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_HOUSING_SPACE"), icon = hud.HousingSpaceIconName, value = Helpers.FormatNumber(data.HousingSpace), gainValue = nextData.HousingSpace - data.HousingSpace == 0 ? string.Empty : Helpers.FormatGainNumber(nextData.HousingSpace - data.HousingSpace)});
            } else {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_HOUSING_SPACE"), icon = hud.HousingSpaceIconName, value = Helpers.FormatNumber(data.HousingSpace), gainValue = string.Empty});
            }
        }

        // Defense range
        if(data.DefenseRange > 0) {
            if(nextData != null) {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_DEFENSE_RANGE"), icon = hud.DefenceRangeIconName, value = Helpers.FormatNumber(data.DefenseRange), gainValue = nextData.DefenseRange - data.DefenseRange == 0 ? string.Empty : Helpers.FormatGainNumber(nextData.DefenseRange - data.DefenseRange)});
            } else {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_DEFENSE_RANGE"), icon = hud.DefenceRangeIconName, value = Helpers.FormatNumber(data.DefenseRange), gainValue = string.Empty});
            }
        }

        // Recovery multiplier
        if(data.RecoveryMultiplier > 0.0f) {
            // Exact float comparison: any nonzero difference between the two multipliers shows a
            // gain.
            if(nextData != null) {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_RECOVERY_MULT"), icon = hud.RecoveryMultiplierIconName, value = Helpers.FormatNumber(data.RecoveryMultiplier), gainValue = nextData.RecoveryMultiplier - data.RecoveryMultiplier == 0.0f ? string.Empty : Helpers.FormatGainNumber(nextData.RecoveryMultiplier - data.RecoveryMultiplier)});
            } else {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_RECOVERY_MULT"), icon = hud.RecoveryMultiplierIconName, value = Helpers.FormatNumber(data.RecoveryMultiplier), gainValue = string.Empty});
            }
        }

        // Pony express, number of map areas
        if(buildingType == BuildingType.PonyExpress) {
            // Sums all area counts of map levels 1 through level, skipping levels with no data.
            // For example, levels 1..3 with 4, 3 and 5 areas give 12.
            int totalMapAreas = 0;
            for(int i = 1; i <= level; i++) {
                MapLevelData mapData = gameMan.gameEconomyData.MapData.GetMapLevelData(i);
                if(mapData != null) {
                    totalMapAreas += mapData.FarmTotal+mapData.ProspectorTotal+mapData.SaloonTotal+mapData.PlayerOpponent+mapData.DeadOrAlive;
                }
            }

            MapLevelData nextMapData = null;
            if(getUpgrade) {
                nextMapData = gameMan.gameEconomyData.MapData.GetMapLevelData(level+1);
            }

            // When upgrading, the gain shows the next level's areas, e.g. 7 now and 5 at the next
            // level give "7 (+5)".
            if(nextMapData != null) {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_MAP_AREAS"), icon = string.Empty, value = totalMapAreas.ToString(), gainValue = nextMapData.FarmTotal+nextMapData.ProspectorTotal+nextMapData.SaloonTotal+nextMapData.PlayerOpponent+nextMapData.DeadOrAlive == 0 ? string.Empty : Helpers.FormatGainNumber(nextMapData.FarmTotal+nextMapData.ProspectorTotal+nextMapData.SaloonTotal+nextMapData.PlayerOpponent+nextMapData.DeadOrAlive)});
            } else {
                statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_MAP_AREAS"), icon = string.Empty, value = totalMapAreas.ToString(), gainValue = string.Empty});
            }
        }

        // Xp gain for last row
        if(getUpgrade && nextData != null) {
            // Only reached in upgrade mode, since nextData is null unless getUpgrade is true.
            statistics.Add(new Statistic{title = LocalizationManager.GetText("LOC_STATS_EXPERIENCE"), icon = string.Empty, value = string.Empty, gainValue = Helpers.FormatGainNumber(nextData.Xp)});
        }

        return statistics;
    }

    /// <summary>
    /// Sets the layer on every descendant of transform, depth-first, but leaves transform's own
    /// object unchanged.
    /// </summary>
    private void SetLayerInChildren(Transform transform, int layer) {
        for(int i = 0; i < transform.childCount; i++) {
            GameObject go = transform.GetChild(i).gameObject;
            go.layer = layer;
            SetLayerInChildren(go.transform, layer);
        }
    }

    /// <summary>
    /// Fills the texts and texture directly and sets buildingType to None. OnOpen then returns at
    /// once and does not overwrite them, and OnClose will not destroy townAreaUnlockTexture.
    /// </summary>
    public void OpenTownAreaUnlock() {
        buildingType = BuildingType.None;
        buildingName.text = LocalizationManager.GetText("LOC_BUILDING_NAME_AREAUNLOCK");

        if(buildingLevel != null) {
            buildingLevel.text = string.Empty;
        }

        if(buildingDescription != null) {
            buildingDescription.text = LocalizationManager.GetText("LOC_BUILDING_DESC_AREAUNLOCK");
        }

        buildingTexture.mainTexture = townAreaUnlockTexture;
        Open(true);
    }

    /// <summary>
    /// Upgrade mode for an existing building: its model supplies type and level, and the non-null
    /// view makes OnOpen compute gains and next-level content.
    /// </summary>
    public void Open(BuildingView buildingView) {
        this.buildingView = buildingView;
        this.buildingType = buildingView.model.Type;
        this.level = buildingView.model.Level;

        Open(true);

		if(buildingView.model.Type == BuildingType.Courthouse) {
			// Reported after the base Open so the courthouse upgrade step is notified with the
			// popup already opened.
			GameManager.instance.NotifyClick(null, "courthouse-info-upgrade");
		}
    }

    /// <summary>
    /// Info mode for any type and level: no gains, the image shows this level itself, and saloon
    /// cards are those available at this level.
    /// </summary>
    public void Open(BuildingType buildingType, int level) {
        buildingView = null;

        this.buildingType = buildingType;
        this.level = level;

        Open(true);
    }

    protected override void OnOpen() {
        // The area-unlock popup keeps the content OpenTownAreaUnlock already set.
        if(buildingType == WestModel.BuildingType.None) {
            return;
        }
        // A fresh list per open; OnClose destroyed and released the previous rows.
        statisticObjects = new List<BuildingStatistic>();

        GameManager gameMan = GameManager.instance;
        buildingName.text = gameMan.GetBuildingName(buildingType);

        if(upgradePopup) {
            buildingLevel.text = LocalizationManager.GetText("LOC_UPGRADE_TO_LEVEL", level+1);
        } else{
            buildingLevel.text = LocalizationManager.GetText("LOC_INFO_LEVEL", level);
        }

        if(buildingDescription != null) {
            buildingDescription.text = gameMan.GetBuildingDescription(buildingType);
        }

        // Rows are laid out downward from StatisticHolder's origin. For example, row 2 with
        // spacing 76 sits at y = -152.
        float statisticSpacing = upgradePopup ? StatisticsSpacingUpgrade : StatisticsSpacingInfo;

        // Gains are requested only when a real building is being upgraded.
        List<Statistic> statistics = GetBuildingStatistics(buildingType, level, buildingView != null);
        for(int i = 0; i < statistics.Count; i++) {
            Statistic statistic = statistics[i];

            GameObject statisticGO = Helpers.InstantiateToParent(StatisticPrefab, StatisticHolder);
            Vector3 pos = statisticGO.transform.localPosition;
            pos.y = -i * statisticSpacing;
            statisticGO.transform.localPosition = pos;
            BuildingStatistic buildingStatistic = statisticGO.GetComponent<BuildingStatistic>();
            buildingStatistic.SetStatistics(statistic.title, statistic.icon, statistic.value, statistic.gainValue);

            statisticObjects.Add(buildingStatistic);
        }
        // Cost, time and requirement data always come from level+1, in info mode too. At the top
        // level this is null, and the blocks guarded by data != null leave those labels and
        // buttons untouched.
        BuildingLevelData data = gameMan.gameEconomyData.GetBuildingData(buildingType).GetLevelData(level + 1);

        if(diamondAmount != null && data != null) {
            // Diamond price is the diamond value of the coin cost plus that of the goods cost,
            // plus the build time converted via TimeToDiamonds. BuildTime is multiplied by 1000
            // before conversion; it is treated as seconds at buildTime below. RunInstantUpgrade
            // charges by the same formula.
            diamondAmount.text = Helpers.FormatNumber(gameMan.gameEconomyData.CurrencyToDiamonds(data.CostCoins)+gameMan.gameEconomyData.CurrencyToDiamonds(data.CostGoods)+gameMan.gameEconomyData.TimeToDiamonds(data.BuildTime*1000));
        }

        if(coinsAmount != null && data != null) {
            coinsAmount.text = Helpers.FormatNumber(data.CostCoins);
        }

        if(goodsAmount != null && data != null) {
            goodsAmount.text = Helpers.FormatNumber(data.CostGoods);
        }

        if(steelAmount != null && data != null) {
            steelAmount.text = Helpers.FormatNumber(data.CostSteel);
        }

        // Each price entry is shown only for a positive cost, and only when all the listed labels
        // and sprites are assigned.
        if(data != null && coinsAmount != null && coinsSprite != null && goodsAmount != null && steelAmount != null && goodsSprite != null) {
            CoinsPrice.SetActive (data.CostCoins > 0);
            GoodsPrice.SetActive (data.CostGoods > 0);
            SteelPrice.SetActive (data.CostSteel > 0);
        }



        if(buildTime != null && data != null) {
            // BuildTime is in seconds here, formatted from a TimeSpan.
            buildTime.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromSeconds(data.BuildTime));
        }

        if(courthouseLevelRequired != null) {
            // Hidden by default so that a popup without next-level data shows no requirement.
            courthouseLevelRequired.enabled = false;
        }
        if(data != null) {
            // The courthouse requirement is checked before the player level. When both are unmet,
            // only the courthouse message is shown, and in either case both pay buttons are
            // hidden.
            if(GameManager.instance.playerModel.Town.GetBuilding(WestModel.BuildingType.Courthouse).Level < data.CourthouseLevelRequired) {
                if(PayDiamonds != null) {
                    PayDiamonds.SetActive(false);
                }
                if(PayTime != null) {
                    PayTime.SetActive(false);
                }
                if(courthouseLevelRequired != null) {
                    courthouseLevelRequired.enabled = true;
                    courthouseLevelRequired.text = LocalizationManager.GetText("LOC_COURTHOUSE_LEVEL_REQUIRED", data.CourthouseLevelRequired);
                }
            } else if(GameManager.instance.playerModel.Level < data.PlayerLevelRequired) {
                if(PayDiamonds != null) {
                    PayDiamonds.SetActive(false);
                }
                if(PayTime != null) {
                    PayTime.SetActive(false);
                }
                if(courthouseLevelRequired != null) {
                    courthouseLevelRequired.enabled = true;
                    courthouseLevelRequired.text = LocalizationManager.GetText("LOC_PLAYER_LEVEL_REQUIRED", data.PlayerLevelRequired);
                }
            } else {
                // All requirements are met: the pay buttons are shown again, since an earlier open
                // of this popup may have hidden them.
                if(PayDiamonds != null) {
                    PayDiamonds.SetActive(true);
                }
                if(PayTime != null) {
                    PayTime.SetActive(true);
                }
                if(courthouseLevelRequired != null) {
                    courthouseLevelRequired.enabled = false;
                }
            }
        }

        // The upgrade popup pictures the building at the level it will reach; info mode pictures
        // the given level.
        int imageLevel = level;
        if(buildingView != null) {
            imageLevel += 1;
        }

        // Non-trap buildings are drawn as a rendered model into buildingTexture. Traps use a named
        // sprite instead, and buildingSprite is not null-checked in that branch.
        if(buildingType != BuildingType.Mine && buildingType != BuildingType.MudPit) {
            buildingTexture.enabled = true;
            if(buildingSprite != null) {
                buildingSprite.enabled = false;
            }
            BuildingVisualizationData visData = TownManager.instance.townView.GetBuildingVisualizationData(buildingType);
            // The prefab is chosen by the GfxLevel of imageLevel's data, so several levels may
            // share one model.
            GameObject buildingPrefab = visData.GetLevelPrefab(gameMan.gameEconomyData.GetBuildingData(buildingType).GetLevelData(imageLevel).GfxLevel, 0);
            // A new renderer instance is created on every open; OnClose destroys the texture it
            // leaves in buildingTexture.
            GameObject renderGo = (GameObject)UnityEngine.Object.Instantiate(modelRenderer);
            renderGo.SetActive(true);
            TextureRenderer tRend = renderGo.GetComponent<TextureRenderer>();
            tRend.SetTexture(buildingPrefab, buildingTexture, new Vector3(5f, 5f, 5f), new Vector3(0f, -62f, -80f), new Vector3(15f, 230f, 15f));
        } else {
            buildingTexture.enabled = false;
            buildingSprite.enabled = true;
            buildingSprite.spriteName = Helpers.GetTrapImageName(buildingType);
        }

        // Upgrade mode lists only cards that unlock exactly at the next saloon level. Info mode
        // lists every card available at the given level.
        if(SaloonUnitContainer != null && SaloonUnitPrefab != null) {
            saloonCards = new List<SaloonCardSmall>();
            if(buildingView != null) {
                int count = 0;

                List<string> unlockedCards = GetUnlockedCards(level + 1);
                for(int i = 0; i < unlockedCards.Count; i++) {
                    string cardID = unlockedCards[i];

                    saloonCards.Add(AddCard(cardID, count));
                    count += 1;
                }
            } else {
                int count = 0;

                List<string> cardGuids = GetAvailableCards(level);
                for(int i = 0; i < cardGuids.Count; i++) {
                    string cardID = cardGuids[i];

                    saloonCards.Add(AddCard(cardID, count));
                    count += 1;
                }
            }
        }

        // Determine the building cards here (and the icon)
        if(CourthouseBuildingContainer != null && CourthouseBuildingPrefab != null &&  data != null) {
            // Icons for what the next courthouse level allows. Amounts at the current level are
            // matched by type against those at data.Level, and each type whose allowed count rises
            // gets an icon labelled with the increase.
            courthouseCards = new List<CourthouseBuildingIcon>();

            int count = 0;
            List<BuildingAmountData> currentDataAmounts = GameManager.instance.gameEconomyData.BuildingDependencyData.GetLevelData(level).BuildingAmountData;
            List<BuildingAmountData> upgradeDataAmounts = GameManager.instance.gameEconomyData.BuildingDependencyData.GetLevelData(data.Level).BuildingAmountData;
            for(int i = 0; i < currentDataAmounts.Count; i++) {
                BuildingAmountData current = currentDataAmounts[i];
                for(int j = 0; j < upgradeDataAmounts.Count; j++) {
                    BuildingAmountData upgrade = upgradeDataAmounts[j];

                    // The courthouse's own entry is skipped. A type listed twice in either list
                    // would yield more than one icon.
                    if(upgrade.Type == current.Type && current.Type != BuildingType.Courthouse) {
                        // For example, 2 allowed now and 4 at the next level gives an icon
                        // labelled "x2"; equal or lower counts add nothing.
                        int diffAmount = upgrade.Amount-current.Amount;
                        if(diffAmount > 0) {
                            // Buildings with a guard show the guard's icon instead of the
                            // building's.
                            if(GameManager.instance.gameEconomyData.GetBuildingData(upgrade.Type).Guard != CharacterType.None) {
                                courthouseCards.Add(AddGuardCard(GameManager.instance.gameEconomyData.GetBuildingData(upgrade.Type).Guard, "x"+diffAmount, count));
                            } else {
                                courthouseCards.Add(AddCard(upgrade.Type, "x"+diffAmount, count));
                            }
                            count++;
                        }
                    }
                }
            }

            // Reads courthouse data at the popup's own level. A town area icon is appended after
            // the building icons when the next courthouse level unlocks more areas.
            BuildingData courtData = GameManager.instance.gameEconomyData.GetBuildingData(BuildingType.Courthouse);
            int townAreaUnlockedCurrent = courtData.GetLevelData(level).TownAreasUnlocked;
            BuildingLevelData upgradeLevelData = courtData.GetLevelData(level+1);
            if(upgradeLevelData != null) {
                int townAreaUnlockedUpgraded = upgradeLevelData.TownAreasUnlocked;
                if(townAreaUnlockedUpgraded > townAreaUnlockedCurrent) {
                    int diffAmount = townAreaUnlockedUpgraded-townAreaUnlockedCurrent;
                    courthouseCards.Add(AddTownAreaIcon("x"+diffAmount, count++));
                }
            }

            // Each icon was placed at index × spacing. Shifting all of them by spacing×count/2 −
            // spacing/2 centers the row. For example, 3 icons at spacing 100 shift by 100, ending
            // at -100, 0 and 100.
            for(int i = 0; i < courthouseCards.Count; i++) {
                CourthouseBuildingIcon cCard = courthouseCards[i];
                Vector3 pos = cCard.gameObject.transform.localPosition;
                pos.x -= buildingIconSpacing * courthouseCards.Count/2.0f - buildingIconSpacing/2.0f;
                cCard.gameObject.transform.localPosition = pos;
            }
        }

        // Activates this popup object and rewinds the saloon scroll view so the first cards are
        // visible.
        if(SaloonUnitContainer != null) {
        	base.gameObject.SetActive(true);
            SaloonUnitContainer.scrollView.ResetPosition();
        }

		// Enables the currency grid at the end of OnOpen, after the price entries have been
		// switched on or off.
		if(Currencies != null) {
			Currencies.enabled = true;
		}
    }

    /// <summary>
    /// Returns card ids whose saloon window contains level: SaloonLevelUnlock must be positive and
    /// at most level, and SaloonLevelLock at least level. For example, unlock 2 and lock 5 include
    /// the card at levels 2..5 but not at 6. Results follow CardData order.
    /// </summary>
    public List<string> GetAvailableCards(int level) {
        // A town without a courthouse counts as level 0, which keeps Wrangler and Bigfoot cards
        // out.
        int courthouseLevel = 0;
        BuildingModel courthouse = GameManager.instance.playerModel.Town.GetBuilding(BuildingType.Courthouse);
        if(courthouse != null) {
            courthouseLevel = courthouse.Level;
        }

        GameEconomyData gameData = GameManager.instance.gameEconomyData;

        List<string> result = new List<string>();
        for(int i = 0; i < gameData.CardData.Count; i++) {
            CardData cData = gameData.CardData[i];

            // Check if it needs a certain level of courthouse to unlock
            if((cData.CharacterType == WestModel.CharacterType.Wrangler || cData.CharacterType == WestModel.CharacterType.Bigfoot) && courthouseLevel < WranglerCourthouseShowLevel) {
                // Wrangler and Bigfoot cards are dropped until the courthouse reaches
                // WranglerCourthouseShowLevel.
                continue;
            }

            if(cData.SaloonLevelUnlock <= level && cData.SaloonLevelLock >= level && cData.SaloonLevelUnlock > 0) {
                result.Add(cData.Id);
            }
        }

        return result;
    }

    /// <summary>
    /// Like GetAvailableCards, but keeps only cards whose unlock level equals level exactly. OnOpen
    /// passes level+1 to list what the upgrade adds.
    /// </summary>
    public List<string> GetUnlockedCards(int level) {
        int courthouseLevel = 0;
        BuildingModel courthouse = GameManager.instance.playerModel.Town.GetBuilding(BuildingType.Courthouse);
        if(courthouse != null) {
            courthouseLevel = courthouse.Level;
        }

        GameEconomyData gameData = GameManager.instance.gameEconomyData;

        List<string> result = new List<string>();
        for(int i = 0; i < gameData.CardData.Count; i++) {
            CardData cData = gameData.CardData[i];

            // Check if it needs a certain level of courthouse to unlock
            if((cData.CharacterType == WestModel.CharacterType.Wrangler || cData.CharacterType == WestModel.CharacterType.Bigfoot) && courthouseLevel < WranglerCourthouseShowLevel) {
                continue;
            }

            if(cData.SaloonLevelUnlock == level) {
                result.Add(cData.Id);
            }
        }

        return result;
    }

    /// <summary>
    /// Spawns the town area icon at index × buildingIconSpacing from the prefab's own position;
    /// OnOpen centers the row afterwards. The caller post-increments count, so the index equals the
    /// number of icons before it.
    /// </summary>
    public CourthouseBuildingIcon AddTownAreaIcon(string info, int index) {
        GameObject newGo = Helpers.InstantiateToParent(CourthouseBuildingPrefab, CourthouseBuildingContainer);
        Vector3 pos = newGo.transform.localPosition;
        pos.x += buildingIconSpacing * index;
        newGo.transform.localPosition = pos;

        CourthouseBuildingIcon saloonCardSmall = newGo.GetComponent<CourthouseBuildingIcon>();
        saloonCardSmall.SetBuildingType(BuildingType.None, CharacterType.None, "ui_icon_unlock_town_area", info, true);
        // Flags this icon as the area unlock, as opposed to a building or guard icon.
        saloonCardSmall.isTownAreaUnlock = true;

        return saloonCardSmall;
    }

    /// <summary>
    /// Spawns a building icon labelled with info at the indexed slot, using the building type's
    /// image.
    /// </summary>
    public CourthouseBuildingIcon AddCard(BuildingType bType, string info, int index) {
        GameObject newGo = Helpers.InstantiateToParent(CourthouseBuildingPrefab, CourthouseBuildingContainer);
        Vector3 pos = newGo.transform.localPosition;
        pos.x += buildingIconSpacing * index;
        newGo.transform.localPosition = pos;

        CourthouseBuildingIcon saloonCardSmall = newGo.GetComponent<CourthouseBuildingIcon>();
        saloonCardSmall.SetBuildingType(bType, CharacterType.None, Helpers.GetImageName(bType), info, true);
        return saloonCardSmall;
    }

    /// <summary>
    /// Same placement as AddCard(BuildingType, ...), but the icon carries the guard character type
    /// and the guard's small image.
    /// </summary>
    public CourthouseBuildingIcon AddGuardCard(CharacterType cType, string info, int index) {
        GameObject newGo = Helpers.InstantiateToParent(CourthouseBuildingPrefab, CourthouseBuildingContainer);
        Vector3 pos = newGo.transform.localPosition;
        pos.x += buildingIconSpacing * index;
        newGo.transform.localPosition = pos;

        CourthouseBuildingIcon saloonCardSmall = newGo.GetComponent<CourthouseBuildingIcon>();
        saloonCardSmall.SetBuildingType(BuildingType.None, cType, Helpers.GetGuardSmallImageName(cType), info, true);
        return saloonCardSmall;
    }

    /// <summary>
    /// Spawns a saloon card in SaloonUnitContainer, shifted by cardSpacing × index horizontally and
    /// by heightOffset vertically.
    /// </summary>
    public SaloonCardSmall AddCard(string cardId, int index) {
        GameObject newGo = Helpers.InstantiateToParent(SaloonUnitPrefab, SaloonUnitContainer.gameObject);
        Vector3 pos = newGo.transform.localPosition;
        pos.x += cardSpacing * index;
        pos.y += heightOffset;
        newGo.transform.localPosition = pos;

        UIDragScrollView saloonScrollView = newGo.GetComponent<UIDragScrollView>();
        // Links the card to the container's scroll view so dragging a card scrolls the whole list.
        saloonScrollView.scrollView = SaloonUnitContainer.scrollView;

        SaloonCardSmall saloonCardSmall = newGo.GetComponent<SaloonCardSmall>();
        saloonCardSmall.SetType(cardId, Helpers.GetMediumSpriteName(cardId), true);
        return saloonCardSmall;
    }

    /// <summary>
    /// Handles the diamond button, which does nothing while the tutorial runs. It needs
    /// buildingView, so it only works on a popup opened for an existing building. Both requirements
    /// are checked again here, whatever the button state.
    /// </summary>
    public void OnPayDiamonds(GUIEventTarget eventTarget, string eventType) {
        if(TutorialLogic.instance.Running) {
            return;
        }

        BuildingModel building = buildingView.model;
        BuildingLevelData levelData = GameManager.instance.gameEconomyData.GetBuildingData(buildingView.model.Type).GetLevelData(buildingView.model.Level + 1);

        // The courthouse check comes first, so when both requirements fail only its notification
        // is shown.
        if(GameManager.instance.playerModel.Town.GetBuilding(WestModel.BuildingType.Courthouse).Level < levelData.CourthouseLevelRequired) {
            TownManager.instance.townView.hud.SetNotification("LOC_ALREADY_MAX_AMOUNT_BUILDING_UPGRADE", 4);
            return;
        }

        if(GameManager.instance.playerModel.Level < levelData.PlayerLevelRequired) {
            TownManager.instance.townView.hud.SetNotification("LOC_ALREADY_MAX_AMOUNT_BUILDING_UPGRADE_LEVEL", 4);
            return;
        }

        if(building.Type == BuildingType.Saloon) {
            RecruitModel model = GameManager.instance.playerModel.Recruit;
            // When the recruit model's draw count is not 1 and no instant deck type is set,
            // upgrading the saloon first asks for confirmation. "Yes" runs the upgrade; "no" does
            // nothing.
            if(model.CurrentDrawCount != 1 && model.CurrentInstantDeckType == DeckName.None) {
                TownHUD hud = TownManager.instance.townView.hud;
                hud.confirmation.SetContent(LocalizationManager.GetText("LOC_SALOON_UPGRADE_CONFIRM_TITLE"), LocalizationManager.GetText("LOC_SALOON_UPGRADE_CONFIRM_MESSAGE"), LocalizationManager.GetText("LOC_SALOON_UPGRADE_CONFIRM_YES"), LocalizationManager.GetText("LOC_SALOON_UPGRADE_CONFIRM_NO"));
                hud.confirmation.SetListeners((GUIEventTarget t, string e) =>
                {
                    RunInstantUpgrade();
                }, (GUIEventTarget t, string e) =>
                {
                });

                hud.confirmation.Open(true);

                // Returns without upgrading now; the confirmation's yes listener runs
                // RunInstantUpgrade later.
                return;
            }
        }

        RunInstantUpgrade();
    }

    /// <summary>
    /// Pays the whole upgrade in diamonds: coins and goods costs are zero, and the diamond price is
    /// built from the same three parts OnOpen displays.
    /// </summary>
    private void RunInstantUpgrade() {
        // The model is captured before the command runs, so the callback below does not depend on
        // buildingView, which OnClose clears.
        BuildingModel building = buildingView.model;
        BuildingLevelData levelData = GameManager.instance.gameEconomyData.GetBuildingData(buildingView.model.Type).GetLevelData(buildingView.model.Level + 1);

        InstantBuildingCommand cmd = new InstantBuildingCommand(building);
        cmd.CostCoins = 0;
        cmd.CostGoods = 0;
        // Costs come from the model's GetBuildCost methods for level+1, while time comes from the
        // economy level data.
        cmd.CostDiamonds = GameManager.instance.gameEconomyData.CurrencyToDiamonds(buildingView.model.GetBuildCostCoins(buildingView.model.Level + 1));
        cmd.CostDiamonds += GameManager.instance.gameEconomyData.CurrencyToDiamonds(buildingView.model.GetBuildCostGoods(buildingView.model.Level + 1));
        cmd.CostDiamonds += GameManager.instance.gameEconomyData.TimeToDiamonds(levelData.BuildTime*1000);
        // Unlike RunNormalUpgrade, no carpenter is requested for the instant path.
        cmd.NeedCarpenter = false;
        cmd.UseDiamonds = false;
        // Results other than OK and NotEnoughCapacity produce no reaction in this callback.
        GameManager.instance.ExecuteConsumeCurrencyCommand(cmd, (DrillModelResult result) =>
        {
            // On success a saloon resets the recruit deck state, the building is deselected, and
            // the popup closes.
            if(result == DrillModelResult.OK) {
                if(building.Type == WestModel.BuildingType.Saloon) {
                    TownManager.instance.townView.hud.recruitChoose.DeckOpened = false;
                }

                TownManager.instance.townView.SelectBuilding(null);

                Close(true);
            } else if(result == DrillModelResult.NotEnoughCapacity) {
                TownManager.instance.townView.hud.SetNotification("LOC_NOT_ENOUGH_CAPACITY", 4.0f);
            }
        }, this, false);
    }

    /// <summary>
    /// Starts a timed upgrade paid in coins, goods and steel for level+1, with no diamonds, and
    /// requests a carpenter. NeedFort is set only when the building itself is a Fort.
    /// </summary>
    private void RunNormalUpgrade(GUIEventTarget eventTarget) {
        UpgradeBuildingCommand cmd = new UpgradeBuildingCommand(buildingView.model);

        // The notification texts for the upgrade are taken from the game manager for this
        // building.
        cmd.MessageTranslations = GameManager.instance.GetUpgradeNotificationMessage(buildingView.model);

        cmd.CostCoins = buildingView.model.GetBuildCostCoins(buildingView.model.Level + 1);
        cmd.CostGoods = buildingView.model.GetBuildCostGoods(buildingView.model.Level + 1);
        cmd.CostSteel = buildingView.model.GetBuildCostSteel(buildingView.model.Level + 1);
        cmd.CostDiamonds = 0;
        cmd.NeedCarpenter = true;
        cmd.NeedFort = buildingView.model.Type == BuildingType.Fort;

        GameManager.instance.ExecuteConsumeCurrencyCommand(cmd, (DrillModelResult result) =>
        {
            if(result == DrillModelResult.OK) {

                // The model is read from buildingView before Close(true), because OnClose sets
                // buildingView to null.
                BuildingModel building = buildingView.model;
                if(building.Type == WestModel.BuildingType.Saloon) {
                    TownManager.instance.townView.hud.recruitChoose.DeckOpened = false;
                }

                TownManager.instance.townView.SelectBuilding(null);

                Close(true);

				// The courthouse upgrade is reported with the button that started it, after the
				// popup has closed.
				if(building.Type == BuildingType.Courthouse) {
					GameManager.instance.NotifyClick(eventTarget, "courthouse-info-upgrade");
				}
            }
        }, this, true);
    }

    /// <summary>
    /// Handles the time button. It has the same requirement checks and saloon confirmation as
    /// OnPayDiamonds, but no tutorial guard, and it leads to RunNormalUpgrade. It also needs
    /// buildingView to be set.
    /// </summary>
    public void OnPayTime(GUIEventTarget eventTarget, string eventType) {
        if(GameManager.instance.playerModel.Town.GetBuilding(WestModel.BuildingType.Courthouse).Level < GameManager.instance.gameEconomyData.GetBuildingData(buildingView.model.Type).GetLevelData(buildingView.model.Level + 1).CourthouseLevelRequired) {
            TownManager.instance.townView.hud.SetNotification("LOC_ALREADY_MAX_AMOUNT_BUILDING_UPGRADE", 4);
            return;
        }
        if(GameManager.instance.playerModel.Level < GameManager.instance.gameEconomyData.GetBuildingData(buildingView.model.Type).GetLevelData(buildingView.model.Level + 1).PlayerLevelRequired) {
            TownManager.instance.townView.hud.SetNotification("LOC_ALREADY_MAX_AMOUNT_BUILDING_UPGRADE_LEVEL", 4);
            return;
        }

        if(buildingView.model.Type == BuildingType.Saloon) {
            RecruitModel model = GameManager.instance.playerModel.Recruit;
            if(model.CurrentDrawCount != 1 && model.CurrentInstantDeckType == DeckName.None) {
                TownHUD hud = TownManager.instance.townView.hud;
                hud.confirmation.SetContent(LocalizationManager.GetText("LOC_SALOON_UPGRADE_CONFIRM_TITLE"), LocalizationManager.GetText("LOC_SALOON_UPGRADE_CONFIRM_MESSAGE"), LocalizationManager.GetText("LOC_SALOON_UPGRADE_CONFIRM_YES"), LocalizationManager.GetText("LOC_SALOON_UPGRADE_CONFIRM_NO"));
                hud.confirmation.SetListeners((GUIEventTarget t, string e) =>
                {
                    // The original button target is passed through so a courthouse upgrade can
                    // still be reported with it after confirmation.
                    RunNormalUpgrade(eventTarget);
                }, (GUIEventTarget t, string e) =>
                {
                });

                hud.confirmation.Open(true);

                return;
            }
        }

        RunNormalUpgrade(eventTarget);
    }

    /// <summary>
    /// Releases everything OnOpen created. Each list is nulled after its objects are destroyed, so
    /// a second close finds nothing left to destroy.
    /// </summary>
    protected override void OnClose() {
        // Only non-trap buildings had a texture drawn into buildingTexture. Type None holds
        // townAreaUnlockTexture, which must not be destroyed, and traps use the sprite.
        if(buildingType != BuildingType.None && buildingType != BuildingType.Mine && buildingType != BuildingType.MudPit) {
            if(buildingTexture != null && buildingTexture.mainTexture != null) {
                UnityEngine.Object.Destroy(buildingTexture.mainTexture);
            }
        }

        if(statisticObjects != null) {
            for(int i = 0; i < statisticObjects.Count; i++) {
                BuildingStatistic go = statisticObjects[i];
                if(go != null) {
                    UnityEngine.Object.Destroy(go.gameObject);
                }
            }
            statisticObjects = null;
        }

        if(saloonCards != null) {
            for(int i = 0; i < saloonCards.Count; i++) {
                SaloonCardSmall go = saloonCards[i];
                if(go != null) {
                    UnityEngine.Object.Destroy(go.gameObject);
                }
            }
            saloonCards = null;
        }

        if(courthouseCards != null) {
            for(int i = 0; i < courthouseCards.Count; i++) {
                CourthouseBuildingIcon go = courthouseCards[i];
                if(go != null) {
                    UnityEngine.Object.Destroy(go.gameObject);
                }
            }
            courthouseCards = null;
        }

        // Each link from TownManager to the building menu is null-checked before the menu is shown
        // again.
        TownManager townMan = TownManager.instance;
        if(townMan != null && townMan.townView != null) {
            TownHUD hudScript = townMan.townView.hud;

            if(hudScript != null) {
                BuildingMenu buildMenu = townMan.townView.hud.GetBuildingMenuHUD();
                if(buildMenu != null && buildMenu.gameObject != null) {
                    buildMenu.gameObject.SetActive(true);
                }
            }
        }

        // Cleared so the pay handlers and a later open do not act on the old building.
        buildingView = null;
    }

    /// <summary>
    /// While the tutorial runs, a popup without a description label ignores close clicks from the
    /// cancel button and background; popups with a description close as usual.
    /// </summary>
    public void OnCloseClick(GUIEventTarget eventTarget, string eventType) {
        if(buildingDescription == null && TutorialLogic.instance.Running) {
            return;
        }

        Close(true);
    }
}
