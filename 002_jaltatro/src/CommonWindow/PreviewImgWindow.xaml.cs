/*
 * Previews one image in a window that fills the working area of the monitor it opens on. On load,
 * a DPI scale from a native call converts between WPF units and screen pixels for the resize. The
 * image is then set on the dispatcher from a local path, a cached copy of a web address, or the
 * address itself. An unsupported address or a failed load shows a message box and closes the
 * window.
 */
using jaltatro.Common;
using jaltatro.CommonControl;
using log4net;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace jaltatro.CommonWindow
{
    /// <summary>
    /// PreviewImgWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PreviewImgWindow : Window
    {
        public PreviewImgWindow(string ImgSrc)
        {
            InitializeComponent();
            // ImgSrc is only stored here; the Loaded handler does the loading, and img's error
            // event is wired so that a failed image retries with this address.
            imgSrc = ImgSrc;
            img.OnImageSetError += Img_OnImageSetError;
            Loaded += PreviewImgWindow_Loaded;
        }

        /// <summary>
        /// Native helper returning a window's DPI as an integer, where 96 means 100% scaling.
        /// </summary>
        [DllImport("EvnevexApiHelper.dll", EntryPoint = "GetWindowDpi", CharSet = CharSet.Unicode)]
        public extern static int GetWindowDpi(IntPtr hWnd);

        private ILog logger = LogManager.GetLogger("PreviewImgWindow");
        /// <summary>
        /// 缩放比例
        /// </summary>
        private float dpiScale = 1.0f;
        /// <summary>
        /// 计算dpi缩放比例
        /// </summary>
        private void CalcDpiScale()
        {
            // Starts at 96 so that if the native call throws, the scale stays 1.0; at 144 dpi the
            // scale is 144 / 96 = 1.5.
            int dpi = 96;
            try
            {
                dpi = GetWindowDpi(new WindowInteropHelper(this).Handle);
                logger.Debug("PreviewImgWindow dpi=" + dpi);
            }
            catch (Exception ex)
            {
                logger.Error("PreviewImgWindow Error:" + ex.Message + "\n" + ex.StackTrace);
            }
            dpiScale = dpi / 96.0f;
        }

        private void Img_OnImageSetError()
        {
            // Retries on the dispatcher with the original imgSrc, bypassing any cached file; if
            // that also throws, the user is told and the window closes.
            Common.DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
            {
                try
                {
                    img.Source = new BitmapImage(new Uri(imgSrc, UriKind.RelativeOrAbsolute));
                }
                catch (Exception ex)
                {
                    logger.Error("图片预览：图片加载错误时重置Source -- Error：" + ex.Message, ex);
                    EvnevexMessageBox.ShowOk("图片预览加载失败", this, true);
                    Close();
                }
            }));
        }

        private void PreviewImgWindow_Loaded(object sender, RoutedEventArgs e)
        {
            CalcDpiScale();
            // Left, Top and the sizes are in WPF units, so they are multiplied by dpiScale to
            // locate the screen in pixels; for example, Left 100 at scale 1.5 becomes pixel 150.
            System.Windows.Forms.Screen winScreen = System.Windows.Forms.Screen.FromRectangle(new System.Drawing.Rectangle((int)(Left * dpiScale), (int)(Top * dpiScale), (int)(ActualWidth * dpiScale), (int)(ActualHeight * dpiScale)));
            System.Drawing.Rectangle rect = winScreen.WorkingArea;
            // Converts the working area back to WPF units: an area 2880 pixels wide at scale 1.5
            // gives a Width of 1920.
            Left = rect.Left / dpiScale;
            Top = rect.Top / dpiScale;
            Width = rect.Width / dpiScale;
            Height = rect.Height / dpiScale;
            // Queued on the dispatcher, so the image is set after this handler has returned.
            Common.DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
            {
                try
                {
                    if (UrlImage.LocalFilePathReg.IsMatch(imgSrc))
                    {
                        img.Source = new BitmapImage(new Uri(imgSrc, UriKind.RelativeOrAbsolute));
                    }
                    else if (imgSrc.StartsWith("http://") || imgSrc.StartsWith("https://"))
                    {
                        // A web image is first looked up in the photo cache under a name derived
                        // from its URI, and the URL itself is used only when no cached file
                        // exists.
                        string fiName = UrlImage.CreateFileNameFromUri(new Uri(imgSrc, UriKind.RelativeOrAbsolute));
                        string file = Const.PHOTOCACHE_DIR + fiName;
                        if (File.Exists(file))
                        {
                            img.Source = new BitmapImage(new Uri(file, UriKind.RelativeOrAbsolute));
                        }
                        else
                        {
                            img.Source = new BitmapImage(new Uri(imgSrc, UriKind.RelativeOrAbsolute));
                        }
                    }
                    else
                    {
                        logger.Error("图片预览：地址不支持，" + imgSrc);
                        EvnevexMessageBox.ShowOk("图片无法预览！", this, true);
                        Close();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("设置图片预览错误：" + ex.Message, ex);
                    // This message box is owned by Owner, whereas the unsupported-address case
                    // uses the window itself.
                    EvnevexMessageBox.ShowOk("图片预览加载失败", Owner, true);
                    Close();
                }
            }));
        }

        string imgSrc;

        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {

        }

        private void img_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Switches to Uniform once the image reaches the container's size in either dimension,
            // so it is scaled to fit; nothing here switches it back.
            if (img.ActualHeight >= gridImg.ActualHeight || img.ActualWidth >= gridImg.ActualWidth)
            {
                img.Stretch = System.Windows.Media.Stretch.Uniform;
            }
        }
    }
}
