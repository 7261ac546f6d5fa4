/*
 * A borderless transparent window that lies over a courseware page and lets the user draw on the
 * current canvas. Course controls swap canvases in and out, so each page or file keeps its own
 * canvas. Before a switch, SaveCanvasToFile writes the outgoing canvas to XAML and uploads it in
 * the background as the board for lastTimeRes's page, and ReadFileToCanvas merges a saved board
 * back in. The mouse handlers build pen strokes and shapes while a tool is chosen. OnForeKeyFrame
 * is raised after every visible change.
 */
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
using System.Windows.Input;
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

        /// <summary>
        /// A canvas is created here, so canvas is non-null from construction on; RemoveCanvas only
        /// detaches it from the viewer.
        /// </summary>
        public EvnevexCustomCanvas()
        {
            // WPF allows AllowsTransparency only with WindowStyle.None, so the style is set before
            // transparency is turned on.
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
            // Preview events on the window see presses before any stroke or shape inside the
            // canvas handles them.
            PreviewMouseLeftButtonDown += Draw_MouseDown;
            PreviewMouseMove += Draw_MouseMove;
            PreviewMouseLeftButtonUp += Draw_MouseUp;
        }

        /// <summary>
        /// 换一块新画布
        /// </summary>
        public void NewEvnevexCustomCanvas()
        {
            // Callers read canvas right after this call to keep the new instance for their page or
            // file.
            canvas = new CustomCanvas();
            srcCav.Content = canvas;
            SetCanvasBackground();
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
            // Passing null clears any scale or rotation left by the previous canvas; Video and
            // WhiteBoard always pass null for both.
            canvas.LayoutTransform = scale;
            srcCav.LayoutTransform = rotate;
            // A canvas brought back from another page gets the background for the current tool, so
            // it catches or passes clicks correctly.
            SetCanvasBackground();
            SetForeKeyFrame();
        }

        /// <summary>
        /// 移走当前画布（没有课件页时）
        /// </summary>
        public void RemoveCanvas()
        {
            // The canvas field still points to the old canvas. Draw_MouseDown checks that it is
            // the viewer's content, so drawing stops until another canvas is set.
            srcCav.Content = null;
            lastTimeRes = null;
            SetForeKeyFrame();
        }

        /// <summary>
        /// Raised after canvas swaps, removal, loading, undo, clear and every drawing step.
        /// </summary>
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
                // Nothing is written when no course is set (video, or after RemoveCanvas), when
                // the course has no id yet, or when the canvas has no children.
                if (canvas == null || res == null || res.id == 0 || canvas.Children.Count == 0)
                    return;
                string dir = Path.Combine(App.TEMP_PATH ?? Path.GetTempPath(), "canvas", res.id.ToString());
                Directory.CreateDirectory(dir);
                // One file per course and page, overwritten on each save. For example, course 42
                // page 3 goes to canvas/42/3.xaml under the temp path.
                string file = Path.Combine(dir, res.index + ".xaml");
                // Serialization happens here on the UI thread; only the upload and registration
                // run in the background.
                File.WriteAllText(file, XamlWriter.Save(canvas));
                // The page is copied before the task starts because callers such as PDF ShowPage
                // change res.index right after this method returns.
                int page = res.index;
                Task.Run(async () =>
                {
                    // Upload and registration failures are only logged; the caller has already
                    // moved on and is not told.
                    UploadFileEntity upload = HttpUploadDown.UploadFile(App.serverUrl, App.appKey, App.partnerId, file, App.roomId, App.AppParams.JoinCode);
                    if (upload == null || upload.code != 1)
                    {
                        logger.Error("上传画板失败：" + file);
                        return;
                    }
                    // Registers the uploaded file (upload.data) as the board for this page of the
                    // course.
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
                // Anything that does not parse to a Canvas is ignored, and parse or read errors
                // are logged.
                Canvas saved = XamlReader.Parse(File.ReadAllText(path)) as Canvas;
                if (saved == null)
                    return;
                // A WPF element can have only one parent, so each child is detached from the
                // parsed canvas before it is added. The children are appended to what the current
                // canvas already holds rather than replacing it.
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

        #region 画笔、图形、橡皮、撤销、清空

        //当前工具：pen/line/rectangle/circular/triangle/eraser，为空时是鼠标（点击穿透到课件）
        private string drawTool;
        /// <summary>
        /// Red with thickness 2 until a tool call sets a colour or size.
        /// </summary>
        private Brush drawBrush = Brushes.Red;
        private double drawSize = 2;
        /// <summary>
        /// Non-null only between mouse down and mouse up; the move and up handlers treat it as the
        /// "stroke in progress" flag.
        /// </summary>
        private System.Windows.Shapes.Shape drawingShape;
        private Point drawStart;

        /// <summary>
        /// The pencil call takes size then colour, while the shape calls take colour then size.
        /// </summary>
        public void SetSizeAndColorPencil(double size, string color) { SetDrawTool("pen", color, size); }
        public void TLine_Click(string color, double size) { SetDrawTool("line", color, size); }
        public void Rectangle_Click(string color, double size) { SetDrawTool("rectangle", color, size); }
        public void Circular_Click(string color, double size) { SetDrawTool("circular", color, size); }
        public void Triangle_Click(string color, double size) { SetDrawTool("triangle", color, size); }
        /// <summary>
        /// The eraser and mouse calls keep the current colour and size.
        /// </summary>
        public void Remove_Click() { SetDrawTool("eraser", null, drawSize); }
        public void Mouse_Click() { SetDrawTool(null, null, drawSize); }

        public void Undo_Click()
        {
            // Draw_MouseDown and Clear_Click call canvas.SaveState before changing the canvas.
            canvas.BackState();
            SetForeKeyFrame();
        }

        public void Clear_Click()
        {
            canvas.SaveState();
            canvas.Children.Clear();
            SetForeKeyFrame();
        }

        /// <summary>
        /// 智能定位后第一次落笔的提示
        /// </summary>
        public void ShowRelocateTip()
        {
            new jaltatro.Help.ToastHelp(this, 1).ShowToast("information", "已按智能定位的位置落笔");
        }

        private void SetDrawTool(string tool, string color, double size)
        {
            drawTool = tool;
            // A null colour keeps the current brush. Otherwise the text is parsed by
            // ColorConverter, e.g. "Red" or "#FF0000", and unparsable text throws.
            if (color != null)
                drawBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            drawSize = size;
            SetCanvasBackground();
            Cursor = tool == null ? Cursors.Arrow : Cursors.Pen;
        }

        /// <summary>
        /// 选了画图工具时画布底色不透明度为1，接住点击；鼠标时为0，点击穿透到课件
        /// </summary>
        private void SetCanvasBackground()
        {
            // Because the window uses AllowsTransparency, pixels with alpha 0 let clicks through
            // to the course window beneath. Alpha 1 of 255 is practically invisible but keeps the
            // click on this window.
            canvas.Background = new SolidColorBrush(Color.FromArgb((byte)(drawTool == null ? 0 : 1), 255, 255, 255));
        }

        private void Draw_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Does nothing in mouse mode or when the viewer is not showing this canvas, for
            // example after RemoveCanvas.
            if (drawTool == null || canvas == null || srcCav.Content != canvas)
                return;
            drawStart = e.GetPosition(canvas);
            // The state is saved before the eraser check, so an eraser click that hits nothing
            // still records an undo step.
            canvas.SaveState();
            if (drawTool == "eraser")
            {
                // Removes only a direct child under the pointer. A click on empty canvas hits the
                // canvas itself, whose parent is not the canvas, so nothing is removed. The eraser
                // removes one shape per click and does not act on drag.
                if (e.OriginalSource is FrameworkElement fe && fe.Parent == canvas)
                    canvas.Children.Remove(fe);
                SetForeKeyFrame();
                return;
            }
            switch (drawTool)
            {
                case "pen": drawingShape = new System.Windows.Shapes.Polyline { Points = new PointCollection { drawStart } }; break;
                case "line": drawingShape = new System.Windows.Shapes.Line { X1 = drawStart.X, Y1 = drawStart.Y, X2 = drawStart.X, Y2 = drawStart.Y }; break;
                case "rectangle": drawingShape = new System.Windows.Shapes.Rectangle(); break;
                case "circular": drawingShape = new System.Windows.Shapes.Ellipse(); break;
                // "triangle", or any other unmatched tool name, becomes a Polygon whose points are
                // filled in on mouse move.
                default: drawingShape = new System.Windows.Shapes.Polygon(); break;
            }
            drawingShape.Stroke = drawBrush;
            drawingShape.StrokeThickness = drawSize;
            canvas.Children.Add(drawingShape);
            // Capturing the mouse keeps move and up events coming even when the pointer leaves the
            // window. Handled stops the press going further.
            CaptureMouse();
            e.Handled = true;
        }

        private void Draw_MouseMove(object sender, MouseEventArgs e)
        {
            if (drawingShape == null)
                return;
            Point p = e.GetPosition(canvas);
            // Pen strokes add every move position as a new point.
            if (drawingShape is System.Windows.Shapes.Polyline pl)
                pl.Points.Add(p);
            else if (drawingShape is System.Windows.Shapes.Line ln)
            {
                ln.X2 = p.X;
                ln.Y2 = p.Y;
            }
            else if (drawingShape is System.Windows.Shapes.Polygon pg)
                pg.Points = new PointCollection { new Point((drawStart.X + p.X) / 2, drawStart.Y), new Point(p.X, p.Y), new Point(drawStart.X, p.Y) };
            else
            {
                // Rectangles and ellipses use the smaller corner as origin, so dragging left or up
                // works. For example, start (100,100) and pointer (40,160) give left 40, top 100,
                // width 60 and height 60.
                Canvas.SetLeft(drawingShape, Math.Min(drawStart.X, p.X));
                Canvas.SetTop(drawingShape, Math.Min(drawStart.Y, p.Y));
                drawingShape.Width = Math.Abs(p.X - drawStart.X);
                drawingShape.Height = Math.Abs(p.Y - drawStart.Y);
            }
            SetForeKeyFrame();
        }

        private void Draw_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (drawingShape == null)
                return;
            // Ends the stroke so later moves are ignored until the next press.
            drawingShape = null;
            ReleaseMouseCapture();
            SetForeKeyFrame();
        }

        #endregion
    }
}
