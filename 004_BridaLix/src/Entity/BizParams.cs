namespace BridaLix.Entity
{
    /// <summary>
    /// 启动链接中的业务参数
    /// </summary>
    public class BizParams
    {
        /// <summary>
        /// 直播类型，40为市级直播
        /// </summary>
        public string famousCode { get; set; }
        /// <summary>
        /// 市级接口路径
        /// </summary>
        public string cityPath { get; set; }
        /// <summary>
        /// 市级地址
        /// </summary>
        public string cityHost { get; set; }
        /// <summary>
        /// 隶属地区
        /// </summary>
        public string areaCode { get; set; }
    }
}
