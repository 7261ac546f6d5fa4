/*
 * Shows a PDF or image chosen by the user, with a transparent ink layer on top for annotations and
 * a small floating tool window for pen, eraser, clear and plain mouse. OpenCourseControl loads the
 * file into the content slot, clears old strokes and shows the tool window. HideCanvasToolWindow
 * turns drawing off and hides the tool window, which is created once and reused.
 */
using LorvoTix.CourseSub;
using log4net;
using Microsoft.Win32;
using MoonPdfLib;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LorvoTix.Views
{
    /// <summary>
    /// 会议模式看课件：打开PDF或图片，上面可以画笔标注
    /// </summary>
    public class MeetingCoursewareControl : UserControl
    {
        private ILog logger = LogManager.GetLogger("MeetingCoursewareControl");

        private ContentControl viewer = new ContentControl();
        /// <summary>
        /// A Transparent brush, unlike a null background, makes the ink layer hit-testable over its
        /// whole area; editing mode None keeps it from drawing until the pen tool is chosen.
        /// </summary>
        private InkCanvas inkCanvas = new InkCanvas { Background = Brushes.Transparent, EditingMode = InkCanvasEditingMode.None };
        private Window canvasToolWindow;

        public MeetingCoursewareControl()
        {
            Grid grid = new Grid();
            grid.Children.Add(viewer);
            // The ink canvas is added after the viewer, so it lies on top of the document in the
            // same grid cell.
            grid.Children.Add(inkCanvas);
            Content = grid;
        }

        /// <summary>
        /// 选择并打开课件，打开成功返回true
        /// </summary>
        public bool OpenCourseControl()
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog { Filter = "课件|*.pdf;*.jpg;*.jpeg;*.png;*.bmp" };
                // ShowDialog returns a nullable bool; any result other than true leaves the
                // current document unchanged and returns false.
                if (dialog.ShowDialog(Window.GetWindow(this)) != true)
                    return false;
                string path = dialog.FileName;
                if (".pdf".Equals(Path.GetExtension(path), StringComparison.OrdinalIgnoreCase))
                {
                    MoonPdfPanel pdfPanel = new MoonPdfPanel();
                    try
                    {
                        // The file is first opened with a null password. Any exception here is
                        // treated as a password-protected PDF, and the password dialog gets the
                        // same panel and path to retry.
                        pdfPanel.OpenFile(path, null);
                    }
                    catch (Exception)
                    {
                        // 加密的PDF：输入密码后再打开
                        PdfPasswordDialog pwdDialog = new PdfPasswordDialog(pdfPanel, path) { Owner = Window.GetWindow(this) };
                        if (pwdDialog.ShowDialog() != true)
                            return false;
                    }
                    // This is reached only if the PDF opened directly or the password dialog
                    // returned true.
                    viewer.Content = pdfPanel;
                }
                else
                {
                    viewer.Content = new Image { Source = new BitmapImage(new Uri(path)) };
                }
                // Strokes from the previous document are cleared so that old annotations do not
                // appear over the new one.
                inkCanvas.Strokes.Clear();
                ShowCanvasToolWindow();
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("OpenCourseControl Error:" + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// 画笔工具：画笔、橡皮、清空、停止标注
        /// </summary>
        private void ShowCanvasToolWindow()
        {
            // The tool window is built only on first use, with its buttons wired to this control's
            // ink canvas and owned by the hosting window.
            if (canvasToolWindow == null)
            {
                StackPanel tools = new StackPanel { Orientation = Orientation.Horizontal };
                AddTool(tools, "画笔", () => inkCanvas.EditingMode = InkCanvasEditingMode.Ink);
                AddTool(tools, "橡皮", () => inkCanvas.EditingMode = InkCanvasEditingMode.EraseByStroke);
                AddTool(tools, "清空", () => inkCanvas.Strokes.Clear());
                AddTool(tools, "鼠标", () => inkCanvas.EditingMode = InkCanvasEditingMode.None);
                canvasToolWindow = new Window
                {
                    Title = "画笔",
                    Content = tools,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    Topmost = true,
                    Owner = Window.GetWindow(this)
                };
            }
            canvasToolWindow.Show();
        }

        private void AddTool(StackPanel tools, string text, Action action)
        {
            Button button = new Button { Content = text, Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
            button.Click += (s, e) => action();
            tools.Children.Add(button);
        }

        /// <summary>
        /// 退出看课件时收起画笔工具
        /// </summary>
        public void HideCanvasToolWindow()
        {
            // Switching to None stops the ink layer from drawing once the tools are gone. The
            // window is hidden rather than closed because a closed WPF window cannot be shown
            // again, and ShowCanvasToolWindow reuses it.
            inkCanvas.EditingMode = InkCanvasEditingMode.None;
            canvasToolWindow?.Hide();
        }
    }
}
