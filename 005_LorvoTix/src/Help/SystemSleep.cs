/*
 * Wraps SetThreadExecutionState to keep the system, and optionally the display, awake, and later
 * to drop that request.
 */
using System.Runtime.InteropServices;

namespace jaltatro.Help
{
    /// <summary>
    /// 上课期间阻止系统睡眠（及关闭显示器）
    /// </summary>
    public static class SystemSleep
    {
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;
        private const uint ES_CONTINUOUS = 0x80000000;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        public static void PreventForCurrentThread(bool includeDisplay)
        {
            // ES_CONTINUOUS keeps these flags in force until the next call replaces them.
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | (includeDisplay ? ES_DISPLAY_REQUIRED : 0));
        }

        public static void RestoreForCurrentThread()
        {
            // Passing ES_CONTINUOUS alone clears the earlier required flags.
            SetThreadExecutionState(ES_CONTINUOUS);
        }
    }
}
