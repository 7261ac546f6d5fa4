/*
 * Mirrors Message with plain members so it can be converted into one by name. The type list
 * defaults to a single Dedicated entry.
 */
namespace IxvoRix.Helper.BWebSocket.Entity
{
    public class MsgEntity
    {
        public MsgEntity()
        {
            this.type = new System.Collections.Generic.List<Message.MessageType> { Message.MessageType.Dedicated };
        }

        public bool req { get; set; }

        public byte[] body { get; set; }

        public System.Collections.Generic.List<Message.MessageType> type { get; set; }

        public HeadersEntity headers { get; set; }
    }
}
