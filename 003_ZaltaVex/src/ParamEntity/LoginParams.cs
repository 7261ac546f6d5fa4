namespace ZaltaVex.ParamEntity {
    public class LoginParams {
        /// <summary>
        /// 终端类型 默认11
        /// </summary>
        public int deviceType { get; set; } = 11;

        /// <summary>
        /// 登录账户
        /// </summary>
        public string loginAccount { get; set; }

        /// <summary>
        /// 鉴权码
        /// </summary>
        public string tokenKey { get; set; }

        /// <summary>
        /// 区域码
        /// </summary>
        public string areaCode { get; set; }
    }
}
