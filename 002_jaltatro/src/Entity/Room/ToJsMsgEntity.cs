/*
 * Message shape with an id, a request flag, a type dictionary, headers, a raw byte body and extra
 * bytes, timestamps, priority, a tag and a responsible flag.
 */
using System.Collections.Generic;

namespace jaltatro.Entity.Room
{
    public class ToJsMsgEntity
    {
        public long id { get; set; }
        public bool req { get; set; }
        public Dictionary<string, string> type { get; set; }
        public HeadersEntity headers { get; set; }
        public byte[] body { get; set; }
        public long receivedTime { get; set; }
        public long sentTime { get; set; }
        public long priority { get; set; }
        public string messageTag { get; set; }
        public bool responsible { get; set; }
        public byte[] extra { get; set; }
    }

    /// <summary>
    /// Carries a uid and a bizGroupId for the message headers.
    /// </summary>
    public class HeadersEntity
    {
        public string uid { get; set; }
        public string bizGroupId { get; set; }
    }
}
