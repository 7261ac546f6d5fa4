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
            Show();
            Hide();
        }
    }
}
