namespace LorvoTix
{
    /// <summary>
    /// 启动链接中的用户身份（App.userRole）
    /// </summary>
    public static class EnumUrlIdenty
    {
        /// <summary>
        /// 主讲老师
        /// </summary>
        public const int Teacher = 10;
        /// <summary>
        /// 助教
        /// </summary>
        public const int Assistant = 15;
    }
}
