/*
 * Records who invited the player, given as hashed id, social id and reward id, then logs an
 * invite_installation event with the first two when analytics is available.
 */
using BaseModel;

namespace WestModel
{
    public class SetInviterCommand : ModelCommand
    {
        public string HashedId { get; set; }
        public string FacebookId { get; set; }
        public string RewardId { get; set; }

        public SetInviterCommand()
        {
        }

        public SetInviterCommand(PlayerModel player)
            : base(player)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager manager2 = manager as DrillModelManager;
            PlayerModel player = manager.GetModel<PlayerModel>(ModelId);
            // Any checking of the three ids happens inside SetInviter; its result is what the
            // command returns.
            DrillModelResult result = player.SetInviter(HashedId, FacebookId, RewardId);

            // The event is sent whatever SetInviter returns, and RewardId is not included in it.
            if (manager2.Analytics != null)
            {
                System.Collections.Generic.Dictionary<string, string> eventParameters =
                    new System.Collections.Generic.Dictionary<string, string>();
                eventParameters.Add("Inviter", HashedId);
                eventParameters.Add("Inviter_facebook", FacebookId);
                manager2.Analytics.CreateEvent("invite_installation", eventParameters);
            }

            return new DrillModelCommandRespond(this, result);
        }
    }
}
