/*
 * A WPF user control that exposes display settings as dependency properties and turns clicks
 * inside its XAML into public events. Most properties only hold values with defaults for bindings
 * and styles to use. IsShowIndex is the exception: its change callback shows or collapses the
 * bdIndex element. The four click handlers re-raise their clicks as the control's own MaxClick,
 * MinClick, OpenCameraClick and CloseCameraClick events.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SelroTia.CommonControl
{ 
    /// <summary>
    /// AttendanceUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class AttendanceUserControl : UserControl
    {
        /// <summary>
        /// Typed as int with a default of 20, which applies until a binding, style or setter
        /// supplies a value.
        /// </summary>
        public static readonly DependencyProperty TipHeightProperty =
            DependencyProperty.Register("TipHeight", typeof(int), typeof(AttendanceUserControl), 
                new PropertyMetadata(20));
        /// <summary>
        /// The wrapper only calls GetValue and SetValue, because XAML and bindings set the
        /// dependency property directly and skip this setter.
        /// </summary>
        public int TipHeight
        {
            get { return (int) GetValue(TipHeightProperty); }
            set { SetValue(TipHeightProperty, value); }
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsLocalProperty =
            DependencyProperty.Register("IsLocal", typeof(bool), typeof(AttendanceUserControl),
                new PropertyMetadata(false));
        public bool IsLocal
        {
            get { return (bool)GetValue(IsLocalProperty); }
            set { SetValue(IsLocalProperty, value); }
        }

        public static readonly DependencyProperty TipFontSizeProperty =
            DependencyProperty.Register("TipFontSize", typeof(int), typeof(AttendanceUserControl), 
                new PropertyMetadata(20));

        public int TipFontSize
        {
            get { return (int) GetValue(TipFontSizeProperty); }
            set { SetValue(TipFontSizeProperty, value); }
        }

        /// <summary>
        /// Defaults to 14, smaller than the tip font's default of 20.
        /// </summary>
        public static readonly DependencyProperty IndexFontSizeProperty =
            DependencyProperty.Register("IndexFontSize", typeof(int), typeof(AttendanceUserControl), 
                new PropertyMetadata(14));

        public int IndexFontSize
        {
            get { return (int) GetValue(IndexFontSizeProperty); }
            set { SetValue(IndexFontSizeProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so the cover is on unless a caller turns it off.
        /// </summary>
        public static readonly DependencyProperty IsShowCoverProperty =
            DependencyProperty.Register("IsShowCover", typeof(bool), typeof(AttendanceUserControl), 
                new PropertyMetadata(true));

        public bool IsShowCover
        {
            get { return (bool) GetValue(IsShowCoverProperty); }
            set { SetValue(IsShowCoverProperty, value); }
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsShowToolsProperty =
            DependencyProperty.Register("IsShowTools", typeof(bool), typeof(AttendanceUserControl),
                new PropertyMetadata(false));

        public bool IsShowTools
        {
            get { return (bool) GetValue(IsShowToolsProperty); }
            set { SetValue(IsShowToolsProperty, value); }
        }

        /// <summary>
        /// WPF does not run the change callback for the default value of true. bdIndex therefore
        /// keeps its XAML visibility until IsShowIndex actually changes.
        /// </summary>
        public static readonly DependencyProperty IsShowIndexProperty =
            DependencyProperty.Register("IsShowIndex", typeof(bool), typeof(AttendanceUserControl),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, 
                    IsShowIndexChanged));

        public bool IsShowIndex
        {
            get { return (bool) GetValue(IsShowIndexProperty); }
            set { SetValue(IsShowIndexProperty, value); }
        }

        private static void IsShowIndexChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AttendanceUserControl userControl = sender as AttendanceUserControl;
            // Collapsed rather than Hidden, so the index element also gives up its layout space
            // when turned off.
            userControl.bdIndex.Visibility=
                (Convert.ToBoolean(e.NewValue) ? Visibility.Visible : Visibility.Collapsed);
        }
        public AttendanceUserControl()
        {
            InitializeComponent();
        }
        public delegate void OnMaxButtonClickHandler(object sender, RoutedEventArgs e);  //最大化按钮 
        public event OnMaxButtonClickHandler MaxClick;  
        /// <summary>
        /// Passes this as the sender instead of the inner button, so subscribers receive the
        /// control. The ?. makes the call do nothing when no handler is attached.
        /// </summary>
        private void BtnMax_Click(object sender, RoutedEventArgs e)
        {
            MaxClick?.Invoke(this, e);
        }

        public delegate void OnMinButtonClickHandler(object sender, RoutedEventArgs e);  //缩小化按钮 
        public event OnMinButtonClickHandler MinClick;  //最小化按钮暴露的事件
        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            MinClick?.Invoke(this, e);
        }

        public delegate void OpenCameraClickHandler(object sender, RoutedEventArgs e);
        public event OpenCameraClickHandler OpenCameraClick;
        /// <summary>
        /// Same forwarding pattern as the max and min buttons: the camera-open click reaches
        /// subscribers with the control as the sender.
        /// </summary>
        private void btnCameraOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenCameraClick?.Invoke(this, e);
        }

        public delegate void CloseCameraClickHandler(object sender, RoutedEventArgs e);
        public event CloseCameraClickHandler CloseCameraClick;
        /// <summary>
        /// Mirrors the open handler for the camera-close button.
        /// </summary>
        private void btnCameraClose_Click(object sender, RoutedEventArgs e)
        {
            CloseCameraClick?.Invoke(this, e);
        }
    }
}
