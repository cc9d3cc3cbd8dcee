/*
 * Sets the player's join-posse blackboard counter to 1 only when the player is actually in a
 * posse; otherwise nothing changes and Error is returned.
 */
using BaseModel;

namespace WestModel
{
    public class SetPosseJoinAchievementCommand : ModelCommand
    {
        public SetPosseJoinAchievementCommand()
        {
        }

        public SetPosseJoinAchievementCommand(PlayerModel player)
            : base(player)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            PlayerModel player = manager.GetModel<PlayerModel>(ModelId);
            PosseModel posse = player.GetPosseModelActuallyIn();
            DrillModelResult result = DrillModelResult.Error;
            
            if (posse != null)
            {
                // The counter is set rather than incremented, so repeated runs keep it at 1.
                player.Blackboard.SetCounter("Counter.JoinPosse", 1);
                result = DrillModelResult.OK;
            }

            return new DrillModelCommandRespond(this, result);
        }
    }
}
