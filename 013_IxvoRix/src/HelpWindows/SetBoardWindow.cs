/*
 * Runs a settings window for a hand-entered X/Y offset, a zoom value and four shrink margins, and
 * switches the shared HyPenAssis state between the "wrap" and "wrapai" change types. ShowWindow
 * saves the current ChangeType in tmpSetType. Closing the window, btnOver and OverSet put that
 * type back, clear isSetting and hide the window instead of destroying it, so the same instance
 * can be shown again. tmpSetx and tmpSety hold the last applied offset text, so unapplied edits
 * can be rolled back. Offsets reach HyPenAssis as integer hundredths through btnUse or btnRest,
 * and btnSave writes them as JSON to App.SETBOARD_PATH.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using HyPenAssis;
using IxvoRix;
using System.Runtime.InteropServices;
using jaltatro.Common;

namespace IxvoRix.HelpWindows
{
    /// <summary>
    /// SetBoardWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SetBoardWindow : System.Windows.Window
    {

        [DllImport("user32", EntryPoint = "GetSystemMetrics")]
        public static extern int GetSystemMetrics(int nIndex);
        /// <summary>
        /// GetSystemMetrics indices 0 and 1 give the primary screen width and height in pixels.
        /// They are read once when the type is initialised.
        /// </summary>
        public static int ScreenWidth = GetSystemMetrics(0);
        public static int ScreenHeight = GetSystemMetrics(1);

        public BoardSetEntity boardSetEntity = new BoardSetEntity();
        /// <summary>
        /// Static, so every instance shares it. It holds the ChangeType captured in ShowWindow and
        /// is restored when the session ends.
        /// </summary>
        public static string tmpSetType = "";
        /// <summary>
        /// This and tmpSety are the rollback points for txtSetX and txtSetY when the hand panel is
        /// left without applying.
        /// </summary>
        public static string tmpSetx = "";
        public static string tmpSety = "";

        log4net.ILog logger = log4net.LogManager.GetLogger("SetBoardWindow");
        public SetBoardWindow()
        {
            InitializeComponent();
            this.Loaded += SetBoardWindow_Loaded;
            this.Closing += new System.ComponentModel.CancelEventHandler(SetBoardWindow_Closing);
        }

        private void SetBoardWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs in Loaded because ActualHeight and ActualWidth are only known after layout. For
            // a screen 1080 pixels high and a window 300 high, Top = 1080 - 80 - 300 - 80 = 620.
            // Left keeps a 40-pixel gap from the right edge.
            this.Top = ScreenHeight - 80 - this.ActualHeight - 80;
            this.Left = ScreenWidth - this.ActualWidth - 40;
        }
        void SetBoardWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A visible btnAi means the hand panel is showing, so unapplied offset edits are
            // discarded.
            if (btnAi.Visibility == Visibility.Visible)
            {
                txtSetX.Text = tmpSetx;
                txtSetY.Text = tmpSety;
            }
            // Same sequence as OverSet: OverSetPoint is called while ChangeType is still "wrapai",
            // before the saved type is restored.
            if (HyPenAssis.HyPenAssis.ChangeType == "wrapai")
            {
                HyPenAssis.HyPenAssis.OverSetPoint();
            }
            HyPenAssis.HyPenAssis.ChangeType = tmpSetType;
            HyPenAssis.HyPenAssis.isSetting = false;
            this.Hide();
            // Cancelling the close after Hide keeps the window alive, because WPF cannot show a
            // window again once it has closed.
            e.Cancel = true;
        }
        private void cbAllSet_Checked(object sender, RoutedEventArgs e)
        {
            // While "all set" is checked, these boxes are filled from txtMinishLeft by its
            // TextChanged handler.
            txtMinishTop.IsEnabled = false;
            txtMinishRight.IsEnabled = false;
            txtMinishBottom.IsEnabled = false;
        }

        private void cbAllSet_Unchecked(object sender, RoutedEventArgs e)
        {
            txtMinishTop.IsEnabled = true;
            txtMinishRight.IsEnabled = true;
            txtMinishBottom.IsEnabled = true;
        }

        private void btnRest_Click(object sender, RoutedEventArgs e)
        {
            // Each Text assignment fires that box's TextChanged handler, which accepts these
            // default values unchanged.
            txtSetX.Text = "0";
            txtSetY.Text = "0";
            tmpSetx = txtSetX.Text;
            tmpSety = txtSetY.Text;
            txtZoom.Text = "100";
            txtMinishLeft.Text = "0";
            txtMinishTop.Text = "0";
            txtMinishRight.Text = "0";
            txtMinishBottom.Text = "0";

            // Offsets are stored as hundredths: "1.5" becomes 150 and "-0.25" becomes -25. The int
            // cast truncates toward zero, so "0.005" becomes 0.
            HyPenAssis.HyPenAssis.OffsetX = (int)(Convert.ToSingle(txtSetX.Text) * 100);
            HyPenAssis.HyPenAssis.OffsetY = (int)(Convert.ToSingle(txtSetY.Text) * 100);
        }

        private void btnUse_Click(object sender, RoutedEventArgs e)
        {
            // Applies the offsets and hides the window directly, not through OverSet, so
            // ChangeType stays "wrap" and isSetting is left as it is.
            HyPenAssis.HyPenAssis.ChangeType = "wrap";
           

            HyPenAssis.HyPenAssis.OffsetX = (int)(Convert.ToSingle(txtSetX.Text) * 100);
            HyPenAssis.HyPenAssis.OffsetY = (int)(Convert.ToSingle(txtSetY.Text) * 100);
            // The rollback points are updated only after the offsets are applied, so they record
            // the applied values.
            tmpSetx = txtSetX.Text;
            tmpSety = txtSetY.Text;
            this.Hide();
            return;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only handX, handY and mode are set here; any other fields keep their current
                // values. A parse or write exception is only logged.
                boardSetEntity.handX = Convert.ToSingle(txtSetX.Text);
                boardSetEntity.handY = Convert.ToSingle(txtSetY.Text);
                boardSetEntity.mode ="hand";
                System.IO.File.WriteAllText(App.SETBOARD_PATH, JsonHelper.ToJson(boardSetEntity));
                System.Windows.MessageBox.Show("手动设置已保存！", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                logger.Error("保存设置错误" + ex.Message, ex);
            }
           
        }
       

        /// <summary>
        /// For "ai", the sign step runs right after Show and the AI panel is displayed. Any other
        /// type saves the current offset text as the rollback point and shows the hand panel.
        /// </summary>
        public void ShowWindow(string type)
        {
            this.Show();
            // Captured before btnSign_Click sets ChangeType to "wrapai", so the type in force
            // before the window opened is the one restored later.
            tmpSetType = HyPenAssis.HyPenAssis.ChangeType;
            if (type=="ai")
            {
                btnSign_Click(null, null);
                gridHandSet.Visibility = Visibility.Hidden;
                gridAiSet.Visibility = Visibility.Visible;
                btnHand.Visibility = Visibility.Visible;
                btnAi.Visibility = Visibility.Hidden;
                return;
            }
            tmpSetx = txtSetX.Text;
            tmpSety = txtSetY.Text;
            gridHandSet.Visibility = Visibility.Visible;
            gridAiSet.Visibility = Visibility.Hidden;
            btnAi.Visibility = Visibility.Visible;
            btnHand.Visibility = Visibility.Hidden;
        }

        private void Offset_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed text containing a character other than a digit, '.' or '-'. It
            // filters characters only, so text such as "--" can still get through to the
            // TextChanged handlers.
            Regex regex = new Regex(@"[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void txtMinishLeft_TextChanged(object sender, TextChangedEventArgs e)
        {
            float minishLeft;
            // Empty, unparsable or negative text becomes "0". That assignment fires this handler
            // again, which finds "0" valid and stops.
            if (((TextBox)sender).Text == "" || !float.TryParse(txtMinishLeft.Text, out minishLeft) || minishLeft < 0)
            {
                txtMinishLeft.Text = "0";
            }
            // Each copied value fires that box's own TextChanged check.
            if (cbAllSet.IsChecked == true)
            {
                txtMinishTop.Text = txtMinishLeft.Text;
                txtMinishRight.Text = txtMinishLeft.Text;
                txtMinishBottom.Text = txtMinishLeft.Text;
            }
        }

        private void txtMinishTop_TextChanged(object sender, TextChangedEventArgs e)
        {
            float minishTop;
            if (((TextBox)sender).Text == "" || !float.TryParse(txtMinishTop.Text, out minishTop) || minishTop < 0)
            {
                txtMinishTop.Text = "0";
            }
        }

        private void txtMinishRight_TextChanged(object sender, TextChangedEventArgs e)
        {
            float minishRight;
            if (((TextBox)sender).Text == "" || !float.TryParse(txtMinishRight.Text, out minishRight) || minishRight < 0)
            {
                txtMinishRight.Text = "0";
            }
        }

        private void txtMinishBottom_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = sender as TextBox;
            float minishBottom;
            // Same rule as the other margins, but the box is taken from sender.
            if (t.Text == "" || !float.TryParse(txtMinishBottom.Text, out minishBottom) || minishBottom < 0)
            {
                t.Text = "0";
            }
        }

        private void txtSetX_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text becomes "0". Unparsable text such as "-" is left alone so a negative
            // number can still be typed. Parsed values are clamped to [-20, 20], so "25" becomes
            // "20" and "-30" becomes "-20".
            if (((TextBox)sender).Text == "")
            {
                txtSetX.Text = "0";
                return;
            }
            float setX;
            if (!float.TryParse(((TextBox)sender).Text, out setX))
            {
                return;
            }
            if (Convert.ToSingle(((TextBox)sender).Text) < -20)
            {
                txtSetX.Text = "-20";
            }
            else if (Convert.ToSingle(((TextBox)sender).Text) > 20)
            {
                txtSetX.Text = "20";
            }
        }

        private void txtSetY_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same empty, partial and clamping rules as txtSetX_TextChanged.
            if (((TextBox)sender).Text == "")
            {
                txtSetY.Text = "0";
                return;
            }
            float setY;
            if (!float.TryParse(((TextBox)sender).Text, out setY))
            {
                return;
            }
            if (Convert.ToSingle(((TextBox)sender).Text) < -20)
            {
                txtSetY.Text = "-20";
            }
            else if (Convert.ToSingle(((TextBox)sender).Text) > 20)
            {
                txtSetY.Text = "20";
            }
        }

        /// <summary>
        /// Only the focused box changes, by 0.5 per wheel event whatever the size of Delta. The
        /// result still goes through the box's TextChanged check, so 20 scrolled up becomes 20.5
        /// and is clamped back to "20".
        /// </summary>
        private void NumberWheelchange(object sender, MouseWheelEventArgs e)
        {
            TextBox t = sender as TextBox;
            if (t.IsFocused)
            {
                if (t.Text != null)
                {
                    if (e.Delta > 0)
                    {
                        t.Text = (Convert.ToSingle(t.Text) + 0.5).ToString();
                    }
                    else
                    {
                        t.Text = (Convert.ToSingle(t.Text) - 0.5).ToString();
                    }
                }
            }
        }

        private void txtZoom_TextChanged(object sender, TextChangedEventArgs e)
        {
            float zoom;
            // Unparsable values or values outside 0 to 100 reset to "100", so "105" becomes "100".
            if (((TextBox)sender).Text == "" || !float.TryParse(txtZoom.Text, out zoom) || zoom < 0 || zoom > 100)
            {
                txtZoom.Text = "100";
            }
            double width = Math.Sqrt(Math.Pow(297, 2) * Convert.ToSingle(txtZoom.Text) / 100);
            double height = Math.Sqrt(Math.Pow(210, 2) * Convert.ToSingle(txtZoom.Text) / 100);
        }

        /// <summary>
        /// Steps by 5, still subject to the reset above: 100 + 5 = 105 resets to 100, and 0 - 5 =
        /// -5 also resets to 100.
        /// </summary>
        private void txtZoom_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            TextBox t = sender as TextBox;
            if (t.IsFocused)
            {
                if (t.Text != null)
                {
                    if (e.Delta > 0)
                    {
                        t.Text = (Convert.ToSingle(t.Text) + 5).ToString();
                    }
                    else
                    {
                        t.Text = (Convert.ToSingle(t.Text) - 5).ToString();
                    }
                }
            }
        }

        private void btnXMinus_Click(object sender, RoutedEventArgs e)
        {
            // The result goes through txtSetX_TextChanged, so repeated clicks stop at -20 or 20.
            txtSetX.Text = (Convert.ToSingle(txtSetX.Text) - 0.5).ToString();
        }

        private void btnXAdd_Click(object sender, RoutedEventArgs e)
        {
            txtSetX.Text = (Convert.ToSingle(txtSetX.Text) + 0.5).ToString();
        }

        private void btnYMinus_Click(object sender, RoutedEventArgs e)
        {
            txtSetY.Text = (Convert.ToSingle(txtSetY.Text) - 0.5).ToString();
        }

        private void btnYAdd_Click(object sender, RoutedEventArgs e)
        {
            txtSetY.Text = (Convert.ToSingle(txtSetY.Text) + 0.5).ToString();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rd = sender as RadioButton;
            // A Tag of "ai" shows the AI panel. Any other Tag, including null, shows the hand
            // panel.
            if ((rd.Tag as string) == "ai")
            {
                gridHandSet.Visibility = Visibility.Hidden;
                gridAiSet.Visibility = Visibility.Visible;
            }
            else
            {
                gridHandSet.Visibility = Visibility.Visible;
                gridAiSet.Visibility = Visibility.Hidden;
            }
        }

        private void btnHand_Click(object sender, RoutedEventArgs e)
        {
            // Sets ChangeType to "wrap" first, so OverSetPoint runs with the hand mode already
            // selected.
            HyPenAssis.HyPenAssis.ChangeType = "wrap";
            HyPenAssis.HyPenAssis.OverSetPoint();
            btnHand.Visibility = Visibility.Hidden;
            btnAi.Visibility = Visibility.Visible;
            gridHandSet.Visibility = Visibility.Visible;
            gridAiSet.Visibility = Visibility.Hidden;
        }

        private void btnAi_Click(object sender, RoutedEventArgs e)
        {
            // Discards unapplied hand edits, then starts the sign step the same way
            // ShowWindow("ai") does.
            txtSetX.Text = tmpSetx;
            txtSetY.Text = tmpSety;

            btnSign_Click(null, null);
            btnHand.Visibility = Visibility.Visible;
            btnAi.Visibility = Visibility.Hidden;
            gridHandSet.Visibility = Visibility.Hidden;
            gridAiSet.Visibility = Visibility.Visible;
        }
        private void btnOver_Click(object sender, RoutedEventArgs e)
        {
            // Same rollback as the closing handler, then the session is ended through OverSet.
            if (btnAi.Visibility == Visibility.Visible)
            {
                txtSetX.Text = tmpSetx;
                txtSetY.Text = tmpSety;
            }
            OverSet();
        }

        /// <summary>
        /// Ends the session without rolling back the offset text boxes, unlike the closing handler
        /// and btnOver.
        /// </summary>
        public void OverSet()
        {
            if (HyPenAssis.HyPenAssis.ChangeType == "wrapai")
            {
                HyPenAssis.HyPenAssis.OverSetPoint();
            }

            HyPenAssis.HyPenAssis.ChangeType = tmpSetType;
            HyPenAssis.HyPenAssis.isSetting = false;
            this.Hide();
        }
        private void btnSign_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Before CreateCanvasPic, copies the current view area, width, height and p0
                // origin into the Sign and img fields. Both callers pass null for sender and e,
                // which this method does not use.
                HyPenAssis.HyPenAssis.ChangeType = "wrapai";
                HyPenAssis.HyPenAssis.SignViewAreaBottom = HyPenAssis.HyPenAssis.ViewAreaBottom;
                HyPenAssis.HyPenAssis.SignViewAreaTop = HyPenAssis.HyPenAssis.ViewAreaTop;
                HyPenAssis.HyPenAssis.imgWidth = HyPenAssis.HyPenAssis.width;
                HyPenAssis.HyPenAssis.imgHeight = HyPenAssis.HyPenAssis.height;
                HyPenAssis.HyPenAssis.imgLeft = HyPenAssis.HyPenAssis.p0.X;
                HyPenAssis.HyPenAssis.imgTop = HyPenAssis.HyPenAssis.p0.Y;

                HyPenAssis.HyPenAssis.SignViewAreaTop = HyPenAssis.HyPenAssis.ViewAreaTop;
                HyPenAssis.HyPenAssis.SignViewAreaBottom = HyPenAssis.HyPenAssis.ViewAreaBottom;
                // A result of 0 is reported to the user as a failure to find the helper locating
                // points.
                if (HyPenAssis.HyPenAssis.CreateCanvasPic() == 0)
                {
                    System.Windows.MessageBox.Show("无法找到辅助定位点，请尝切换或滚动课件内容，\n 使较多的文字显示在可视区域内。", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("智能定位错误，请重试！", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                // The Closing handler turns Close into a Hide and restores ChangeType and
                // isSetting before the error is logged.
                this.Close();
                logger.Error("开始智能定位错误" + ex.Message, ex);
            }
        }
    }
}
