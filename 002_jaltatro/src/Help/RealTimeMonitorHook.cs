using System;

namespace jaltatro.Help
{
    #region
    /// <summary>
    /// 执行状态
    /// </summary>
    //https://msdn.microsoft.com/zh-cn/library/aa373223
    [FlagsAttribute]
    public enum ExecutionState : uint
    {
        /// <summary>
        /// 防止系统过渡到“睡眠”状态。此值必须与ES_CONTINUOUS一起使用。
        /// </summary>
        SystemRequired = 0x00000001,
        /// <summary>
        /// 防止屏幕进入节能模式。此值必须与ES_CONTINUOUS一起使用。
        /// </summary>
        //Windows如果传递此标志，将重置电源管理计时器的空闲状态。
        DisplayRequired = 0x00000002,
        /// <summary>
        /// Windows 98：不支持。 用户首先用软开关将系统关机。此值必须与ES_CONTINUOUS一起使用。
        /// </summary>
        //Windows如果传递此标志，将重置空闲计时器并将显示器和磁盘的电源返回到全功率状态。
        [Obsolete("This value is not supported.")]
        UserPresent = 0x00000004,
        /// <summary>
        /// Windows Server 2003、Windows XP和Windows 2000：不支持。 启用“away 模式”计算机将仅在合格硬件上进行。这是指能够使计算机和应用程序保持顺畅运行的装置，同时该装置的显示器和声音外观以低电源状态出现。这是Windows Vista Media Center版和配备“Instant-On”的PC上的主动睡眠模式。此值必须与ES_CONTINUOUS一起使用。
        /// </summary>
        //https://msdn.microsoft.com/en-us/library/windows/desktop/cc429129.aspx
        AwaymodeRequired = 0x00000040,
        /// <summary>
        /// 通知系统该线程的状态更改为直到指定其他值（或清除ES_CONTINUOUS）为止。
        /// </summary>
        Continuous = 0x80000000,
    }
    #endregion

    /// <summary>
    /// C# 坐标类型
    /// </summary>
    public struct POINT
    {
        public int X;
        public int Y;
    }
}
