/*
 * Renames the player via SetName and returns its result, so any rejection of the name reaches the
 * caller as that result code.
 */
using BaseModel;

namespace WestModel
{
    public class SetNameCommand : ModelCommand
    {
        public string Name { get; set; }

        public SetNameCommand()
        {
        }

        public SetNameCommand(PlayerModel player)
            : base(player)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            PlayerModel player = manager.GetModel<PlayerModel>(ModelId);
            DrillModelResult result = player.SetName(Name);

            return new DrillModelCommandRespond(this, result);
        }
    }
}
