/*
 * Applied to a posse group; saves the group model through the server service only on the client
 * whose player sent it, and returns itself in every case.
 */
using BaseModel;

namespace WestModel
{
    public class TickPosseCommand : GroupCommandBase
    {
        public TickPosseCommand()
        {
        }

        public override GroupCommandBase Execute(ModelManager manager)
        {
            PosseModel posse = manager.GetGroupModel(GroupId) as PosseModel;
            DrillModelManager manager2 = manager as DrillModelManager;
            
            if (manager2.ServerService != null && manager2.Player.HashedId == SenderId)
            {
                manager2.ServerService.SaveGroupModel(posse.Id);
            }

            return this;
        }
    }
}
