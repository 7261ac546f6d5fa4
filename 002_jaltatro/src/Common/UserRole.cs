namespace jaltatro.Common
{
    /// <summary>
    /// 用户角色
    /// </summary>
    public enum UserRole : int
    {
        None = 0,
        /// <summary>
        /// 老师
        /// </summary>
        Teacher = 10,
        /// <summary>
        /// 助教
        /// </summary>
        Assistant = 15,
        /// <summary>
        /// 巡课
        /// </summary>
        Inspector = 16,
        /// <summary>
        /// 学生
        /// </summary>
        Student = 20
    }
}
