/*
 * Shows a prompt while the pen tablet connects. ShowWindow runs MainWindow.HypenConnect on a pool
 * thread and then hides the prompt on the UI thread, unless Cancel has already closed it.
 */
using System.Threading.Tasks;
using System.Windows;

namespace IxvoRix.HelpWindows
{
    /// <summary>
    /// 连接手写板时的提示窗口：打开即连接，连接结束后隐藏；取消时关闭，isClose为true
    /// </summary>
    public partial class SetHypenWindow : Window
    {
        public bool isClose = false;
        public int errType = 0;

        public SetHypenWindow()
        {
            InitializeComponent();
        }

        public void ShowWindow(Window owner)
        {
            Owner = owner;
            Show();
            MainWindow mainWindow = owner as MainWindow;
            Task.Run(() =>
            {
                mainWindow?.HypenConnect();
                // Hide has to go through the dispatcher because this code runs on a pool thread.
                Dispatcher.Invoke(() =>
                {
                    if (!isClose)
                    {
                        Hide();
                    }
                });
            });
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so that the pending worker callback skips Hide on the closed
            // window.
            isClose = true;
            errType = -1;
            (Owner as MainWindow)?.CancelConnect();
            Close();
        }
    }
}
