/*
 * Response wrapper whose data is a PushStream carrying the room, user and role, plus separate
 * screen and camera push addresses.
 */
namespace jaltatro.Entity
{
    public class PushStreamEntity:BaseEntity
    {
        /// <summary>
        /// Initialized to an empty PushStream, so the data is not null before anything assigns it.
        /// </summary>
        public PushStream data { get; set; }=new PushStream();
    }

    public class PushStream
    {
        public int id { get; set; }

        public string orgCode { get; set; }

        public string sysUserCode { get; set; }

        public string liveUserCode { get; set; }

        public string roomId { get; set; }

        public string roleType { get; set; }

        public string screenPushFlowAddress { get; set; }

        public string cameraPushFlowAddress { get; set; }
    }

}
