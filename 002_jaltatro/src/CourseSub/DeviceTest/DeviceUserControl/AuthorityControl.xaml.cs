/*
 * Wraps the StuImg open/close radio buttons behind an IsOpen dependency property and two forwarded
 * Click events. Setting IsOpen moves the selection between the buttons, while only user clicks on
 * the buttons reach OpenStuImgClick or CloseStuImgClick subscribers.
 */
using jaltatro.CourseSub.DeviceTest;
using jaltatro.Entity;
using jaltatro.Entity.CommonParams;
using jaltatro.Help;
using jaltatro.ThemeDictionary;
using log4net;
using Microsoft.Win32;
using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;



namespace jaltatro.CourseSub.DeviceTest.DeviceUserControl
{
    /// <summary>
    /// AuthorityControl.xaml 的交互逻辑
    /// </summary>
    public partial class AuthorityControl : UserControl
    {
        private ILog logger = LogManager.GetLogger("AuthorityControl");

        public AuthorityControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(AuthorityControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(IsOpenChanged)));

        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }

        /// <summary>
        /// Checks rbtnStuImgClose first and then rbtnStuImgOpen only when the new value is true, so
        /// false leaves the close button selected and true ends with the open one selected.
        /// </summary>
        private static void IsOpenChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AuthorityControl a = sender as AuthorityControl;

            a.rbtnStuImgClose.IsChecked = true;

            if (Convert.ToBoolean(e.NewValue))
            { a.rbtnStuImgOpen.IsChecked = true; }
        }

        /// <summary>
        /// Forwards subscriptions straight to rbtnStuImgOpen.Click, so handlers get the button as
        /// sender; setting IsChecked in IsOpenChanged raises no Click, so changing IsOpen in code
        /// does not fire this event.
        /// </summary>
        public event RoutedEventHandler OpenStuImgClick
        {
            add
            {
                this.rbtnStuImgOpen.Click += value;
            }
            remove
            {
                this.rbtnStuImgOpen.Click -= value;
            }
        }

        public event RoutedEventHandler CloseStuImgClick
        {
            add
            {
                this.rbtnStuImgClose.Click += value;
            }
            remove
            {
                this.rbtnStuImgClose.Click -= value;
            }
        }
    }
}
