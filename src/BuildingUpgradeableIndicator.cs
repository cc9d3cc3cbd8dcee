using UnityEngine;
using WestModel;

/// <summary>
/// Upgrade marker over a building. A secondary instance, one with PrimaryIndicator set, tracks Fort
/// battle-ability upgrades and moves up when the primary is showing.
/// </summary>
public class BuildingUpgradeableIndicator : BuildingIndicator
{
    public GameObject icon;

    public BuildingUpgradeableIndicator PrimaryIndicator;

    public bool Active;

    protected override void LateUpdate()
    {
        bool flag = false;
        BuildingModel model = Building.model;
        if (PrimaryIndicator != null)
        {
            if (model.Type == BuildingType.Fort && (model.Town.Player.CanUgradeBattleAbility(BattleAbilityType.Rally) || model.Town.Player.CanUgradeBattleAbility(BattleAbilityType.Deployment)) && !model.IsBuilding())
            {
                flag = true;
            }
        }
        else if (!model.IsBuilding())
        {
            // Returns null past the max level, which leaves the flag false.
            BuildingLevelData levelData = GameManager.instance.gameEconomyData.GetBuildingData(model.Type).GetLevelData(model.Level + 1);
            int level = GameManager.instance.playerModel.Town.GetBuilding(BuildingType.Courthouse).Level;
            if (levelData != null)
            {
                int num = model.Town.Player.GetCurrency(CurrencyType.Coins).Value;
                int num2 = model.Town.Player.GetCurrency(CurrencyType.Goods).Value;
                int num3 = model.Town.Player.GetCurrency(CurrencyType.Steel).Value;
                int buildCostCoins = model.GetBuildCostCoins(model.Level + 1);
                int buildCostGoods = model.GetBuildCostGoods(model.Level + 1);
                int buildCostSteel = model.GetBuildCostSteel(model.Level + 1);
                // The marker needs the Courthouse level, all three currencies, and, for the
                // Courthouse only, the player level.
                if (level >= levelData.CourthouseLevelRequired && buildCostCoins <= num && buildCostGoods <= num2 && buildCostSteel <= num3 && (model.Type != BuildingType.Courthouse || levelData.PlayerLevelRequired <= GameManager.instance.playerModel.Level))
                {
                    flag = true;
                }
            }
        }
        // During the tutorial, the marker shows only on the Courthouse, and only when upgrading is
        // allowed. Outside the tutorial, it shows whenever the flag is set.
        if (flag && !TutorialLogic.instance.Running || (TutorialLogic.instance.Running && TutorialLogic.instance.Allow("upgrade") && model.Type == BuildingType.Courthouse))
        {
            icon.SetActive(true);
            Active = true;
        }
        else
        {
            icon.SetActive(false);
            Active = false;
        }
        Vector3 zero = Vector3.zero;
        if (PrimaryIndicator != null && PrimaryIndicator.Active)
        {
            zero.y = 5.36f;
        }
        Vector3 localPosition = zero;
        // The transform is written only when the position differs, which avoids a per-frame
        // change.
        if (localPosition != base.transform.localPosition)
        {
            base.transform.localPosition = localPosition;
        }
    }
}
