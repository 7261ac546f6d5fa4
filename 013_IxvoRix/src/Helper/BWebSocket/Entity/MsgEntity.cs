namespace IxvoRix.Helper.BWebSocket.Entity
{
    public class MsgEntity
    {
        public MsgEntity()
        {
            this.type = MessageType.Dedicated;
        }

        public bool req { get; set; }

        public byte[] body { get; set; }

        public MessageType type { get; set; }

        public HeadersEntity headers { get; set; }
    }
}
