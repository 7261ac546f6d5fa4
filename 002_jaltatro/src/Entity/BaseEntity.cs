/*
 * Common shape of API responses, where a present code overrides the stored success flag.
 */
namespace jaltatro.Entity
{
    /// <summary>
    /// 接口返回的公共结构
    /// </summary>
    public class BaseEntity
    {
        public int? code { get; set; }
        private bool _success;

        public bool success
        {
            get
            {
                // 实际是code字段控制的success
                if (code != null)
                {
                    // Only code 1 counts as success; code 0 reads false even after success was set
                    // true.
                    return code == 1;
                }
                return _success;
            }
            set
            { _success = value; }
        }

        public string bizCode { get; set; }

        public string bizMsg { get; set; }

        public string msg { get; set; }
    }

    /// <summary>
    /// 消息确认接口的返回
    /// </summary>
    public class BaseEntityCheck : BaseEntity
    {
    }
}
