/*
 * A WPF list item for one speaking user that exposes its agree and refuse buttons' clicks as its
 * own events and works out from the assigned role whether hand-up approval is allowed. Setting
 * UserRole runs a change callback that writes CanAgreeHandup.
 */
using System.Windows;
using System.Windows.Controls;
using jaltatro.Common;

namespace jaltatro.CommonControl.ChatArea
{
    /// <summary>
    /// SpeakingUserItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class SpeakingUserItemControl : UserControl
    {
        /// <summary>
        /// Handlers attach straight to btnAgree.Click, so the sender they receive is the button,
        /// not this control.
        /// </summary>
        public event RoutedEventHandler AgreeButtonClick
        {
            add { btnAgree.Click += value; }
            remove { btnAgree.Click -= value; }
        }
        public event RoutedEventHandler RefuesButtonClick
        {
            add { btnRefuse.Click += value; }
            remove { btnRefuse.Click -= value; }
        }
        /// <summary>
        /// The default is None, and the callback fires only when the value changes, so
        /// CanAgreeHandup keeps its false default until another role is set.
        /// </summary>
        public static readonly DependencyProperty UserRoleProperty =
            DependencyProperty.Register("UserRole", typeof(UserRole), typeof(SpeakingUserItemControl), new FrameworkPropertyMetadata(UserRole.None, FrameworkPropertyMetadataOptions.AffectsArrange, UserRoleChanged));
        public UserRole UserRole
        {
            get { return (UserRole)GetValue(UserRoleProperty); }
            set { SetValue(UserRoleProperty, value); }
        }

        static void UserRoleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is SpeakingUserItemControl)
            {
                var s = sender as SpeakingUserItemControl;
                // Teacher or Assistant gives true; any other role, None included, gives false.
                if (s.UserRole == UserRole.Teacher || s.UserRole == UserRole.Assistant)
                {
                    s.CanAgreeHandup = true;
                }
                else
                {
                    s.CanAgreeHandup = false;
                }
            }
        }

        /// <summary>
        /// The role callback overwrites any value set here directly on the next role change.
        /// </summary>
        public static readonly DependencyProperty CanAgreeHandupProperty =
           DependencyProperty.Register("CanAgreeHandup", typeof(bool), typeof(SpeakingUserItemControl), new PropertyMetadata(false));
        public bool CanAgreeHandup
        {
            get { return (bool)GetValue(CanAgreeHandupProperty); }
            set { SetValue(CanAgreeHandupProperty, value); }
        }
        public SpeakingUserItemControl()
        {
            InitializeComponent();
        }
    }
}
