/*
 * Plain mirror of Message with headers typed as HeadersEntity. receivedTime, sentTime and priority
 * are int rather than long, so a millisecond timestamp above int.MaxValue (2,147,483,647) does not
 * fit without an explicit cast.
 */
using System.Collections.Generic;

namespace SelveVia.Entity
{
    public class MsgEntity
    {
        public long id { get; set; }
        public string gid { get; set; }
        public HeadersEntity headers { get; set; }
        public byte[] body { get; set; }
        public int receivedTime { get; set; }
        public int sentTime { get; set; }

        public List<Message.MessageType> type { get; set; } = new List<Message.MessageType>();
        public List<Message.RequestType> reqType { get; set; } = new List<Message.RequestType>();
        public int priority { get; set; }

        public string messageTag { get; set; }

        public bool responsible { get; set; }

        public byte[] extra { get; set; }
    }
}
