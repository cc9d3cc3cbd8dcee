/*
 * Records on the posse the time up to which the sending member has read its messages.
 */
using BaseModel;

namespace WestModel
{
    public class SetPosseReadCommand : GroupCommandBase
    {
        public long ModificationTime { get; set; }

        public SetPosseReadCommand()
        {
        }

        public override GroupCommandBase Execute(ModelManager manager)
        {
            PosseModel posse = manager.GetGroupModel(GroupId) as PosseModel;

            // Zero means no time was given, so the command's own Time is used and written back
            // into the returned command.
            if (ModificationTime == 0)
            {
                ModificationTime = Time;
            }

            posse.SetRead(SenderId, ModificationTime);

            return this;
        }
    }
}
