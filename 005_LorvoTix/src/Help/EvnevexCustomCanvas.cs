using GarvoRo;
using jaltatro.Entity.Com;
using jaltatro.Help.Upload;
using LorvoTix.Entity.Room;
using LorvoTix.Service;
using log4net;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace LorvoTix.Help
{
    /// <summary>
    /// 盖在课件页上的画板窗口，每页一个画布
    /// </summary>
    public class EvnevexCustomCanvas : Window
    {
        private ILog logger = LogManager.GetLogger("EvnevexCustomCanvas");

        /// <summary>
        /// 当前画布
        /// </summary>
        public CustomCanvas canvas;

        /// <summary>
        /// 画布容器
        /// </summary>
        public ScrollViewer srcCav;

        /// <summary>
        /// 当前画布所属课件（index为页）
        /// </summary>
        public CourseRes lastTimeRes;

        /// <summary>
        /// 画面已变，下一帧推关键帧
        /// </summary>
        public event Action OnForeKeyFrame;

        public EvnevexCustomCanvas()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ShowInTaskbar = false;
            Background = Brushes.Transparent;
            srcCav = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                VerticalScrollBarVisibility = ScrollBarVisibility.Hidden
            };
            Content = srcCav;
            NewEvnevexCustomCanvas();
        }

        /// <summary>
        /// 换一块新画布
        /// </summary>
        public void NewEvnevexCustomCanvas()
        {
            canvas = new CustomCanvas { Background = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255)) };
            srcCav.Content = canvas;
        }

        /// <summary>
        /// 换到已有画布，为空时换新画布
        /// </summary>
        public void SetEvnevexCustomCanvas(CustomCanvas customCanvas, ScaleTransform scale, RotateTransform rotate)
        {
            if (customCanvas == null)
            {
                NewEvnevexCustomCanvas();
            }
            else
            {
                canvas = customCanvas;
                srcCav.Content = canvas;
            }
            canvas.LayoutTransform = scale;
            srcCav.LayoutTransform = rotate;
            SetForeKeyFrame();
        }

        /// <summary>
        /// 移走当前画布（没有课件页时）
        /// </summary>
        public void RemoveCanvas()
        {
            srcCav.Content = null;
            lastTimeRes = null;
            SetForeKeyFrame();
        }

        public void SetForeKeyFrame()
        {
            OnForeKeyFrame?.Invoke();
        }

        /// <summary>
        /// 把当前画布存为文件，上传并登记为课件该页的画板
        /// </summary>
        public void SaveCanvasToFile()
        {
            try
            {
                CourseRes res = lastTimeRes;
                if (canvas == null || res == null || res.id == 0 || canvas.Children.Count == 0)
                    return;
                string dir = Path.Combine(App.TEMP_PATH ?? Path.GetTempPath(), "canvas", res.id.ToString());
                Directory.CreateDirectory(dir);
                string file = Path.Combine(dir, res.index + ".xaml");
                File.WriteAllText(file, XamlWriter.Save(canvas));
                int page = res.index;
                Task.Run(async () =>
                {
                    UploadFileEntity upload = HttpUploadDown.UploadFile(App.serverUrl, App.appKey, App.partnerId, file, App.roomId, App.AppParams.JoinCode);
                    if (upload == null || upload.code != 1)
                    {
                        logger.Error("上传画板失败：" + file);
                        return;
                    }
                    var result = await new RoomService().AddResCanvas(upload.data, page, res.id);
                    if (result == null || result.code != 1)
                        logger.Error("添加课件画板失败：" + file);
                });
            }
            catch (Exception ex)
            {
                logger.Error("SaveCanvasToFile:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 把画板文件读进当前画布
        /// </summary>
        public void ReadFileToCanvas(string path)
        {
            try
            {
                Canvas saved = XamlReader.Parse(File.ReadAllText(path)) as Canvas;
                if (saved == null)
                    return;
                while (saved.Children.Count > 0)
                {
                    UIElement child = saved.Children[0];
                    saved.Children.RemoveAt(0);
                    canvas.Children.Add(child);
                }
                SetForeKeyFrame();
            }
            catch (Exception ex)
            {
                logger.Error("ReadFileToCanvas:" + ex.Message, ex);
            }
        }
    }
}
