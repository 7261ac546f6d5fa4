/*
 * A WPF user control that shows one image per course resource file and keeps, for each file, a
 * record of its image, fitted size, zoom range and rotation, while driving a separate drawing
 * canvas in step with it. OpenFile is the entry point: it reuses a stored record through
 * ChangeCanvas or, through AddImage and AddCanvas, saves and resets the drawing canvas, loads
 * saved drawings and builds a new record. Zoom from the slider, Ctrl with keypad plus or minus,
 * and the magnify and reduce buttons all ends in ZoomHandle, which resizes the image and scales
 * the drawing canvas by the same factor. Rotation buttons rotate both views and then refit the
 * image after a short delay, and a left-button drag scrolls srcImg. currCanvas and drawWindow are
 * shared by every handler, and the rotation and keyboard handlers read them without a null check,
 * so OpenFile must have succeeded first.
 */
using LorvoTix.CourseSub;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LorvoTix.Entity.Room;
using jaltatro.CommonWindow;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using LorvoTix.Help;

namespace LorvoTix.CourseSub
{
    /// <summary>
    /// Img.xaml 的交互逻辑
    /// </summary>
    public partial class IMG : UserControl
    {
        /// <summary>
        /// Each catch block in this control logs through this logger, with the exception message
        /// only.
        /// </summary>
        ILog logger = LogManager.GetLogger(nameof(IMG));

        /// <summary>
        /// Raised only by the magnify and reduce buttons, carrying the new level 2 or 1.
        /// </summary>
        public event TImgChangSize ImgChangeSize;
        public delegate void TImgChangSize(int size);

        /// <summary>
        /// 重写图片大小改变属性，用来观察变量放大缩小
        /// </summary>
        public int IsImgShowSizeChange
        {
            // Whole-number zoom level, truncated from currCanvas.Size where it is copied, so a
            // size of 1.5 reads as 1.
            get { return (int)GetValue(IsImgShowSizeChangeProperty); }
            set { SetValue(IsImgShowSizeChangeProperty, value); }
        }
        /// <summary>
        ///  实现并注册依赖属性
        /// </summary>
        public static readonly DependencyProperty IsImgShowSizeChangeProperty
            = DependencyProperty.Register(nameof(IsImgShowSizeChange),
                                          typeof(int),
                                          typeof(IMG),
                                          new FrameworkPropertyMetadata(1,
                                                                        FrameworkPropertyMetadataOptions.AffectsArrange,
                                                                        IsImgShowSizeChanged));
        /// <summary>
        /// The change callback is empty, so a change only triggers the arrange pass requested by
        /// AffectsArrange and notifies bindings.
        /// </summary>
        private static void IsImgShowSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) { }

        /// <summary>
        /// Set by OpenFile and AddImage; AddCanvas, ZoomHandle and the rotation handlers write its
        /// canvas size and transforms.
        /// </summary>
        LorvoTix.Help.EvnevexCustomCanvas drawWindow; // 画布内容

        /// <summary>
        /// 当前文件对应画布集合
        /// </summary>
        public List<jaltatro.Entity.ImgCanvasEntity> ImgCanvasList = new List<jaltatro.Entity.ImgCanvasEntity>();

        /// <summary>
        /// 画布对象
        /// </summary>
        public jaltatro.Entity.ImgCanvasEntity currCanvas;

        public IMG() => InitializeComponent();

