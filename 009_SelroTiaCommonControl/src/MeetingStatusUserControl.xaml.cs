/*
 * Shows at most one of two status badges based on the integer UserStatus dependency property.
 * Whenever the value changes, the callback first hides both badges, then shows bdLocal for 0 or
 * bdSpeaking for 10. Any other value leaves both hidden.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;
namespace SelroTia.CommonControl
{
    /// <summary>
    /// MeetingStatusUserControl.xaml 的交互逻辑
    /// </summary>
    //判断和修改请使用UserStatusProperty



    public partial class MeetingStatusUserControl : UserControl
    {
        public MeetingStatusUserControl()
        {
            InitializeComponent();
        }

        public int UserStatus
        {
            get { return (int)GetValue(UserStatusProperty); }
            set { SetValue(UserStatusProperty, value); }
        }

        /// <summary>
        /// The default of -1 matches no case, so neither badge shows until a 0 or 10 is set. The
        /// callback runs only on an actual change.
        /// </summary>
        public static readonly DependencyProperty UserStatusProperty =
            DependencyProperty.Register("UserStatus", typeof(int), typeof(MeetingStatusUserControl), new FrameworkPropertyMetadata(-1,new PropertyChangedCallback(UserStatusChanged)));

       
        static void UserStatusChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MeetingStatusUserControl obj = sender as MeetingStatusUserControl;
            // Collapsing both first keeps at most one visible; going from 0 to 10 hides bdLocal
            // before bdSpeaking appears.
            obj.bdLocal.Visibility = Visibility.Collapsed;
            obj.bdSpeaking.Visibility = Visibility.Collapsed;
            switch ((int)e.NewValue)
            {
                case 0:
                    obj.bdLocal.Visibility = Visibility.Visible;
                    break;
                case 10:
                    obj.bdSpeaking.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

    }
}
