/*
 * A list item that opens the popUser popup when the right mouse button is released over stpUser.
 * Before opening, it copies its own Tag onto btnMax so that MaxClick handlers can read it from the
 * button. Clicking btnMax closes the popup. IsShowEnterTime is a bool dependency property that
 * defaults to false.
 */
using log4net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace SelroTia.CommonControl
{
    /// <summary>
    /// SearchUserListItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class SearchUserListItemControl : UserControl
    {
        

        public SearchUserListItemControl()
        {
            InitializeComponent();
        }

        public bool IsShowEnterTime
        {
            get { return (bool)GetValue(IsShowEnterTimeProperty); }
            set { SetValue(IsShowEnterTimeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsShowEnterTime.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsShowEnterTimeProperty =
            DependencyProperty.Register("IsShowEnterTime", typeof(bool), typeof(SearchUserListItemControl), new PropertyMetadata(false));


        /// <summary>
        /// Handlers attach straight to btnMax.Click, so inside them sender is btnMax, and its Tag
        /// holds the item's Tag.
        /// </summary>
        public event RoutedEventHandler MaxClick
        {
            add { btnMax.Click += value; }
            remove { btnMax.Click -= value; }
        }

        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            popUser.IsOpen = false;
        }

        private void stpUser_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {

            // The Tag is recopied on every right-click, so handlers see the item's Tag as it was
            // when the popup last opened.
            btnMax.Tag = this.Tag;
            popUser.IsOpen = true;

        }

    }
}
