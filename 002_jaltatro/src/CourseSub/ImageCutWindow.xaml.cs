/*
 * Lets the user load a jpg or png into gdImage, place a crop frame (ImageArea) over it and preview
 * the cropped pixels in imgView. A left press inside the frame starts a move, and a press on the
 * R_RightDown handle starts a resize. gdImage_MouseMove applies either one by setting the frame's
 * size and top-left margin. The flags isMovePress and isMaxPress keep that state until the button
 * is released or the frame would cross maxMargin. After every mouse move, release, image selection
 * and frame size change, CutImage maps the frame onto bitmap pixels and rebuilds the preview. OK
 * closes the dialog with true only once a preview exists.
 */
using jaltatro.CommonWindow;
using log4net;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;

namespace jaltatro.CourseSub
{
    /// <summary>
    /// ImageCutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ImageCutWindow : Window
    {
        /// <summary>
        /// 图片文件最大大小
        /// </summary>
        private const long MAX_IMAGE_FILE_SIZE = 1048576L;

        private ILog logger = LogManager.GetLogger("ImageCutWindow");

        /// <summary>
        /// 默认边框厚度
        /// </summary>
        double borderWidth = 1;
        /// <summary>
        /// 原始鼠标点
        /// </summary>
        Point OriginalPoint = new Point(139, 64);
        /// <summary>
        /// 计算后的理论坐标点
        /// </summary>
        Point TheoryPoint = new Point(0, 0);
        /// <summary>
        /// 理论宽度
        /// </summary>
        double TheoryWidth = 240;
        /// <summary>
        /// 理论高度
        /// </summary>
        double TheoryHeight = 180;

        /// <summary>
        /// 控件的基点位置
        /// </summary>
        Point Locate;

        /// <summary>
        /// 裁剪区域的宽度
        /// </summary>
        double rectWidth;
        /// <summary>
        /// 裁剪区域的高度
        /// </summary>
        double rectHeight;
        /// <summary>
        /// 鼠标样式
        /// </summary>
        Cursor mouseCursor = System.Windows.Input.Cursors.Arrow;
        /// <summary>
        /// 鼠标是否按下
        /// </summary>
        private bool isMaxPress;
        /// <summary>
        /// 计算图片的像素最大边距
        /// </summary>
        public double maxMargin;

        /// <summary>
        /// 鼠标是否按下
        /// </summary>
        private bool isMovePress = false;
        /// <summary>
        /// 鼠标按下的坐标
        /// </summary>
        private Point mouseDownPoint;
        /// <summary>
        /// 鼠标按下是裁剪区域的坐标
        /// </summary>
        private Point mouseDownLocate;

        public ImageCutWindow()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(ImageCutWindow_Loaded);
        }

        private void ImageCutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // ActualWidth and ActualHeight are zero before layout, which is why these reads
                // wait for Loaded.
                rectWidth = ImageArea.ActualWidth;
                rectHeight = ImageArea.ActualHeight;

                // Seeds the frame's last known top-left as (139, 64), the same point OriginalPoint
                // starts at, so the first drag moves from there.
                mouseDownLocate.X = 139;
                mouseDownLocate.Y = 53 + 10 + 1;

