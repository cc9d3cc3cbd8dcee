/*
 * Each frame in LateUpdate, shows or hides an upgrade marker above a building and publishes the
 * result through Active. Without a PrimaryIndicator, the check is whether the next building level
 * exists and the courthouse level, currency and, for the courthouse, player level requirements are
 * met. With a PrimaryIndicator, it instead flags a fort whose rally or deployment ability can be
 * upgraded. A secondary marker moves up while its primary is active, so both can show at once.
 */
using UnityEngine;
using WestModel;

public class BuildingUpgradeableIndicator : BuildingIndicator
{
    public GameObject icon;

    public BuildingUpgradeableIndicator PrimaryIndicator;

    public bool Active;

    protected override void LateUpdate()
    {
        bool upgradeable = false;
        BuildingModel model = Building.model;
        if (PrimaryIndicator != null)
        {
            if (model.Type == BuildingType.Fort && (model.Town.Player.CanUgradeBattleAbility(BattleAbilityType.Rally) || model.Town.Player.CanUgradeBattleAbility(BattleAbilityType.Deployment)) && !model.IsBuilding())
            {
                upgradeable = true;
            }
        }
        else if (!model.IsBuilding())
        {
            // Returns null past the max level, which leaves upgradeable false.
            BuildingLevelData levelData = GameManager.instance.gameEconomyData.GetBuildingData(model.Type).GetLevelData(model.Level + 1);
            int level = GameManager.instance.playerModel.Town.GetBuilding(BuildingType.Courthouse).Level;
            if (levelData != null)
            {
                int coins = model.Town.Player.GetCurrency(CurrencyType.Coins).Value;
                int goods = model.Town.Player.GetCurrency(CurrencyType.Goods).Value;
                int steel = model.Town.Player.GetCurrency(CurrencyType.Steel).Value;
                int buildCostCoins = model.GetBuildCostCoins(model.Level + 1);
                int buildCostGoods = model.GetBuildCostGoods(model.Level + 1);
                int buildCostSteel = model.GetBuildCostSteel(model.Level + 1);
                // Coins, goods and steel must each cover the next level's cost.
                if (level >= levelData.CourthouseLevelRequired && buildCostCoins <= coins && buildCostGoods <= goods && buildCostSteel <= steel && (model.Type != BuildingType.Courthouse || levelData.PlayerLevelRequired <= GameManager.instance.playerModel.Level))
                {
                    upgradeable = true;
                }
            }
        }
        // During the tutorial, the marker shows only on the Courthouse, and only when upgrading is
        // allowed. Outside the tutorial, it shows whenever upgradeable is set.
        if (upgradeable && !TutorialLogic.instance.Running || (TutorialLogic.instance.Running && TutorialLogic.instance.Allow("upgrade") && model.Type == BuildingType.Courthouse))
        {
            icon.SetActive(true);
            Active = true;
        }
        else
        {
            icon.SetActive(false);
            Active = false;
        }
        Vector3 position = Vector3.zero;
        // The primary's Active flag may come from this frame or the previous one, depending on
        // which LateUpdate runs first.
        if (PrimaryIndicator != null && PrimaryIndicator.Active)
        {
            position.y = 5.36f;
        }
        // The position is written only when it differs from the current one.
        if (position != base.transform.localPosition)
        {
            base.transform.localPosition = position;
        }
    }
}
