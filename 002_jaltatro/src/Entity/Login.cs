namespace jaltatro.Entity
{
    public class Login
    {
        /// <summary>
        /// 用户code
        /// </summary>
        public string sysUserCode { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string mail { get; set; }
        /// <summary>
        /// 用户的名称
        /// </summary>
        public string sysUserName { get; set; }
        /// <summary>
        /// 上次登录的IP
        /// </summary>
        public string lastLogedIP { get; set; }
        /// <summary>
        /// 用户账号
        /// </summary>
        public string sysUserAccount { get; set; }
        /// <summary>
        /// 是否验证过手机号
        ///0：否 1：是
        /// </summary>
        public int flagPhoneActivated { get; set; }
        /// <summary>
        /// 上次登录的时间
        /// </summary>
        public string lastLogedTime { get; set; }
        /// <summary>
        /// 登录状态
        /// 1：登录
        /// 2：退出
        /// </summary>
        public int loginStatus { get; set; }
        /// <summary>
        /// 请求heads中需要的token
        /// </summary>
        public string token { get; set; }
        /// <summary>
        /// 连续登录失败次数
        /// </summary>
        public int loginFailedCountContinued { get; set; }
        /// <summary>
        /// 最后一次登录的app类型
        /// 1：app
        /// 2：pc
        /// </summary>
        public int lastLogedAppType { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string phone { get; set; }
        /// <summary>
        /// 机构编码
        /// </summary>
        public string orgCode { get; set; }
        /// <summary>
        /// 合作方key
        /// </summary>
        public string appKey { get; set; }
        /// <summary>
        /// 合作方id
        /// </summary>
        public int partnerId { get; set; }
        /// <summary>
        /// 用户角色
        ///1：老师、2：管理员
        ///3：学生、4：学生
        /// </summary>
        public int userRole { get; set; }
        /// <summary>
        /// 账号登录失败的总次数
        /// </summary>
        public int loginFailedCountTotal { get; set; }
        /// <summary>
        /// 账号状态
        /// 1：启用  
        /// 2：禁用
        ///  3：账号不可用
        /// 4：账号待审核
        /// </summary>
        public int status { get; set; }
    }
}
