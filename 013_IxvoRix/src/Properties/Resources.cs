/*
 * Loads the embedded play_logo.ico resource and returns a new Icon on every access, so each caller
 * owns and disposes its own instance.
 */
namespace IxvoRix.Properties
{
    /// <summary>
    /// 托盘图标（play_logo.ico 为空白占位图标）
    /// </summary>
    internal static class Resources
    {
        internal static System.Drawing.Icon play_logo
        {
            get
            {
                return new System.Drawing.Icon(typeof(Resources).Assembly.GetManifestResourceStream("IxvoRix.Properties.play_logo.ico"));
            }
        }
    }
}
