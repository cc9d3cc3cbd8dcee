/*
 * Passes the client-supplied read time to the player's inbox timestamp through SetInboxTime and
 * returns that call's result unchanged.
 */
using BaseModel;

namespace WestModel
{
    public class SetInboxReadCommand : ModelCommand
    {
        /// <summary>
        /// Handed straight to SetInboxTime with no check in this command.
        /// </summary>
        public long ReadTime { get; set; }

        public SetInboxReadCommand()
        {
        }

        public SetInboxReadCommand(PlayerModel player)
            : base(player)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            PlayerModel player = manager.GetModel<PlayerModel>(ModelId);
            DrillModelResult result = player.SetInboxTime(ReadTime);

            return new DrillModelCommandRespond(this, result);
        }
    }
}