                Locate = ImageArea.TransformToAncestor(gdImage).Transform(new Point(0, 0));
            }
            catch (Exception ex)
            {
                logger.Error("ImageCutWindow ImageCutWindow_Loaded Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 选择图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelectImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The filter offers only .jpg and .png files.
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Title = "Select Image file...";
                dialog.DefaultExt = ".png";
                dialog.Filter = "Image file (*.jpg;*.png)|*.jpg;*.png";
                dialog.RestoreDirectory = true;

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string filePath = dialog.FileName;
                    // The frame is shown only after an image is set, and the preview is built at
                    // once from the frame's current position.
                    imgOriginal.Source = new BitmapImage(new Uri(filePath));
                    ImageArea.Visibility = Visibility.Visible;
                    CutImage();
                }
            }
            catch (Exception ex)
            {
                logger.Error("ImageCutWindow btnSelectImage_Click Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 控件大小变更时，自动截图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Fires whenever the frame's size changes, including each resize step in
                // gdImage_MouseMove, so the preview follows the frame.
                CutImage();
            }
            catch (Exception ex)
            {
                logger.Error("ImageCutWindow ImageArea_SizeChanged Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 裁剪图片
        /// </summary>
        private void CutImage()
        {
            try
            {
                // Does nothing until an image is loaded. Past this check every path either sets
                // imgView.Source to a new crop or clears it, unless an exception is logged.
                if (imgOriginal.Source != null)
                {
                    //裁剪区域
                    double cutWidth = ImageArea.ActualWidth - 2;
                    // The frame's actual size minus 1 on each side gives the area to crop.
                    double cutHeight = ImageArea.ActualHeight - 2;

                    //图片显示控件的大小
                    double viewWidth = gdImage.ActualWidth;
                    double viewHeight = gdImage.ActualHeight;

                    //原图片
                    BitmapSource bitmap = new FormatConvertedBitmap((BitmapSource)imgOriginal.Source, PixelFormats.Bgr32, null, 0);

                    //计算裁剪区域在图片显示控件中的基点位置
                    Point cutLocate = ImageArea.TransformToAncestor(gdImage).Transform(new Point(0, 0));

                    //截取的宽度
                    int squWidth = (int)(cutWidth * 1 / viewWidth * bitmap.PixelWidth);
                    // This first estimate scales the frame by the view-to-pixel ratio on each
                    // axis, which holds only if the image fills gdImage on both axes.
                    int squHeigth = (int)(cutHeight * 1 / viewHeight * bitmap.PixelHeight);

                    // When the image fills the view's width and leaves space above and below, the
                    // height is recomputed from the width to keep the frame's aspect; the next
                    // check does the mirror case. Example: a 240x180 crop area in a 480x360 view,
                    // over a 1200x600 bitmap rendered at 480x240, gives squWidth 600 and squHeigth
                    // 600 * 180 / 240 = 450.
                    if (imgOriginal.RenderSize.Width == viewWidth)
                    {
                        squHeigth = (int)(squWidth * cutHeight / cutWidth);
                    }

                    if (imgOriginal.RenderSize.Height == viewHeight)
                    {
                        squWidth = (int)(squHeigth * cutWidth / cutHeight);
                    }

                    //截取区域在图片实际像素中的基点坐标
                    int locateMixX = (int)(cutLocate.X * 1 / viewWidth * bitmap.PixelWidth);
                    // Offsets are first scaled the same way; the two checks below then correct the
                    // axis along which the image leaves empty space.
                    int locateMixY = (int)(cutLocate.Y * 1 / viewHeight * bitmap.PixelHeight);

                    // Removes half of the unused view width, which assumes the image is centred,
                    // then scales by the rendered width instead of the view width.
                    if (imgOriginal.RenderSize.Height == viewHeight)
                    {
                        cutLocate.X = cutLocate.X - (viewWidth - imgOriginal.RenderSize.Width) / 2;
                        locateMixX = (int)(cutLocate.X * 1 / imgOriginal.RenderSize.Width * bitmap.PixelWidth);
                    }

                    // Continuing the example, a frame at (120, 90) gives Y = 90 - (360 - 240) / 2
                    // = 30, so locateMixY = 30 / 240 * 600 = 75. locateMixX stays 120 / 480 * 1200
                    // = 300, which makes a 600x450 crop at (300, 75).
                    if (imgOriginal.RenderSize.Width == viewWidth)
                    {
                        cutLocate.Y = cutLocate.Y - (viewHeight - imgOriginal.RenderSize.Height) / 2;
                        locateMixY = (int)(cutLocate.Y * 1 / imgOriginal.RenderSize.Height * bitmap.PixelHeight);
                    }

                    //处理负数
                    if (locateMixX < 0)
                    {
                        // A frame starting left of the image keeps only the part over it: offset
                        // -20 with width 100 becomes offset 0 and width 80.
                        squWidth += locateMixX;
                        locateMixX = 0;
                    }
                    // An offset beyond the bitmap leaves nothing to crop, so the width is zeroed
                    // and the preview is cleared below.
                    if (locateMixX > bitmap.PixelWidth)
                    {
                        locateMixX = bitmap.PixelWidth;
                        squWidth = 0;
                    }

                    if (locateMixY < 0)
                    {
                        squHeigth += locateMixY;
                        locateMixY = 0;
                    }
                    if (locateMixY > bitmap.PixelHeight)
                    {
                        locateMixY = bitmap.PixelHeight;
                        squHeigth = 0;
                    }


                    //超过范围
                    if ((locateMixX + squWidth) > bitmap.PixelWidth)
                    {
                        // Trims the crop so it ends at the bitmap's right edge; the height check
                        // does the same at the bottom.
                        squWidth = bitmap.PixelWidth - locateMixX;
                    }
                    if ((locateMixY + squHeigth) > bitmap.PixelHeight)
                    {
                        squHeigth = bitmap.PixelHeight - locateMixY;
                    }



                    // No pixels remain, so the preview is cleared instead of building an empty
                    // bitmap.
                    if (squWidth <= 0 || squHeigth <= 0)
                    {
                        imgView.Source = null;
                        return;
                    }


                    Int32Rect cropArea = new Int32Rect(locateMixX, locateMixY, squWidth, squHeigth);
                    // The source was converted to Bgr32, so BitsPerPixel is 32 and each row takes
                    // width * 4 bytes, matching the format passed to BitmapSource.Create.
                    int stride = bitmap.Format.BitsPerPixel * cropArea.Width / 8;
                    byte[] data = new byte[cropArea.Height * stride];
                    bitmap.CopyPixels(cropArea, data, stride, 0);

                    //格式有限制，需要事先获取
                    BitmapSource cropImage = BitmapSource.Create(squWidth, squHeigth, 0, 0, PixelFormats.Bgr32, null, data, stride);

                    imgView.Source = cropImage;
                }
            }
            catch (Exception ex)
            {
                logger.Error("ImageCutWindow CutImage Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 鼠标拖动翻转的控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void R_RightDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only sets the flag; the resize itself happens in gdImage_MouseMove until the
                // button is released or the frame would cross maxMargin.
                isMaxPress = true;
            }
            catch (Exception ex)
            {
                logger.Error("ImageCutWindow R_RightDown_MouseLeftButtonDown Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 测算区域
        /// </summary>
        /// <param name="mousePoint">鼠标点</param>
        /// <param name="isRectangle">是否是正方形</param>
        private void CalculatedArea(Point mousePoint, bool isRectangle)
        {
            // Computes the frame size for a resize from the fixed top-left OriginalPoint to the
            // mouse, adding borderWidth. Example: OriginalPoint (139, 64) and mouse (379, 244)
            // give 241x181. A pointer above or left of the origin gives a non-positive size, and
            // then the current frame size is kept.
            try
            {
                this.Cursor = System.Windows.Input.Cursors.SizeNWSE;

                TheoryWidth = mousePoint.X - OriginalPoint.X + borderWidth;
                // isRectangle true makes the height equal the width; the only caller here passes
                // false.
                TheoryHeight = isRectangle ? TheoryWidth : mousePoint.Y - OriginalPoint.Y + borderWidth;
                if (TheoryWidth <= 0 || TheoryHeight <= 0)
                {
                    TheoryWidth = ImageArea.ActualWidth;
                    TheoryHeight = ImageArea.ActualHeight;
                }

                // The frame is placed half a border up and left of OriginalPoint.
                TheoryPoint = new Point(OriginalPoint.X - borderWidth / 2, OriginalPoint.Y - borderWidth / 2);
            }
            catch (Exception ex)
            {
                logger.Error("ImageCutWindow R_RightDown_MouseDown Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 鼠标移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gdImage_MouseMove(object sender, MouseEventArgs e)
        {
            // The hand cursor marks a pointer over the frame; during a resize CalculatedArea
            // replaces it with the diagonal resize cursor.
            try
            {
                //当前鼠标位置
                Point currentPoint = e.GetPosition(gdImage);
                //当前裁剪控件相对于图片显示区域的相对位置
                var cutLocate = ImageArea.TransformToAncestor(gdImage).Transform(new System.Windows.Point(0, 0));
                //鼠标位置是否在裁剪框内
                if (cutLocate.X <= currentPoint.X && currentPoint.X <= (cutLocate.X + ImageArea.ActualWidth) &&
                    cutLocate.Y <= currentPoint.Y && currentPoint.Y <= (cutLocate.Y + ImageArea.ActualHeight))
                {
                    this.Cursor = System.Windows.Input.Cursors.Hand;
                }
                else
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                //放大裁剪框
                if (isMaxPress)
                {
                    CalculatedArea(currentPoint, false);

                    // A resize that would put any edge closer than maxMargin to gdImage's edges
                    // ends the resize instead of applying it. maxMargin is public and defaults to
                    // 0, so by default the limit is gdImage's own bounds.
                    if (TheoryPoint.X + TheoryWidth + maxMargin > gdImage.ActualWidth || TheoryPoint.Y + TheoryHeight + maxMargin > gdImage.ActualHeight ||
                        TheoryPoint.X < maxMargin || TheoryPoint.Y < maxMargin)
                    {
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                        isMaxPress = false;
                        CutImage();
                        return;
                    }
                    // A fixed size with left/top alignment lets the Margin act as absolute
                    // top-left coordinates within gdImage.
                    ImageArea.Width = TheoryWidth;
                    ImageArea.Height = TheoryHeight;

                    ImageArea.SetValue(HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Left);
                    ImageArea.SetValue(VerticalAlignmentProperty, System.Windows.VerticalAlignment.Top);
                    ImageArea.SetValue(MarginProperty, new Thickness(TheoryPoint.X, TheoryPoint.Y, 0, 0));


                    // Keeps the frame's position current so a later move starts from where the
                    // resize left it.
                    mouseDownLocate.X = TheoryPoint.X;
                    mouseDownLocate.Y = TheoryPoint.Y;
                }
                //移动裁剪框
                else if (isMovePress)
                {
                    // Moves by the mouse delta since the previous event; mouseDownPoint is
                    // advanced below, so the deltas do not add up twice.
                    double X = mouseDownLocate.X + (currentPoint.X - mouseDownPoint.X);
                    double Y = mouseDownLocate.Y + (currentPoint.Y - mouseDownPoint.Y);

                    // Uses the same maxMargin bounds as a resize; crossing them ends the drag at
                    // the last valid position.
                    if (X < maxMargin
                        || Y < maxMargin
                        || (X + ImageArea.ActualWidth + maxMargin) > gdImage.ActualWidth
                        || (Y + ImageArea.ActualHeight + maxMargin) > gdImage.ActualHeight)
                    {
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                        isMovePress = false;
                        CutImage();
                        return;
                    }
                    // The size is reapplied from TheoryWidth and TheoryHeight, which hold the last
                    // resize result, or 240x180 before any resize.
                    ImageArea.Width = TheoryWidth;
                    ImageArea.Height = TheoryHeight;
                    Console.WriteLine(TheoryWidth + "," + TheoryHeight);
                    ImageArea.SetValue(HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Left);
                    ImageArea.SetValue(VerticalAlignmentProperty, System.Windows.VerticalAlignment.Top);
                    ImageArea.SetValue(MarginProperty, new Thickness(X, Y, 0, 0));


                    mouseDownLocate.X = X;
                    mouseDownLocate.Y = Y;

                    mouseDownPoint.X = currentPoint.X;
                    mouseDownPoint.Y = currentPoint.Y;

                    // Moving the anchor makes later resizes grow from the frame's new top-left
                    // corner.
                    OriginalPoint.X = X;
                    OriginalPoint.Y = Y;

                }
                // Runs on every mouse move over gdImage, even without a press.
                CutImage();
            }
            catch (Exception ex)
            {
                logger.Error("ImageCutWindow gdImage_MouseMove Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 鼠标按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gdImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press inside the frame at or right of and below R_RightDown's top-left corner is
            // left to R_RightDown_MouseLeftButtonDown. A press elsewhere in the frame starts a
            // move, and a press outside the frame does nothing.
            try
            {
                //当前鼠标点相对于裁剪范围的位置
                Point cp = e.GetPosition(ImageArea);

                //点在裁剪范围内
                if (cp.X >= 0 && cp.Y >= 0 && cp.X <= ImageArea.ActualWidth && cp.Y <= ImageArea.ActualHeight)
                {
                    //当前鼠标点相对于放大按钮的位置
                    Point bp = e.GetPosition(R_RightDown);
                    //点在放大按钮，由放大按钮处理
                    if (bp.X >= 0 && bp.Y >= 0)
                    {
                    }
                    //点在裁剪范围内，完成裁剪范围移动操作
                    else
                    {
                        isMovePress = true;
                        //记录鼠标按下的坐标
                        mouseDownPoint = e.GetPosition(gdImage);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("ImageCutWindow ImageArea_MouseLeftButtonDown Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 鼠标弹起
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gdImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Rebuilds the preview at the final frame position before both drag flags are
                // cleared.
                CutImage();
                //移动后，关闭移动
                isMovePress = false;
                //放大后关闭
                isMaxPress = false;
            }
            catch (Exception ex)
            {
                logger.Error("ImageCutWindow gdImage_MouseLeftButtonUp Error:" + ex.Message, ex);
            }
        }

        private void btnSure_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // imgView.Source is null until a crop succeeds, so OK is refused with a message
                // while no image is loaded or while the frame lies off the image.
                if (imgView.Source == null)
                {
                    EvnevexMessageBox.ShowOk("未选择图片！", this, true);
                    return;
                }

                // Setting DialogResult to true closes a window opened with ShowDialog and returns
                // true to its caller.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                logger.Error("ImageCutWindow btnSure_Click Error:" + ex.Message, ex);
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
            }
            catch (Exception ex)
            {
                logger.Error("ImageCutWindow btnCancel_Click Error:" + ex.Message, ex);
            }
        }
    }
}
