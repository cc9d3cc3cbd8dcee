/*
 * Completes the training of the character given by ModelId. Diamonds are snapshotted first. On
 * success the guard-upgraded notification for that character is cancelled and any diamond drop is
 * reported as the character type's upgrade speedup; on failure the result is returned with nothing
 * else done.
 */
using System;
using BaseModel;
using BaseModel.Utilities;

namespace WestModel
{
    /// <summary>
    /// Finishes an upgrade to a character
    /// </summary>
    [Serializable()]
    public class FinishGuardUpgradeCommand : ConsumeCurrencyCommand
    {
        public FinishGuardUpgradeCommand()
        {
        }

        public FinishGuardUpgradeCommand(CharacterModel character) : base(character)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = (DrillModelManager)manager;
            InitInitialDiamonds(drillManager);
            CharacterModel character = manager.GetModel<CharacterModel>(ModelId);
            DrillModelResult result = character.FinishTraining();
            if (result == DrillModelResult.OK)
            {
                drillManager.PushNotificationHelper.CancelGuardUpgraded(character);
                ReportDiamondsIfUsed(drillManager, character.Type + " upgrade speedup");
            }
            return new DrillModelCommandRespond(this, result);
        }
    }
}
