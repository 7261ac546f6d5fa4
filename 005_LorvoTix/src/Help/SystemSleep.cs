using System;
using System.Runtime.InteropServices;

namespace jaltatro.Help
{
    /// <summary>
    /// 阻止系统睡眠和屏幕关闭（当前线程）
    /// </summary>
    public static class SystemSleep
    {
        [Flags]
        private enum ExecutionState : uint
        {
            SystemRequired = 0x00000001,
            DisplayRequired = 0x00000002,
            Continuous = 0x80000000
        }

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(ExecutionState flags);

        /// <summary>
        /// 阻止此线程期间的系统睡眠，includeDisplay 为 true 时也阻止屏幕关闭
        /// </summary>
        public static void PreventForCurrentThread(bool includeDisplay = true)
        {
            if (includeDisplay)
                SetThreadExecutionState(ExecutionState.SystemRequired | ExecutionState.DisplayRequired | ExecutionState.Continuous);
            else
                SetThreadExecutionState(ExecutionState.SystemRequired | ExecutionState.Continuous);
        }

        /// <summary>
        /// 恢复此线程曾经阻止的系统睡眠和屏幕关闭
        /// </summary>
        public static void RestoreForCurrentThread()
        {
            SetThreadExecutionState(ExecutionState.Continuous);
        }
    }
}
