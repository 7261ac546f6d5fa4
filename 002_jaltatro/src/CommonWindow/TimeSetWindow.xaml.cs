/*
 * Shows a small draggable dialog where the user picks a time value from a combo box and then
 * confirms or cancels. Choosing an item parses the item's Tag as an integer into time and hooks
 * the Closing handler. The OK and Cancel buttons record the choice in isSet, set DialogResult and
 * close the dialog. The Closing handler then maps isSet onto DialogResult again.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System;
using System.Windows.Controls;
using log4net;

namespace jaltatro.CommonWindow
{
    public partial class TimeSetWindow : Window
    {
        // Fields
        public bool isSet = false;

        private ILog logger = LogManager.GetLogger("TimeSetWindow");

        /// <summary>
        /// Win32 ShowCursor changes the system cursor display counter by one and returns the new
        /// count. The cursor is visible while that count is zero or more.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
        public static extern int ShowCursor(bool bShow);

        public int time = 10;

        public TimeSetWindow()
        {
            this.InitializeComponent();
            this.MouseDown += new MouseButtonEventHandler(this.MessageBox_MouseDown);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The counter is raised and then lowered again if it went above zero, so it does not
            // climb on every move. From -1 it rises to 0 and stays there; from 0 it goes to 1 and
            // back to 0.
            if (ShowCursor(true) > 0)
            {
                ShowCursor(false);
            }
        }

        private void MessageBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                base.DragMove();
            }
        }

        private void cboVocalList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem cboi = this.cboVocalList.SelectedItem as ComboBoxItem;
                string tag = cboi.Tag.ToString();
                if (tag != null)
                {
                    this.time = Convert.ToInt32(tag);
                }
                this.Closing += new CancelEventHandler(this.TimeSetWindow_Closed);
            }
            catch (Exception ex)
            {
                logger.Error("cboVocalList_SelectionChanged Error:" + ex.Message, ex);
            }


        }
        private void TimeSetWindow_Closed(object sender, System.EventArgs e)
        {
            if (this.isSet)
            {
                base.DialogResult = true;
            }
            else
            {
                base.DialogResult = false;
            }
        }
        /// <summary>
        /// “确定”按钮事件
        /// </summary>
        private void btnSure_Click(object sender, RoutedEventArgs e)
        {
            this.isSet = true;
            base.DialogResult = true;
            base.Close();
        }
        /// <summary>
        /// “取消”按钮事件
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.isSet = false;
            base.DialogResult = false;
            base.Close();
        }
    }
}
