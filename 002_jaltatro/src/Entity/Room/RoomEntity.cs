/*
 * Response wrapper holding one RoomInfo, created empty rather than left null.
 */
namespace jaltatro.Entity.Room
{
    /// <summary>
    /// 直播间房间信息
    /// </summary>
    public class RoomEntity : BaseEntity
    {
        public RoomInfo data { get; set; } = new RoomInfo();
    }

}
