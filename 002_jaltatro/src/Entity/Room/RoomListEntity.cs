/*
 * Groups room-list and recording types. RoomListEntity returns rooms in an ObservableCollection;
 * the other classes are plain records for room recordings, recording JSON parts and stream times.
 */
using System.Collections.ObjectModel;

namespace jaltatro.Entity.Room
{ 
    /// <summary>
    /// 直播教室列表
    /// </summary>
    public class RoomListEntity: BaseEntity
    {
        /// <summary>
        /// An ObservableCollection that starts empty, so a view bound to it sees rooms added or
        /// removed without the list being replaced.
        /// </summary>
        public ObservableCollection<RoomInfo> data { get; set; } = new ObservableCollection<RoomInfo>();
    }

    public class LiveRoomRecordVo
    {
       public int id { get; set; }
       public int roomId { get; set; }
       public string currentUserCode { get; set; }
       public string streamName { get; set; }
       public string modifier { get; set; }
       public string modifyTime { get; set; }
       public string modifyIP { get; set; }
       public int recordType { get; set; }
    }

    public class LiveRecordJson
    {
        public string chat { get; set; }
        public string userLog { get; set; }
        public string screen { get; set; }
        public string camera { get; set; }
    }

    /// <summary>
    /// streamTimes has no initializer and stays null until assigned.
    /// </summary>
    public class PushStreamTimes
    {
        public string[] streamTimes { get; set; }
    }


}
