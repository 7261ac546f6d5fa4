/*
 * Shows the closing summary of the device test, marking the speaker, camera and microphone each as
 * found or not found from the static TestHelp flags. It hands the user's choice back to
 * TestHelp.ShowResult through DialogResult and isResult. Finish and back both set DialogResult to
 * true and differ only in isResult; close sets it to false.
 */
using jaltatro.ThemeDictionary;
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace jaltatro.CommonWindow.TestWindow
{
    /// <summary>
    /// TestResultWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TestResultWindow : Window
    {
        private ILog logger = LogManager.GetLogger("TestResultWindow");

        /// <summary>
        /// Read only when DialogResult is true: true finishes the test, false goes back to the
        /// microphone step.
        /// </summary>
        public bool isResult = true;//默认已经完成
        public TestResultWindow(string callName = "教师")
        {
            InitializeComponent();
            // callName is inserted into the advice text through string.Format; TestHelp uses the
            // default value.
            lblInfo.Content = string.Format("如系统仍有问题，请尝试重启空中课堂{0}端、电脑和路由器。", callName);
            this.Loaded += TestResultWindow_Loaded;
        }

        /// <summary>
        /// The flags are read when the window loads, so they reflect what the earlier steps set;
        /// each device shows exactly one of its two panels.
        /// </summary>
        private void TestResultWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (TestHelp.SpkIsUse)
            {
                this.spk.Visibility = Visibility.Visible;
                this.spkno.Visibility = Visibility.Hidden;
            }
            else
            {
                this.spk.Visibility = Visibility.Hidden;
                this.spkno.Visibility = Visibility.Visible;
            }

            if (TestHelp.CamIsUse)
            {
                this.cam.Visibility = Visibility.Visible;
                this.camno.Visibility = Visibility.Hidden;
            }
            else
            {
                this.cam.Visibility = Visibility.Hidden;
                this.camno.Visibility = Visibility.Visible;
            }

            if (TestHelp.MicIsUse)
            {
                this.mic.Visibility = Visibility.Visible;
                this.micno.Visibility = Visibility.Hidden;
            }
            else
            {
                this.mic.Visibility = Visibility.Hidden;
                this.micno.Visibility = Visibility.Visible;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Setting DialogResult on a window opened with ShowDialog closes it; false makes
                // TestHelp end the test.
                this.DialogResult = false;
            }
            catch (Exception ex)
            {
                logger.Error("btnClose_Click:" + ex.Message);
            }
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                // With DialogResult true, isResult false sends TestHelp back to the microphone
                // step.
                isResult = false;
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                logger.Error("btnPrevious_Click:" + ex.Message);
            }
        }

        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                isResult = true;
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                logger.Error("btnFinish_Click:" + ex.Message);
            }
        }

        /// <summary>
        /// Lets the title area drag the window, except when the press started on the close button.
        /// </summary>
        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)// 用来判断是否按下鼠标左键
            {
                if (e.OriginalSource != this.btnClose)
                    DragMove();
            }
        }
    }
}
