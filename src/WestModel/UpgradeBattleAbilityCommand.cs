/*
 * Starts a battle ability upgrade, first paying with diamonds where UseDiamondsIfNeeded decides
 * they are needed. A payment error is returned before the ability is touched; on a successful
 * start it schedules a push notification for the upgrade and reports the spent goods and diamonds.
 */
using System.Collections.Generic;
using BaseModel;

namespace WestModel
{
    public class UpgradeBattleAbilityCommand : ConsumeCurrencyCommand
    {
        public Dictionary<string, string> MessageTranslations { get; set; }

        public UpgradeBattleAbilityCommand()
        {
        }

        public UpgradeBattleAbilityCommand(BattleAbilityModel ability)
            : base(ability)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager manager2 = manager as DrillModelManager;
            DrillModelResult consumeCurrencyErrorCode = UseDiamondsIfNeeded(manager2);

            if (consumeCurrencyErrorCode != DrillModelResult.OK)
            {
                return new DrillModelCommandRespond(this, consumeCurrencyErrorCode);
            }

            BattleAbilityModel ability = manager.GetModel<BattleAbilityModel>(ModelId);
            DrillModelResult result = ability.StartUpgrade();

            //Set the notification and report the upgrade only if the model was successfully upgraded
            if (result == DrillModelResult.OK)
            {
                manager2.PushNotificationHelper.NotifyBattleAbilityUpgraded(MessageTranslations, ability);

                // The label uses Level and UpgradeLevel as they are after StartUpgrade, giving
                // text like Upgrade <type> lvl 3 to lvl 4.
                ReportVirtualGoods(manager2, "Upgrade " + ability.Type + " lvl " + ability.Level + " to lvl " + ability.UpgradeLevel);
                ReportDiamondsIfUsed(manager2, ability.Type + " upgrade");
            }

            return new DrillModelCommandRespond(this, result);
        }
    }
}
