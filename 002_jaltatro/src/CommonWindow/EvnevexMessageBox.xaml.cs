/*
 * Shows a borderless, draggable prompt with either a single OK button or an OK/Cancel pair, and
 * its static helpers build, fill and show one from any thread. Each helper wraps its work in a
 * delegate. That delegate runs through the application dispatcher, or directly on the caller's
 * thread when no WPF application exists. The ShowDialog helpers block and map the window's
 * DialogResult to OK or Cancel. The ShowOk and Show helpers open the window modelessly, set Type,
 * and return it so the caller can read Result after it closes. The button handlers check Type to
 * pick between these two ways of ending.
 */
using jaltatro.Common;
using jaltatro.ThemeDictionary;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace jaltatro.CommonWindow
{
    /// <summary>
    /// EvnevexMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class EvnevexMessageBox : Window {
        /// <summary>
        /// True only for windows opened modelessly by ShowOk or Show; the button handlers then set
        /// Result and close, because DialogResult may be set only on a window opened with
        /// ShowDialog.
        /// </summary>
        private bool Type;

        /// <summary>
        /// Outcome of a modeless window, written just before it closes; it stays
        /// MessageBoxResult.None for modal use, where the outcome comes back through DialogResult
        /// instead.
        /// </summary>
        public MessageBoxResult Result;
        /// <summary>
        /// Win32 call that raises (true) or lowers the cursor display counter; the cursor is drawn
        /// while the counter is zero or more.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int ShowCursor(bool bShow);
        public EvnevexMessageBox() {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(MessageBox_Loaded);
            // With no title bar, a press anywhere on the window drags it.
            this.MouseDown += MessageBox_MouseDown;
        }

        /// <summary>
        /// Shows one button when isOk is true, otherwise the OK/Cancel pair. Type stays false here,
        /// so the buttons end the window through DialogResult and it must be opened with
        /// ShowDialog.
        /// </summary>
        public EvnevexMessageBox(string msg, bool isOk)
            : this() {
            this.message.Text = msg;
            if (isOk) {
                stpOk.Visibility = Visibility.Visible;
                stpOkCancel.Visibility = Visibility.Collapsed;
            }
            else {
                stpOk.Visibility = Visibility.Collapsed;
                stpOkCancel.Visibility = Visibility.Visible;
            }

        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Raising the counter to zero on each move keeps the pointer visible over the prompt even
            // when other code has hidden it; a rise above zero is taken back at once.
            if (ShowCursor(true) > 0)
            {
                ShowCursor(false);
            }
        }
         

        private void MessageBox_Loaded(object sender, RoutedEventArgs e) {
             
        }
        void MessageBox_MouseDown(object sender, MouseButtonEventArgs e) {
            // DragMove throws unless the left button is down, so presses of other buttons are
            // ignored.
            if (e.LeftButton == MouseButtonState.Pressed) {
                this.DragMove();
            }
        }

        /// <summary>
        /// Blocks until the prompt closes and always shows the single OK button; Type stays false,
        /// so that button sets DialogResult to true.
        /// </summary>
        public static MessageBoxResult ShowDialog(string mess, Window win = null) {
             
            Func<MessageBoxResult> show = new Func<MessageBoxResult>(() =>
            {
                EvnevexMessageBox messageBox = new EvnevexMessageBox();
                messageBox.Owner = win;
                messageBox.message.Text = mess;
                messageBox.stpOk.Visibility = Visibility.Visible;
                messageBox.stpOkCancel.Visibility = Visibility.Collapsed;
                // ShowDialog returns true only when a button set DialogResult to true; a window
                // closed any other way returns false and is reported as Cancel.
                if (messageBox.ShowDialog() == true)
                { return MessageBoxResult.OK; }
                else
                { return MessageBoxResult.Cancel; }
            });
            // Invoke runs the delegate on the UI thread and waits for its result, so callers on
            // worker threads still get the answer back; without a WPF application the prompt is
            // built on the calling thread.
            if (Application.Current != null)
            {
                return Application.Current.Dispatcher.Invoke(show);
            }
            return show();
            
        }

        public static MessageBoxResult ShowDialog(string mess, string title, MessageBoxButton msgButton, Window win) {
           
            Func<MessageBoxResult> show = new Func<MessageBoxResult>(() =>
            {
                EvnevexMessageBox messageBox = new EvnevexMessageBox();
                messageBox.Owner = win;

                messageBox.message.Text = mess;
                messageBox.Title = title;

                // Any value other than OK, for example YesNo, gets the OK/Cancel pair.
                if (msgButton == MessageBoxButton.OK) {
                    messageBox.stpOk.Visibility = Visibility.Visible;
                    messageBox.stpOkCancel.Visibility = Visibility.Collapsed;
                }
                else {
                    messageBox.stpOk.Visibility = Visibility.Collapsed;
                    messageBox.stpOkCancel.Visibility = Visibility.Visible;
                }

                if (messageBox.ShowDialog() == true)
                { return MessageBoxResult.OK; }
                else
                { return MessageBoxResult.Cancel; }
            });
            if (Application.Current != null)
            {
                return Application.Current.Dispatcher.Invoke(show);
            }
            return show();
           
        }

        /// <summary>
        /// content1 and content2 relabel only the two-button pair; with MessageBoxButton.OK the
        /// single button is unnamed and keeps its own label.
        /// </summary>
        public static MessageBoxResult ShowDialog(string mess, string title, string content1, string content2, MessageBoxButton msgButton, Window win)
        {
            Func<MessageBoxResult> show = new Func<MessageBoxResult>(() =>
            {
                EvnevexMessageBox messageBox = new EvnevexMessageBox();
                messageBox.Owner = win;
                messageBox.message.Text = mess;
                messageBox.Title = title;
                if (msgButton == MessageBoxButton.OK)
                {
                    messageBox.stpOk.Visibility = Visibility.Visible;
                    messageBox.stpOkCancel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    messageBox.stpOk.Visibility = Visibility.Collapsed;
                    messageBox.stpOkCancel.Visibility = Visibility.Visible;
                }
                messageBox.btnOk.Content = content1;
                messageBox.btnCancel.Content = content2;
                if (messageBox.ShowDialog() == true)
                { return MessageBoxResult.OK; }
                else
                { return MessageBoxResult.Cancel; }
            });
            if (Application.Current != null)
            {
                return Application.Current.Dispatcher.Invoke(show);
            }
            return show();
             
        }
       
        /// <summary>
        /// Opens the prompt without blocking and returns it at once; pressing OK stores
        /// MessageBoxResult.OK in Result and closes the window.
        /// </summary>
        public static EvnevexMessageBox ShowOk(string mess, Window win, bool Type = false)
        {
            Func<EvnevexMessageBox> show = new Func<EvnevexMessageBox>(() =>
            {
                EvnevexMessageBox messageBox = new EvnevexMessageBox();
                // Owner is set only when one is given, so a null win leaves the prompt unowned.
                if (win != null)
                {
                    messageBox.Owner = win;
                }
                messageBox.Type = true;
                messageBox.message.Text = mess;
                messageBox.stpOk.Visibility = Visibility.Visible;
                messageBox.stpOkCancel.Visibility = Visibility.Collapsed;
                // Show returns immediately, so the delegate, and Dispatcher.Invoke with it, finish
                // before the user answers.
                messageBox.Show();
                return messageBox;
            });
            if (Application.Current != null)
            {
                return Application.Current.Dispatcher.Invoke(show);
            }
            return show();
           

        }

        public static EvnevexMessageBox ShowOk(string mess, string title, Window win, bool Type = false)
        {
            Func<EvnevexMessageBox> show = new Func<EvnevexMessageBox>(() =>
            {
                EvnevexMessageBox messageBox = new EvnevexMessageBox();
                if (win != null)
                {
                    messageBox.Owner = win;
                }
                messageBox.Title = title;
                messageBox.Type = true;
                messageBox.message.Text = mess;
                messageBox.stpOk.Visibility = Visibility.Visible;
                messageBox.stpOkCancel.Visibility = Visibility.Collapsed;
                messageBox.Show();
                return messageBox;
            });
            if (Application.Current != null)
            {
                return Application.Current.Dispatcher.Invoke(show);
            }
            return show();
           

        }

        /// <summary>
        /// Opens the OK/Cancel pair modelessly and returns the window; the caller learns the
        /// choice from Result after the window closes.
        /// </summary>
        public static EvnevexMessageBox Show(string mess, string title, MessageBoxButton msgButton, Window win, bool Type = false)
        {
            Func<EvnevexMessageBox> show = new Func<EvnevexMessageBox>(() =>
            {
                EvnevexMessageBox messageBox = new EvnevexMessageBox();
                messageBox.Owner = win;
                messageBox.Type = true;
                messageBox.message.Text = mess;
                messageBox.Title = title;
                messageBox.stpOk.Visibility = Visibility.Collapsed;
                messageBox.stpOkCancel.Visibility = Visibility.Visible;
                messageBox.Show();
                return messageBox;
            });
            if (Application.Current != null)
            {
                return Application.Current.Dispatcher.Invoke(show);
            }
            return show();


        }


        /// <summary>
        /// Handler for the single OK button; with Type false it sets DialogResult to true, which
        /// also closes a modal window.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e) {
            try {
                if (Type) {
                    this.Result = MessageBoxResult.OK;
                    this.Close();
                }
                else {
                    this.DialogResult = true;
                }
            }
            catch (Exception) {

            }
        }

        /// <summary>
        /// Same ending as OK_Click, for the OK button of the two-button pair.
        /// </summary>
        private void btnSure_Click(object sender, RoutedEventArgs e)
        {
            if (Type)
            {
                this.Result = MessageBoxResult.OK;
                this.Close();
            }
            else {
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Setting DialogResult to false closes a modal window, and its ShowDialog helper then
        /// reports Cancel.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            if (Type) {
                this.Result = MessageBoxResult.Cancel;
                this.Close();
            }
            else {
                this.DialogResult = false;
            }
        }
    }
}
