namespace SelveVia.Const
{
    /// <summary>
    /// 登录结果
    /// </summary>
    public enum LoginState
    {
        /// <summary>
        /// 登录成功
        /// </summary>
        Success = 0,
        /// <summary>
        /// 登录聊天服务器失败
        /// </summary>
        LoginFailed,
        /// <summary>
        /// 加入房间失败
        /// </summary>
        JoinGroupFailed,
        /// <summary>
        /// 失败
        /// </summary>
        Failed,
        /// <summary>
        /// 登录TIM失败
        /// </summary>
        TimLoginFailed
    }
}
