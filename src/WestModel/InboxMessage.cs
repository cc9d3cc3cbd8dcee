/*
 * A data-only inbox message: posse, sender and target identifiers and names, text, sender role and
 * level, send time and type.
 */
using BaseModel;

namespace WestModel
{
    public class InboxMessage
    {
        public string PosseId;
        public string SenderId;
        public string SenderName;
        public string TargetId;
        public string TargerName;
        public string Message;
        public PosseMemberRole Role;

        public long SendTime;
        public InboxMessageType type;
        public int SenderLevel; 
    }
}
