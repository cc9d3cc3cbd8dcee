/*
 * Ends the healing cooldown for the given CharacterType in the troops model given by ModelId.
 * Diamonds are snapshotted beforehand. On success the troops-healed notification is cancelled
 * through a call that takes no character type, and any diamond drop is reported as "Sidekick
 * heal".
 */
using System;
using BaseModel;
using BaseModel.Utilities;

namespace WestModel
{
    /// <summary>
    /// Finishes a cooldown to a party (healing)
    /// </summary>
    [Serializable()]
    public class FinishPartyCommand : ConsumeCurrencyCommand
    {
        public FinishPartyCommand()
        {
        }

        public FinishPartyCommand(TroopsModel troops) : base(troops)
        {
        }

        public CharacterType CharacterType { get; set; }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = (DrillModelManager)manager;
            InitInitialDiamonds(drillManager);
            TroopsModel troops = manager.GetModel<TroopsModel>(ModelId);
            DrillModelResult result = troops.FinishParty(CharacterType);
            if (result == DrillModelResult.OK)
            {
                drillManager.PushNotificationHelper.CancelTroopsHealed();
                ReportDiamondsIfUsed(drillManager, "Sidekick heal");
            }
            return new DrillModelCommandRespond(this, result);
        }
    }
}
