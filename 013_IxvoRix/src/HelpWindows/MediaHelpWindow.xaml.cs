/*
 * Defines an invisible helper window that takes the first open launcher window as its owner.
 */
using System.Linq;
using System.Windows;

namespace IxvoRix.HelpWindows
{
    /// <summary>
    /// 启动时创建的不可见辅助窗口
    /// </summary>
    public partial class MediaHelpWindow : Window
    {
        public MediaHelpWindow()
        {
            InitializeComponent();
        }

        public void ShowWindow()
        {
            //随启动窗口关闭，隐藏的本窗口不让程序留在后台
            Owner = Application.Current.Windows.OfType<LauncherWindow>().FirstOrDefault();
            // Show then Hide creates the window and its handle without leaving it on screen.
            Show();
            Hide();
        }
    }
}
