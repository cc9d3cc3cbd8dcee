/*
 * Moves the player into a posse or, with an empty id, out of one. Leaving first removes the old
 * group from the manager; then the new id is stored, and if the player is linked to a posse
 * afterwards, chat and inbox read times are synced to it and participation is cleared on each
 * non-null posse event.
 */
using BaseModel;

namespace WestModel
{
    public class SetPosseCommand : ModelCommand
    {
        public string PosseId { get; set; }

        public SetPosseCommand()
        {
        }

        public SetPosseCommand(PlayerModel player)
            : base(player)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            PlayerModel player = manager.GetModel<PlayerModel>(ModelId);
            DrillModelManager manager2 = manager as DrillModelManager;

            // This runs before SetPosseId so GetPosseId is read while the player still holds the
            // posse being left.
            if (string.IsNullOrEmpty(PosseId))
            {
                manager2.RemoveGroup(player.GetPosseId());
            }

            DrillModelResult result = player.SetPosseId(PosseId);
            PosseModel posse = manager2.Player.GetPosseModelMaybeIn();

            if (posse != null)
            {
                player.LastReadChatTime = posse.GetLastChatTime();
                player.LastReadInboxTime = posse.GetLastInboxTime();

                if (manager2.Player.PosseEvents != null)
                {
                    for (int i = 0; i < manager2.Player.PosseEvents.Count; i++)
                    {
                        if (manager2.Player.PosseEvents[i] != null)
                        {
                            manager2.Player.PosseEvents[i].Participated = false;
                        }
                    }
                }
            }

            return new DrillModelCommandRespond(this, result);
        }
    }
}
