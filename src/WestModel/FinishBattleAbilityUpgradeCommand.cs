/*
 * Completes the in-progress upgrade of the battle ability given by ModelId. The diamond snapshot
 * is taken first, so after a successful FinishUpgrade any diamond drop is reported under the
 * ability's type plus " upgrade speedup", and the upgrade notification is cancelled. On failure
 * the result is returned with no notification change and no report.
 */
using BaseModel;
using BaseModel.Utilities;
using System;

namespace WestModel
{
    /// <summary>
    /// Finishes creating a weapon, or kind of upgrade for 'upgradeWeapon'
    /// </summary>
    [Serializable()]
    public class FinishBattleAbilityUpgradeCommand : ConsumeCurrencyCommand
    {
        public FinishBattleAbilityUpgradeCommand()
        {
        }

        public FinishBattleAbilityUpgradeCommand(BattleAbilityModel ability)
            : base(ability)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = (DrillModelManager)manager;
            InitInitialDiamonds(drillManager);
            BattleAbilityModel ability = manager.GetModel<BattleAbilityModel>(ModelId);
            DrillModelResult result = ability.FinishUpgrade();
            if (result == DrillModelResult.OK)
            {
                drillManager.PushNotificationHelper.CancelBattleAbilityUpgraded(ability);
                ReportDiamondsIfUsed(drillManager, ability.Type + " upgrade speedup");
            }
            return new DrillModelCommandRespond(this, result);
        }
    }
}
