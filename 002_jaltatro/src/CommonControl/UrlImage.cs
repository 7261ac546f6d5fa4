using jaltatro.Common;
using log4net;
using System;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace jaltatro.CommonControl
{
    /// <summary>
    /// 按地址显示图片：网络图片先下载到 Const.PHOTOCACHE_DIR（已缓存则直接用），本地路径直接显示。
    /// 图片设置完成后按图片像素大小设定 Width/Height 并触发 OnImageSetCompleted，失败触发 OnImageSetError。
    /// </summary>
    public class UrlImage : Image
    {
        private static ILog logger = LogManager.GetLogger("UrlImage");
        /// <summary>
        /// One client shared by every instance for all downloads.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// 本地文件路径，如 C:\a.png 或 \\server\a.png
        /// </summary>
        public static readonly Regex LocalFilePathReg = new Regex(@"^([a-zA-Z]:\\|\\\\|file:///)");

        public delegate void OnImageSetCompletedHandler(UrlImage urlImage);
        public delegate void OnImageSetErrorHandler();
        public event OnImageSetCompletedHandler OnImageSetCompleted;
        public event OnImageSetErrorHandler OnImageSetError;

        public static readonly DependencyProperty UrlProperty =
            DependencyProperty.Register("Url", typeof(string), typeof(UrlImage), new PropertyMetadata(null, (d, e) => ((UrlImage)d).LoadUrl((string)e.NewValue)));

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        /// <summary>
        /// 图片在本地的文件
        /// </summary>
        public string LocalFilePath { get; private set; }

        /// <summary>
        /// Stays true after the first self-sizing, so later images also resize the control even
        /// though Width is no longer NaN.
        /// </summary>
        private bool sizedBySelf;

        /// <summary>
        /// 缓存文件名：地址的MD5加原扩展名
        /// </summary>
        public static string CreateFileNameFromUri(Uri uri)
        {
            string path = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
            return jaltatro.Common.Md5.MD5.GetMd5String(uri.OriginalString) + Path.GetExtension(path);
        }

        private void LoadUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                LocalFilePath = null;
                Source = null;
                return;
            }
            if (LocalFilePathReg.IsMatch(url))
            {
                SetLocalFile(url);
                return;
            }
            Task.Run(async () =>
            {
                try
                {
                    string file = Const.PHOTOCACHE_DIR + CreateFileNameFromUri(new Uri(url, UriKind.RelativeOrAbsolute));
                    if (!File.Exists(file))
                    {
                        Directory.CreateDirectory(Const.PHOTOCACHE_DIR);
                        byte[] data = await client.GetByteArrayAsync(url);
                        File.WriteAllBytes(file, data);
                    }
                    await Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Skips a finished download whose address is no longer the current Url, so
                        // an older image cannot replace a newer one.
                        if (url == Url) SetLocalFile(file);
                    }));
                }
                catch (Exception ex)
                {
                    logger.Error("UrlImage download Error:" + url + ", " + ex.Message);
                    // This handler runs on the pool thread, not on the dispatcher.
                    OnImageSetError?.Invoke();
                }
            });
        }

        private void SetLocalFile(string file)
        {
            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the whole file during EndInit, so a bad file throws here and the
                // file is not held open afterwards.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(file, UriKind.RelativeOrAbsolute);
                bitmap.EndInit();
                LocalFilePath = file;
                Source = bitmap;
                // 未指定大小时按图片像素大小显示
                if (sizedBySelf || (double.IsNaN(Width) && double.IsNaN(Height)))
                {
                    sizedBySelf = true;
                    // MaxWidth and MaxHeight default to infinity, so the pixel size is used; an
                    // 800x600 bitmap with MaxWidth 500 becomes 500 by 600.
                    Width = Math.Min(bitmap.PixelWidth, MaxWidth);
                    Height = Math.Min(bitmap.PixelHeight, MaxHeight);
                }
                OnImageSetCompleted?.Invoke(this);
            }
            catch (Exception ex)
            {
                logger.Error("UrlImage Error:" + file + ", " + ex.Message);
                OnImageSetError?.Invoke();
            }
        }
    }
}
