/*
 * A toolbox window that turns button clicks into events for mouse, pen, shapes, eraser, undo and
 * clear, carrying the current colour and size. The last pen or shape chosen is remembered in
 * reselect, so picking a colour or thickness raises that tool's event again with the new values.
 * Mouse and eraser clear reselect; undo and clear leave it as it is.
 */
using LorvoTix.Help;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorvoTix.HelpWindows
{
    /// <summary>
    /// 画板工具箱：鼠标、画笔、图形、橡皮、撤销、清空
    /// </summary>
    public class CanvasToolWindow : Window
    {
        public event Action SelectMouseClick;
        public event Action<double, string> SelectCanPenClick;
        public event Action<shape, string, double> SelectGraphicalClick;
        public event Action SelectRemoveClick;
        public event Action SelectUndoClick;
        public event Action SelectClearClick;

        /// <summary>
        /// Pen and shape sizes start apart (1 and 2), but every size button sets both to the same
        /// value.
        /// </summary>
        private double pencilSize = 1.0d;
        private double graphicalSize = 2.0d;
        private string color = "#FB0407";
        //当前选中的画笔或图形，换颜色、粗细后以新值再选一次
        private Action reselect;

        public CanvasToolWindow()
        {
            WindowStyle = WindowStyle.None;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            StackPanel panel = new StackPanel();
            // Clearing reselect stops later colour or size clicks from switching back to a drawing
            // tool.
            AddButton(panel, "鼠标", () => { reselect = null; SelectMouseClick?.Invoke(); });
            AddButton(panel, "画笔", () => Select(() => SelectCanPenClick?.Invoke(pencilSize, color)));
            AddButton(panel, "直线", () => Select(() => SelectGraphicalClick?.Invoke(shape.line, color, graphicalSize)));
            AddButton(panel, "矩形", () => Select(() => SelectGraphicalClick?.Invoke(shape.rectangle, color, graphicalSize)));
            AddButton(panel, "圆", () => Select(() => SelectGraphicalClick?.Invoke(shape.round, color, graphicalSize)));
            AddButton(panel, "三角形", () => Select(() => SelectGraphicalClick?.Invoke(shape.triangle, color, graphicalSize)));
            AddButton(panel, "橡皮", () => { reselect = null; SelectRemoveClick?.Invoke(); });
            AddButton(panel, "撤销", () => SelectUndoClick?.Invoke());
            AddButton(panel, "清空", () => SelectClearClick?.Invoke());
            //颜色、粗细
            StackPanel colors = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (string c in new[] { "#FB0407", "#000000", "#0070C0", "#00B050" })
            {
                // Example: with the rectangle tool chosen, clicking black sets color to #000000
                // and raises SelectGraphicalClick(rectangle, "#000000", graphicalSize) again.
                Button btn = AddButton(colors, null, () => { color = c; reselect?.Invoke(); });
                // Colour swatches have no text and are shrunk to 12 by 12.
                btn.Width = btn.Height = 12;
                btn.Background = (Brush)new BrushConverter().ConvertFromString(c);
            }
            panel.Children.Add(colors);
            StackPanel sizes = new StackPanel { Orientation = Orientation.Horizontal };
            // Thin, medium and thick map to sizes 1, 2 and 4.
            foreach ((string text, double size) in new[] { ("细", 1d), ("中", 2d), ("粗", 4d) })
            {
                AddButton(sizes, text, () => { pencilSize = graphicalSize = size; reselect?.Invoke(); }).Width = 16;
            }
            panel.Children.Add(sizes);
            Content = panel;
        }

        /// <summary>
        /// Stores the tool before invoking it so later colour or size changes can run it again.
        /// </summary>
        private void Select(Action tool)
        {
            reselect = tool;
            tool();
        }

        /// <summary>
        /// Returns the button so the caller can change its size or background after it is added.
        /// </summary>
        private static Button AddButton(Panel panel, string text, Action onClick)
        {
            Button btn = new Button { Content = text, Width = 60, Margin = new Thickness(2) };
            btn.Click += (s, e) => onClick();
            panel.Children.Add(btn);
            return btn;
        }
    }
}
