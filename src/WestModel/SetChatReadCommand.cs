/*
 * Passes the client-supplied read time to the player's chat timestamp and returns whatever
 * SetChatTime gives, so the model decides whether that time is accepted.
 */
using BaseModel;

namespace WestModel
{
    public class SetChatReadCommand : ModelCommand
    {
        public long ReadTime { get; set; }

        public SetChatReadCommand()
        {
        }

        public SetChatReadCommand(PlayerModel player)
            : base(player)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            PlayerModel player = manager.GetModel<PlayerModel>(ModelId);
            DrillModelResult result = player.SetChatTime(ReadTime);

            return new DrillModelCommandRespond(this, result);
        }
    }
}
