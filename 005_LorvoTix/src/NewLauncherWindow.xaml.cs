/*
 * Drives a progress control in the launcher window, either on a timer or by button clicks.
 * StartTimer creates a System.Threading.Timer that ticks every 100 ms. Each tick hands a UI update
 * to the dispatcher, which moves pro1 forward by 0.01. Button clicks add 0.1 to the same shared
 * value, aa. DisTimer disposes the timer and clears the field, so a later StartTimer can create a
 * new one.
 */
using log4net;
using System;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace LorvoTix
{
    /// <summary>
    /// NewLauncherWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NewLauncherWindow : Window
    {
        /// <summary>
        /// Calling ShowCursor with true raises the Win32 cursor display counter; the cursor is
        /// visible while that counter is zero or more.
        /// </summary>
        [DllImportAttribute("user32.dll", CharSet = CharSet.Auto)]
        public static extern int ShowCursor(bool bShow);
        private ILog logger = LogManager.GetLogger("NewLauncherWindow");

        public Timer CheckUsertimer;
        private object locker = new object();
        /// <summary>
        /// The progress value shared by timer ticks and Button_Click; both write it on the UI
        /// thread.
        /// </summary>
        double aa = 0.01;

        public NewLauncherWindow()
        {
            try
            {
                InitializeComponent();
                this.Title = string.Format("空中课堂{0}端", App.AppParams.TeacherName);
                this.Loaded += NewLauncherWindow_Loaded;
                this.MouseDown += MessageBox_MouseDown;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void NewLauncherWindow_Loaded(object sender, RoutedEventArgs e)
        {
            check1.IsCheckStatus = 1;
            GetShowVersion();
        }

        public void StartTimer()
        {
            // Repeated calls reuse the existing timer instead of starting a second one. The first
            // tick fires after 100 ms, then every 100 ms.
            if (CheckUsertimer == null)
            {
                CheckUsertimer = new System.Threading.Timer(
                 new TimerCallback(ConnectTimerInvoker), null, 100, 100);
            }
        }

        public void ConnectTimerInvoker(Object obj)
        {
            lock (locker)
            {
                try
                {
                    // A tick that fires after DisTimer has cleared the field stops here.
                    if (CheckUsertimer == null)
                    {
                        return;
                    }

                    System.Action sa1 = new Action(() =>
                    {
                        this.Dispatcher.Invoke(new Action(() => {

                            // Starting from 0.01, three ticks show 0.01, 0.02 and 0.03, leaving aa
                            // at 0.04.
                            pro1.ProValue = aa;
                            aa += 0.01;
                        }));

                    });
                    // The delegate runs on a thread-pool thread, so the timer callback releases
                    // the lock without waiting for the dispatcher.
                    sa1.BeginInvoke(null, 0);
                }
                catch (Exception ex)
                {
                    logger.Error("CheckUsertimer" + ex.Message, ex);
                }
            }
        }

        public void DisTimer()
        {
            CheckUsertimer?.Dispose();
            CheckUsertimer = null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ShowCursor(true);
        }


        private void GetShowVersion()
        {
            string ss = ConfigurationManager.AppSettings["showversion"];
            if (string.IsNullOrEmpty(ss))
            {
                ss = "V0.0.0.0";
            }
        }

        private void MessageBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove throws unless the left button is down, which is why the state is
                // checked first.
                this.DragMove();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Timer ticks continue from the raised value.
            aa += 0.1;
            pro1.ProValue = aa;
        }
    }
}
