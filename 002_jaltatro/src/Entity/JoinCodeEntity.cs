/*
 * Join-code reply whose data gives role, live user code, room type and an int roomId.
 */
namespace jaltatro.Entity
{
    public class JoinCodeEntity : BaseEntity
    {
        public JoinDetail data { get; set; }
    }

    public class JoinDetail
    {
        public int roleType { get; set; }
        public string liveUserCode { get; set; }
        public int roomId { get; set; }
        public int roomType { get; set; }

    }
}
