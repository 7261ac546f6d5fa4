using LorvoTix.Help;
using System;
using System.Windows;
using System.Windows.Controls;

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

        private double pencilSize = 1.0d;
        private double graphicalSize = 2.0d;
        private string color = "#FB0407";

        public CanvasToolWindow()
        {
            WindowStyle = WindowStyle.None;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            StackPanel panel = new StackPanel();
            AddButton(panel, "鼠标", () => SelectMouseClick?.Invoke());
            AddButton(panel, "画笔", () => SelectCanPenClick?.Invoke(pencilSize, color));
            AddButton(panel, "直线", () => SelectGraphicalClick?.Invoke(shape.line, color, graphicalSize));
            AddButton(panel, "矩形", () => SelectGraphicalClick?.Invoke(shape.rectangle, color, graphicalSize));
            AddButton(panel, "圆", () => SelectGraphicalClick?.Invoke(shape.round, color, graphicalSize));
            AddButton(panel, "三角形", () => SelectGraphicalClick?.Invoke(shape.triangle, color, graphicalSize));
            AddButton(panel, "橡皮", () => SelectRemoveClick?.Invoke());
            AddButton(panel, "撤销", () => SelectUndoClick?.Invoke());
            AddButton(panel, "清空", () => SelectClearClick?.Invoke());
            Content = panel;
        }

        private static void AddButton(StackPanel panel, string text, Action onClick)
        {
            Button btn = new Button { Content = text, Width = 60, Margin = new Thickness(2) };
            btn.Click += (s, e) => onClick();
            panel.Children.Add(btn);
        }
    }
}
