/*
 * Renders a WPF visual into a bitmap and turns the result into a WPF cursor. ImageSourceToCursor
 * first puts an image in a rotated, arranged Image element and then passes it to VisualToCursor.
 * The visual is rendered at 96 DPI, encoded to PNG in memory, read back as a System.Drawing bitmap
 * and turned into a native icon handle. BitmapCursor is a SafeHandle that holds the cursor handle
 * made from that icon and destroys the icon when released.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace LorvoTix.ImageHelper
{
    class BitmapCursor : System.Runtime.InteropServices.SafeHandle
    {
        private IntPtr iconHandle;

        /// <summary>
        /// The base constructor registers -1 as the invalid value, and ReleaseHandle resets the
        /// handle to -1, so a released instance reports itself invalid.
        /// </summary>
        public override bool IsInvalid
        {
            get
            {
                return this.handle == new IntPtr(-1);
            }
        }

        [DllImport("user32")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public static System.Windows.Input.Cursor VisualToCursor(System.Windows.Media.Visual fe, System.Windows.Point hotSpot)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                // The size comes from the explicit Width and Height properties, not from the
                // laid-out size, so callers must set both; ImageSourceToCursor does. At 96 DPI a
                // 32 by 32 element gives a 32 by 32 pixel bitmap.
                double height = (double)(fe.GetValue(System.Windows.FrameworkElement.HeightProperty));
                double width = (double)(fe.GetValue(System.Windows.FrameworkElement.WidthProperty));
                System.Windows.Media.Imaging.RenderTargetBitmap source = new System.Windows.Media.Imaging.RenderTargetBitmap((int)width,
                    (int)height, DPI, DPI, System.Windows.Media.PixelFormats.Pbgra32);
                source.Render(fe);

                System.Windows.Media.Imaging.PngBitmapEncoder pbe = new System.Windows.Media.Imaging.PngBitmapEncoder();
                System.Windows.Media.Imaging.BitmapFrame frame = System.Windows.Media.Imaging.BitmapFrame.Create(source);
                pbe.Frames.Add(frame);
                pbe.Save(ms);



                // The encoder leaves the stream at its end, so it is rewound for the Bitmap to
                // read the PNG from the start.
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                System.Drawing.Bitmap icon = new System.Drawing.Bitmap(ms);
                IntPtr ptr = icon.GetHicon();
                icon.Dispose();
                return System.Windows.Interop.CursorInteropHelper.Create(new BitmapCursor(ptr));
            }
        }

        /// <summary>
        /// 图片转化光标，并让图片旋转
        /// </summary>
        /// <param name="imSource"></param>
        /// <param name="angle">旋转角度</param>
        /// <returns></returns>
        public static System.Windows.Input.Cursor ImageSourceToCursor(System.Windows.Media.ImageSource imSource,double angle)
        {
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
            img.Stretch = System.Windows.Media.Stretch.None;
            img.Source = imSource;
            img.Width = imSource.Width;
            img.Height = imSource.Height;

            //让图片旋转
            System.Windows.Media.RotateTransform rotateTransform1 = new System.Windows.Media.RotateTransform();
            // The image rotates about its centre; for a 40 by 20 image that is (20, 10). The
            // bitmap stays Width by Height, so any parts rotated outside that rectangle are not
            // drawn.
            rotateTransform1.CenterX = imSource.Width / 2;
            rotateTransform1.CenterY = imSource.Height / 2;
            rotateTransform1.Angle = angle;
            img.RenderTransform = rotateTransform1;

            img.SnapsToDevicePixels = true;

            // The element is never placed in a window, so it is arranged here at its natural size
            // to give Render an arranged element to draw.
            img.Arrange(new System.Windows.Rect(0, 0, imSource.Width, imSource.Height));

            return VisualToCursor(img, new System.Windows.Point(imSource.Width / 2,imSource.Height / 2));
        }
        protected BitmapCursor(IntPtr iconPtr)
            : base(new IntPtr(-1), true)
        {
            iconHandle = iconPtr;
            System.Windows.Forms.Cursor miCursor = new System.Windows.Forms.Cursor(iconHandle);
            // The SafeHandle's handle is the cursor handle, while iconHandle keeps the icon that
            // ReleaseHandle destroys.
            base.handle = miCursor.Handle;
        }

        protected override bool ReleaseHandle()
        {
            var result = DestroyIcon(iconHandle);
            handle = new IntPtr(-1);
            return result;
        }

        private static int DPI = 96;
    }
}
