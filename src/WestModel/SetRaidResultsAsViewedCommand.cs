/*
 * Clears the player-wide flag saying unseen raid results exist and always returns OK; each
 * individual result keeps its own new flag.
 */
using BaseModel;

namespace WestModel
{
    public class SetRaidResultsAsViewedCommand : ModelCommand
    {
        public SetRaidResultsAsViewedCommand()
        {
        }

        public SetRaidResultsAsViewedCommand(PlayerModel player) : base(player)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            PlayerModel player = manager.GetModel<PlayerModel>(ModelId);
            player.HasNewRaidResults = false;
            return new DrillModelCommandRespond(this, DrillModelResult.OK);
        }
    }
}
