/*
 * String constants naming the toast types success, error, warning and information, passed as a
 * toast's type text.
 */
namespace LorvoTix.Help
{
    /// <summary>
    /// 提示条类型（ToastHelp.ShowToast 的 type）
    /// </summary>
    public static class WindowToast
    {
        public const string success = "success";
        public const string error = "error";
        public const string warning = "warning";
        public const string information = "information";
    }
}
