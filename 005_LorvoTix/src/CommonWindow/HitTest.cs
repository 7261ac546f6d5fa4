/*
 * Win32 hit-test codes returned for WM_NCHITTEST, naming the part of a window under the cursor,
 * such as the caption or a resize edge or corner.
 */
namespace LorvoTix.CommonWindow
{
    /// <summary>
    /// WM_NCHITTEST 的返回值
    /// </summary>
    public enum HitTest
    {
        HTERROR = -2,
        HTTRANSPARENT = -1,
        HTNOWHERE = 0,
        HTCLIENT = 1,
        HTCAPTION = 2,
        HTLEFT = 10,
        HTRIGHT = 11,
        HTTOP = 12,
        HTTOPLEFT = 13,
        HTTOPRIGHT = 14,
        HTBOTTOM = 15,
        HTBOTTOMLEFT = 16,
        HTBOTTOMRIGHT = 17
    }
}
