/*
 * Clears the player's pending building upgrade marker by setting its id to zero and always reports
 * OK, so running it twice has the same effect as running it once.
 */
using BaseModel;

namespace WestModel
{
    public class SetBuildingUpgradeViewedCommand : ModelCommand
    {
        public SetBuildingUpgradeViewedCommand()
        {
        }

        public SetBuildingUpgradeViewedCommand(PlayerModel player)
            : base(player)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            PlayerModel player = manager.GetModel<PlayerModel>(ModelId);
            player.BuildingUpgradePendingId = 0;
            return new DrillModelCommandRespond(this, DrillModelResult.OK);
        }
    }
}
