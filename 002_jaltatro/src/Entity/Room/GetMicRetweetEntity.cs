/*
 * Response wrapper whose nested data carries a single mic string.
 */
namespace jaltatro.Entity.Room
{
    /// <summary>
    /// 获取话筒转播实体
    /// </summary>
    public class GetMicRetweetEntity:BaseEntity
    {
        public GetMicRetweetData data { get; set; }
    }

    public class GetMicRetweetData
    {
        public string mic { get; set; }
    }
}
