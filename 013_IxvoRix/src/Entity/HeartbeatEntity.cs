/*
 * Heartbeat response: the inherited fields plus data, whose teacherOnlineStatus starts as a new
 * instance.
 */
namespace IxvoRix.Entity
{
    /// <summary>
    /// 心跳实体类
    /// </summary>
    public class HeartBeatEntity:NewBaseEntity
    {
        public DataClass data { get; set; }
    }

    public class DataClass
    {
        public TeacherOnlineStatus teacherOnlineStatus { get; set; }= new TeacherOnlineStatus();
    }

}
