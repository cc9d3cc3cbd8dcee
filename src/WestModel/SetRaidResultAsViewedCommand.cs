/*
 * Marks raid results matching one raid window as seen and always reports OK, whether or not any
 * result matched.
 */
using BaseModel;

namespace WestModel
{
    public class SetRaidResultAsViewedCommand : ModelCommand
    {
        public RaidResultData resultData { get; set; }

        public SetRaidResultAsViewedCommand()
        {
        }

        public SetRaidResultAsViewedCommand(PlayerModel player) : base(player)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            PlayerModel player = manager.GetModel<PlayerModel>(ModelId);

            // Mark all player.RaidResults as read where RaidTargetStartTime and RaidTargetEndTime matches the passed values
            for (int i = 0; i < player.RaidResults.Count; i++)
            {
                RaidResultData result = player.RaidResults[i];

                // Only the two time fields identify a result, so several results sharing the same
                // window are all marked; resultData itself is not changed.
                if (result.RaidTargetStartTime == resultData.RaidTargetStartTime &&
                    result.RaidTargetEndTime == resultData.RaidTargetEndTime)
                {
                    result.IsNew = false;
                }
            }

            return new DrillModelCommandRespond(this, DrillModelResult.OK);
        }
    }
}