        /// <summary>
        /// 添加画布
        /// </summary>
        /// <param name="res"></param>
        /// <param name="dw"></param>
        private bool AddImage(CourseRes res, LorvoTix.Help.EvnevexCustomCanvas dw)
        {
            // Any exception here is logged and turned into a false result, which OpenFile returns
            // as is.
            try
            {
                // Saving before NewEvnevexCustomCanvas keeps the previous file's drawing from
                // being lost when the canvas is reset.
                dw.SaveCanvasToFile();
                dw.NewEvnevexCustomCanvas();

                // 关闭滚动视图和画布操作面典旋转
                dw.canvas.LayoutTransform = null;
                // Clearing these transforms stops the previous file's rotation and scale from
                // carrying over to the new image.
                dw.srcCav.LayoutTransform = null;
                srcImg.LayoutTransform = null;

                // Has to be assigned before AddCanvas, which stores drawWindow.canvas in the new
                // record and sets its size.
                drawWindow = dw;

                // 从文件中读取canvas内容
                if (res.liveRoomDrawingBoardVo != null && res.liveRoomDrawingBoardVo.Count > 0)
                {
                    // Only the first saved drawing entry is downloaded; an empty returned path
                    // leaves the new canvas blank.
                    string picPath = jaltatro.Help.Upload.HttpUploadDown.DownLoadFile(App.serverUrl, App.roomId, res.liveRoomDrawingBoardVo[0].path, "/canvas/");
                    if (!String.IsNullOrEmpty(picPath))
                    {
                        dw.ReadFileToCanvas(picPath);
                    }
                }

                // 创建当前文件对应画布
                if (!AddCanvas(res.address)) return false;

                // 获取最近一次图片索引位置
                res.index = 0;
                // The resource is recorded with index 0 as the last one shown on the drawing
                // window.
                dw.lastTimeRes = res;
                return true;
            }
            catch (Exception e)
            {
                logger.Error("AddImage:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// 打开当前文件画布，若画布存在则进行保存
        /// </summary>
        /// <param name="res"></param>
        /// <returns></returns>
        public bool OpenFile(CourseRes res, LorvoTix.Help.EvnevexCustomCanvas dw)
        {
            // Exceptions are logged and reported as false, as in AddImage.
            try
            {
                // A record matches only when both the path and the file's last write time string
                // agree, so a file changed on disk since it was opened gets a new record, and the
                // older record stays in the list.
                int index = ImgCanvasList.FindIndex(x => x.FilePath == res.address && x.FileUpdateTime == new FileInfo(res.address).LastWriteTime.ToString());
                if (index > -1)
                {
                    // 保存最近操作画布
                    dw.SaveCanvasToFile();

                    // 切换画布
                    ChangeCanvas(index);

                    drawWindow = dw;

                    res.index = 0;
                    dw.lastTimeRes = res;

                    // The stored canvas object, scale and rotation are put back into the drawing
                    // window, then sized to the fitted size saved when the record was made.
                    dw.SetEvnevexCustomCanvas(currCanvas.CustomCanvas, currCanvas.scale, currCanvas.rotate);
                    dw.canvas.Width = currCanvas.WinWidth;
                    dw.canvas.Height = currCanvas.WinHeight;

                    return true;
                }
                else
                {
                    // No matching record, so a fresh canvas and record are built.
                    return AddImage(res, dw);
                }
            }
            catch (Exception e)
            {
                logger.Error("OpenFile:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// 转换下一个画布
        /// </summary>
        /// <param name="index"></param>
        private bool ChangeCanvas(int index)
        {
            // 获取次画布对象
            currCanvas = ImgCanvasList[index];

            // 加载次画布图片
            img.Source = currCanvas.ImageSource;

            // 设置次画布缩放级别
            double size = currCanvas.Size;
            // Setting the slider value raises sliderSize_ValueChanged, which runs ZoomHandle
            // unless zoomSyncing is set.
            sliderSize.Value = size;

            // 发送次级按钮状态
            IsImgShowSizeChange = (int)size;

            // 进行画布缩放
            sliderSize.Maximum = currCanvas.MaxSize;
            sliderSize.Minimum = currCanvas.MinSize;
            // Set again after the range changes, because the slider holds its value inside the
            // previous record's Minimum and Maximum and the first assignment may have been
            // clamped.
            sliderSize.Value = size;
            // Displayed size is the fitted size times the zoom, e.g. 800×600 at zoom 1.5 gives
            // 1200×900.
            img.Width = currCanvas.WinWidth * currCanvas.Size;
            img.Height = currCanvas.WinHeight * currCanvas.Size;

            // 设置当前画布方向
            srcImg.LayoutTransform = currCanvas.rotate;

            // 发送消息至放映窗口，添加新画布
            if (!0.Equals(Common.WinMessageHelper.SendMessage())) { logger.Error("添加新画板消息发送失败！"); }

            // Always true; failures surface only as exceptions caught by the callers.
            return true;
        }

        /// <summary>
        /// 创建新的文件对应画布
        /// </summary>
        private bool AddCanvas(string filePath)
        {
            // Only jpg, png and bmp are accepted; a null file type passes this check and loading
            // continues.
            string filetype = jaltatro.Common.FileType.GetFileType(filePath);
            if (!(filetype == "jpg" || filetype == "png" || filetype == "bmp") && filetype != null)
            {
                EvnevexMessageBox.ShowDialog("未能加载图片", "错误", MessageBoxButton.OK, Window.GetWindow(this));
                return false;
            }

            // 创建新的画布对象
            currCanvas = new jaltatro.Entity.ImgCanvasEntity();

            // 处理画布标志属性
            currCanvas.FileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
            // Stored as a string in the same format OpenFile builds, so the two compare equal
            // while the file is unchanged.
            currCanvas.FileUpdateTime = new FileInfo(filePath).LastWriteTime.ToString();
            currCanvas.FilePath = filePath;

            // 处理画布图片Source
            BitmapImage src = new BitmapImage(new Uri(filePath, UriKind.RelativeOrAbsolute));
            // The bitmap is loaded straight from the file path, and its pixel size is kept as the
            // record's natural size.
            currCanvas.ImageSource = src;
            currCanvas.Width = src.PixelWidth;
            currCanvas.Height = src.PixelHeight;

            // 处理画板实体对象
            currCanvas.CustomCanvas = drawWindow.canvas;

            // 初始化加载图片
            img.Source = currCanvas.ImageSource;

            // 本次图片显示角度和缩放
            currCanvas.Angle = 0;
            // A new record starts at zoom 1 with a range of 1 to 2.
            currCanvas.Size = 1;
            IsImgShowSizeChange = (int)currCanvas.Size;
            currCanvas.MaxSize = 2;
            currCanvas.MinSize = 1;
            sliderSize.Value = currCanvas.Size;
            sliderSize.Maximum = currCanvas.MaxSize;
            sliderSize.Minimum = currCanvas.MinSize;

            // 图片按容器大小适应
            RefreshSize(img.Source as BitmapImage, gdImg, img);

            // 保存图片大小
            currCanvas.WinWidth = img.Width;
            // WinWidth and WinHeight keep the fitted size at zoom 1; ChangeCanvas and ZoomHandle
            // multiply them by Size.
            currCanvas.WinHeight = img.Height;

            // 初始化操作棉板大小
            drawWindow.canvas.Width = currCanvas.WinWidth;
            drawWindow.canvas.Height = currCanvas.WinHeight;

            // 保存至集合
            ImgCanvasList.Add(currCanvas);

            // Returns false only for an unsupported file type.
            return true;
        }

        /// <summary>
        /// 图片初始化大小以适应容器
        /// </summary>
        /// <param name="s"></param>
        /// <param name="el"></param>
        /// <param name="i"></param>
        private void RefreshSize(BitmapImage s, FrameworkElement el, FrameworkElement i)
        {
            // Fits the bitmap into the container while keeping its aspect ratio: an image smaller
            // than the container on both axes keeps its natural size, otherwise both sides are
            // divided by the larger overflow ratio. Example: 2000×1000 in a 1000×800 container
            // gives ratios 2 and 1.25, zoom 2, result 1000×500. A container with zero ActualWidth
            // gives an infinite ratio and a zero-sized result.
            double sWidth = s.PixelWidth;
            double sHeight = s.PixelHeight;
            if (sWidth < el.ActualWidth && sHeight < el.ActualHeight)
            {
                i.Width = sWidth;
                i.Height = sHeight;
            }
            else
            {
                double zoomWidth = sWidth / el.ActualWidth;
                double zoomHeight = sHeight / el.ActualHeight;

                double zoom = 1;
                if (zoomWidth >= zoomHeight)
                {
                    zoom = zoomWidth;
                }
                if (zoomWidth < zoomHeight)
                {
                    zoom = zoomHeight;
                }
                i.Width = sWidth / zoom;
                i.Height = sHeight / zoom;
            }
            // Writes the resulting size to the console only.
            Console.WriteLine(i.Width + "," + i.Height);
        }

        /// <summary>
        /// Drag state shared by the three mouse handlers: whether the left button is down and the
        /// last pointer position relative to the control.
        /// </summary>
        bool mouseDown = false;
        Point mouseXY;

        /// <summary>
        /// 图片拖拽
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void srcImg_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves only pan while the left button is held, as set by the down handler.
            var cc = sender as ContentControl;
            if (cc == null) return;
            if (mouseDown)
            {
                Domousemove(cc, e);
            }
        }

        /// <summary>
        /// 左键按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void srcImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var cc = sender as ContentControl;
            if (cc == null) return;
            // Capturing the mouse keeps move and up events arriving after the pointer leaves the
            // control.
            cc.CaptureMouse();
            mouseDown = true;
            cc.Cursor = Cursors.Hand;
            // The anchor point against which the first move is measured.
            mouseXY = e.GetPosition(cc);
        }

        /// <summary>
        /// 左键抬起
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void srcImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var cc = sender as ContentControl;
            if (cc == null) return;
            cc.ReleaseMouseCapture();
            cc.Cursor = Cursors.Arrow;
            // Ends dragging, so later moves are ignored until the next press.
            mouseDown = false;
        }

        /// <summary>
        /// 处理图片拖拽逻辑
        /// </summary>
        /// <param name="img"></param>
        /// <param name="e"></param>
        private void Domousemove(ContentControl img, MouseEventArgs e)
        {
            // Stops panning if the button was released without an up event reaching this control.
            if (e.LeftButton != MouseButtonState.Pressed) return;
            var mousePositon = e.GetPosition(img);
            // Scrolling by the negative delta makes the content follow the pointer: dragging 10 px
            // right lowers the horizontal offset by 10.
            var distanceX = mousePositon.X - mouseXY.X;
            var distanceY = mousePositon.Y - mouseXY.Y;

            srcImg.ScrollToHorizontalOffset(-distanceX + srcImg.HorizontalOffset);
            srcImg.ScrollToVerticalOffset(-distanceY + srcImg.VerticalOffset);
            // Moving the anchor makes each move scroll only by the distance since the previous
            // one.
            mouseXY = mousePositon;
        }

        /// <summary>
        /// 左旋转图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLeftRotation_Click(object sender, RoutedEventArgs e)
        {
            // 处理图片显示角度
            currCanvas.Angle = currCanvas.Angle - 90;
            // The angle keeps accumulating (-90, -180, -270, -360 …); one transform object is
            // given to both the image viewer and the drawing viewer so they stay aligned.
            currCanvas.rotate = new System.Windows.Media.RotateTransform(currCanvas.Angle);
            srcImg.LayoutTransform = currCanvas.rotate;

            drawWindow.srcCav.LayoutTransform = currCanvas.rotate;

            Task.Run(() =>
            {
                // The refit waits 30 ms on a worker thread and then runs on the UI thread, so the
                // container size read by RefreshSize has had a chance to update after the
                // rotation.
                Thread.Sleep(30);
                Dispatcher.Invoke(() =>
                {
                    // 图片切换后适应容器
                    RefreshSize(img.Source as BitmapImage, srcImg, img);

                    // 根据适应后的大小，进行缩放操作
                    currCanvas.scale = new ScaleTransform();
                    // Scale is the refitted width over the base width; e.g. a base of 1000×500
                    // refitted to 500×250 gives 0.5 on both axes.
                    currCanvas.scale.ScaleX = img.Width / currCanvas.WinWidth;
                    currCanvas.scale.ScaleY = img.Height / currCanvas.WinHeight;
                    drawWindow.canvas.LayoutTransform = currCanvas.scale;

                    // 设置缩放并更新UI
                    currCanvas.Size = img.Width / currCanvas.WinWidth;
                    // After rotation the zoom range becomes the refitted size up to twice that,
                    // replacing the initial 1 to 2.
                    currCanvas.MaxSize = currCanvas.Size * 2;
                    currCanvas.MinSize = currCanvas.Size;
                    sliderSize.Minimum = currCanvas.MinSize;
                    sliderSize.Maximum = currCanvas.MaxSize;
                    sliderSize.Value = currCanvas.Size;

                    // Every scale change ends with a SetForeKeyFrame call on the drawing window.
                    drawWindow.SetForeKeyFrame();
                });
            });
        }

        /// <summary>
        /// 右旋转图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRightRotation_Click(object sender, RoutedEventArgs e)
        {
            // 处理图片显示角度
            currCanvas.Angle = currCanvas.Angle + 90;
            // Same angle handling as the left rotation, but in the other direction.
            currCanvas.rotate = new RotateTransform(currCanvas.Angle);
            srcImg.LayoutTransform = currCanvas.rotate;

            drawWindow.srcCav.LayoutTransform = currCanvas.rotate;


            // This handler also resets the zoom to 1 first; the slider change runs ZoomHandle at
            // zoom 1 before the delayed refit.
            currCanvas.Size = 1;
            sliderSize.Value = currCanvas.Size;

            Task.Run(() =>
            {
                Thread.Sleep(30);
                Dispatcher.Invoke(() =>
                {
                    // 图片切换后适应容器
                    RefreshSize(img.Source as BitmapImage, srcImg, img);

                    // 根据适应后的大小，进行缩放操作
                    currCanvas.scale = new ScaleTransform();
                    // Same refit and rescale as the left rotation.
                    currCanvas.scale.ScaleX = img.Width / currCanvas.WinWidth;
                    currCanvas.scale.ScaleY = img.Height / currCanvas.WinHeight;
                    drawWindow.canvas.LayoutTransform = currCanvas.scale;

                    // 设置缩放并更新UI
                    currCanvas.Size = img.Width / currCanvas.WinWidth;
                    currCanvas.MaxSize = currCanvas.Size * 2;
                    currCanvas.MinSize = currCanvas.Size;

                    sliderSize.Minimum = currCanvas.MinSize;
                    sliderSize.Maximum = currCanvas.MaxSize;
                    sliderSize.Value = currCanvas.Size;

                    drawWindow.SetForeKeyFrame();
                });
            });
        }

        /// <summary>
        /// 改变画布大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sliderSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // The null check covers slider events raised before any file is opened.
                if (currCanvas != null)
                {
                    currCanvas.Size = e.NewValue;

                    // When SyncSlider is writing the value from code, ZoomHandle is not
                    // re-entered; without the flag ZoomHandle would call itself through SyncSlider
                    // and this handler.
                    if (!zoomSyncing) ZoomHandle();
                }
            }
            catch (Exception msg)
            {
                logger.Error("sliderSize_ValueChanged:" + msg.Message);
            }
        }

        /// <summary>
        /// 缩放处理
        /// </summary>
        private void ZoomHandle()
        {
            // 更新UI
            SyncSlider();

            // A new uniform scale equal to Size is made on each call; the image is resized through
            // Width and Height, while the drawing canvas gets a layout transform, so both end at
            // WinWidth × Size.
            currCanvas.scale = new ScaleTransform();
            currCanvas.scale.ScaleX = currCanvas.Size;
            currCanvas.scale.ScaleY = currCanvas.Size;

            // 图片
            img.Width = currCanvas.WinWidth * currCanvas.Size;
            img.Height = currCanvas.WinHeight * currCanvas.Size;
            // 画版
            drawWindow.canvas.LayoutTransform = currCanvas.scale;
            // 保存关键帧
            drawWindow.SetForeKeyFrame();
        }

        /// <summary>
        /// True only while SyncSlider is setting the slider value.
        /// </summary>
        private bool zoomSyncing;

        /// <summary>
        /// 同步滑块值
        /// </summary>
        private void SyncSlider()
        {
            zoomSyncing = true;
            // The finally block clears the flag even if setting the value throws.
            try { sliderSize.Value = currCanvas.Size; }
            finally { zoomSyncing = false; }
        }

        /// <summary>
        /// 删除图片对应画布
        /// </summary>
        /// <param name="delFilePath"></param>
        /// <returns></returns>
        public bool Remove(string delFilePath)
        {
            try
            {
                // FindLast removes only the newest record for the path when a changed file has
                // left several; with no match the item is null, nothing is removed, and the method
                // still returns true.
                jaltatro.Entity.ImgCanvasEntity item = ImgCanvasList.FindLast(delegate (jaltatro.Entity.ImgCanvasEntity p) { return p.FilePath == delFilePath; });
                ImgCanvasList.Remove(item);
            }
            catch (Exception exp)
            {
                logger.Error("Remove:" + exp.Message);
            }
            return true;
        }

        /// <summary>
        /// 键盘按键处理缩放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IMGUserControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Ctrl with the keypad plus key adds 0.1 to the zoom, clamped to MaxSize.
                if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) ||
                    e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    if (e.KeyboardDevice.IsKeyDown(Key.Add))
                    {
                        currCanvas.Size = currCanvas.Size + 0.1;
                        if (currCanvas.Size > currCanvas.MaxSize)
                        {
                            currCanvas.Size = currCanvas.MaxSize;
                        }
                        SyncSlider();
                        ZoomHandle();
                        return;
                    }
                }
                // Ctrl with the keypad minus key takes 0.1 off, clamped to MinSize.
                if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) ||
                    e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    if (e.KeyboardDevice.IsKeyDown(Key.Subtract))
                    {
                        currCanvas.Size = currCanvas.Size - 0.1;
                        if (currCanvas.Size < currCanvas.MinSize)
                        {
                            currCanvas.Size = currCanvas.MinSize;
                        }
                        SyncSlider();
                        ZoomHandle();
                    }
                }
            }
            catch (Exception exp)
            {
                logger.Error("IMGUserControl_PreviewKeyDown:" + exp.Message);
            }
        }

        /// <summary>
        /// 放大图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMagnify_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when already at level 2 and zoom 2.
            if (IsImgShowSizeChange == 2 && currCanvas != null && currCanvas.Size == 2) return;
            try
            {
                if (currCanvas != null)
                {
                    // Jumps straight to zoom 2, updates the level property, rescales, and only
                    // then notifies listeners.
                    currCanvas.Size = 2;
                    IsImgShowSizeChange = 2;
                    ZoomHandle();
                    ImgChangeSize?.Invoke(IsImgShowSizeChange);
                }
            }
            catch (Exception msg)
            {
                logger.Error("sliderSize_ValueChanged:" + msg.Message);
            }
        }

        /// <summary>
        /// 缩小图片到适应大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReduce_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when already at level 1 and zoom 1.
            if (IsImgShowSizeChange == 1 && currCanvas != null && currCanvas.Size == 1) return;
            try
            {
                if (currCanvas != null)
                {
                    // Returns to zoom 1, the fitted size, and notifies listeners with level 1.
                    currCanvas.Size = 1;
                    IsImgShowSizeChange = 1;
                    ZoomHandle();
                    ImgChangeSize?.Invoke(IsImgShowSizeChange);
                }
            }
            catch (Exception msg)
            {
                logger.Error("sliderSize_ValueChanged:" + msg.Message);
            }
        }
    }
}
