/*
 * Clips a rectangle to the bounding box of every screen's working area. The four static fields
 * hold that box, taken from Screen.AllScreens when the type is initialized; GetLeftAndWidth writes
 * the clipped position and size into its ref arguments without reading their incoming values.
 */
using System.Linq;
using System.Windows.Forms;

namespace LorvoTix.Help
{
    /// <summary>
    /// 获取系统截图工具类
    /// </summary>
    public class ScreenHelp
    {
        /// <summary>  
        /// 取出屏幕左边界  
        /// </summary>  
        public static int screenLeft = Screen.AllScreens.Min(x => x.WorkingArea.Left);
        /// <summary>  
        /// 取出屏幕上边界  
        /// </summary>  
        public static int screenTop = Screen.AllScreens.Min(x => x.WorkingArea.Top);
        /// <summary>  
        /// 取出屏幕右边界  
        /// </summary>  
        public static int screenRight = Screen.AllScreens.Max(x => x.WorkingArea.Right);
        /// <summary>  
        /// 取出屏幕下边界  
        /// </summary>  
        public static int screenBottom = Screen.AllScreens.Max(x => x.WorkingArea.Bottom);

        /// <summary>
        /// 获取左边距和宽度
        /// </summary>
        /// <param name="left">左边距</param>
        /// <param name="top">上边距</param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <param name="outLeft">设置的左边距</param>
        /// <param name="outTop">设置的上边距</param>
        /// <param name="outWidth">设置的宽度</param>
        /// <param name="outHeight">设置的高度</param>
        public static void GetLeftAndWidth(int left, int top, int width, int height, ref int outLeft, ref int outTop, ref int outWidth, ref int outHeight)
        {

            // Past the left edge: pin to screenLeft and shrink width by the overhang, e.g. left
            // -50, width 300, screenLeft 0 gives 0 and 250.
            if (left < screenLeft)
            {
                outLeft=screenLeft;
                outWidth=  width - (screenLeft - left);
            }
            else
            {
                outLeft = left;
                outWidth = width;
            }

            // Top is clipped the same way against screenTop.
            if (top < screenTop)
            {
                outTop= screenTop;
                outHeight= height - (screenTop - top);
            }
            else
            {
                outTop = top;
                outHeight = height;
            }

            // Tests the original left and width, but measures the new width from the already
            // clipped outLeft, e.g. left 1800, width 300, screenRight 1920 gives 120.
            if (width + left > screenRight)
            {
                outWidth= screenRight - outLeft;
            }

            // Bottom overflow likewise ends the height at screenBottom, measured from outTop.
            if (height + top > screenBottom)
            {
                outHeight = screenBottom - outTop;
            }
        }
    }
}
