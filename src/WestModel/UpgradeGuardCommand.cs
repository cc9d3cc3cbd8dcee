/*
 * Command that starts upgrading a guard character to its next level. Diamonds are charged first
 * when needed, and a failed payment returns before the character is looked up. On success it sends
 * a guard-upgraded notification and reports both the virtual goods and any diamond use.
 */
using BaseModel;

namespace WestModel
{
    public class UpgradeGuardCommand : ConsumeCurrencyCommand
    {
        public System.Collections.Generic.Dictionary<string, string> MessageTranslations { get; set; }

        public UpgradeGuardCommand()
        {
        }

        public UpgradeGuardCommand(CharacterModel character)
            : base(character)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = manager as DrillModelManager;

            DrillModelResult error = UseDiamondsIfNeeded(drillManager);
            if (error != DrillModelResult.OK)
            {
                return new DrillModelCommandRespond(this, error);
            }

            CharacterModel character = manager.GetModel<CharacterModel>(ModelId);
            // The target level is Level + 1, and any StartBuild error is returned unchanged.
            error = character.StartBuild(character.Level + 1);
            if (error == DrillModelResult.OK)
            {
                drillManager.PushNotificationHelper.NotifyGuardUpgraded(MessageTranslations, character);
                ReportVirtualGoods(drillManager, "Upgrade " + character.Type + " lvl " + character.Level + " to lvl " + character.BuildLevel);
                ReportDiamondsIfUsed(drillManager, character.Type + " upgrade");
            }

            return new DrillModelCommandRespond(this, error);
        }
    }
}
