/*
 * Each frame, shows an icon over a building when its guard can be upgraded right now. Clicking the
 * icon opens the unit upgrade confirmation for that building.
 */
using System;
using UnityEngine;
using WestModel;

public class GuardUpgradeableIndicator : BuildingIndicator
{
    public GameObject icon;


    /// <summary>
    /// The icon shows only when all of these hold: no guard upgrade is running in the town, the
    /// guard is below max level, the courthouse meets the next level's required level, the building
    /// passes CanShowGuardUpgradeableIndicator, and current coins and goods cover the next level's
    /// cost.
    /// </summary>
    override protected void LateUpdate()
    {
        bool show = false;
        if (!Building.model.Town.IsUpgradingGuard())
        {
            CharacterModel characterModel = Building.model.Guard;
            int courthouseLevel = Building.model.Town.GetBuilding(BuildingType.Courthouse).Level;
            // Mathf.Min caps the looked-up level at MaxLevel, so a level-5 guard with max 5 reads
            // level 5's data instead of a missing level 6. The max-level check below still hides
            // the icon in that case.
            int sheriffsLevelRequired = GameManager.instance.gameEconomyData.GetCharacterData(characterModel.Data.Type).GetLevelData(Mathf.Min(characterModel.Level + 1, characterModel.Data.MaxLevel)).SherrifsOfficeLevelRequired;
            int coins = Building.model.Town.Player.GetCurrency(CurrencyType.Coins).Value;
            int goods = Building.model.Town.Player.GetCurrency(CurrencyType.Goods).Value;
            if ((characterModel.Level < characterModel.Data.MaxLevel)
                && courthouseLevel >= sheriffsLevelRequired
                && CanShowGuardUpgradeableIndicator()
                && characterModel.GetBuildCostCoins(characterModel.Level + 1) <= coins
                && characterModel.GetBuildCostGoods(characterModel.Level + 1) <= goods)
            {
                show = true;
            }
        }
        if (show)
        {
            icon.SetActive(true);
            // The base LateUpdate runs only while the icon is shown.
            base.LateUpdate();
        }
        else
        {
            icon.SetActive(false);
        }
    }

    protected override void OnClick(GUIEventTarget target, string eventType)
    {
        Building.town.hud.unitUpgradeConfirm.Open(Building);
    }

    /// <summary>
    /// A saloon hides the indicator while it can recruit now. Every other building type passes.
    /// </summary>
    private bool CanShowGuardUpgradeableIndicator()
    {
        return (Building.model.Type != BuildingType.Saloon || !Building.model.CanRecruitNow());
    }
}
