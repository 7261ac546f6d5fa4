using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CommonControl
{
    /// <summary>
    /// 启动器进度条：ProValue为0到1的进度，Text为进度条下的提示
    /// </summary>
    public class LauncherProControl : UserControl
    {
        private readonly ProgressBar bar = new ProgressBar { Minimum = 0, Maximum = 1, Height = 6 };
        private readonly TextBlock tbText = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };

        public LauncherProControl()
        {
            var panel = new StackPanel();
            panel.Children.Add(bar);
            panel.Children.Add(tbText);
            Content = panel;
        }

        public double ProValue
        {
            get { return bar.Value; }
            set { bar.Value = value; }
        }

        public string Text
        {
            get { return tbText.Text; }
            set { tbText.Text = value; }
        }
    }
}
