/*
 * Command that marks the player named by ModelId as owed a video ad reward by setting
 * PendingVideoAdReward. It does not grant the reward itself and always responds OK.
 */
using BaseModel;

namespace WestModel
{
    public class VideoAdWatchedCommand : ModelCommand
    {
        public VideoAdWatchedCommand()
        {
        }

        public VideoAdWatchedCommand(PlayerModel player)
            : base(player)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            PlayerModel player = manager.GetModel<PlayerModel>(this.ModelId);
            player.PendingVideoAdReward = true;

            return new DrillModelCommandRespond(this, DrillModelResult.OK);
        }
    }
}
