/*
 * Shows a microphone icon in the imgVolume image and swaps its pack-URI bitmap whenever one of
 * three dependency properties changes. IsE false shows the disabled icon and true shows the
 * silence icon. IsClose true shows the silence icon and false shows the level-one icon. Volume
 * picks a level icon only while the control is enabled and IsClose is false. Each callback
 * overwrites the image directly, so whichever property changed last decides the icon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LorvoTix.CommonControl
{
    /// <summary>
    /// MicrophoneUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class MicrophoneUserControl : UserControl
    {
        public MicrophoneUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false, and WPF runs IsEChange only when the value actually changes, so the
        /// default alone never swaps the image.
        /// </summary>
        public static readonly DependencyProperty IsEProperty =
            DependencyProperty.Register("IsE",
            typeof(bool), typeof(MicrophoneUserControl),
            new FrameworkPropertyMetadata(false,
                new PropertyChangedCallback(IsEChange)));
        public bool IsE
        {
            get { return (bool)this.GetValue(IsEProperty); }
            set { this.SetValue(IsEProperty, value); }
        }
        private static void IsEChange(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                MicrophoneUserControl mc = d as MicrophoneUserControl;
                if (!Convert.ToBoolean(e.NewValue))
                {
                    mc.imgVolume.Source = new BitmapImage(new Uri("pack://application:,,,/LorvoTix;component/image/Microphone/icon_microphone_disabled.png", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    mc.imgVolume.Source = new BitmapImage(new Uri("pack://application:,,,/LorvoTix;component/image/Microphone/icon_microphone_1_silence.png", UriKind.RelativeOrAbsolute));
                }
            }
        }

        public static readonly DependencyProperty IsCloseProperty =
           DependencyProperty.Register("IsClose",
           typeof(bool), typeof(MicrophoneUserControl),
           new FrameworkPropertyMetadata(false,
               new PropertyChangedCallback(IsCloseChange)));
        public bool IsClose
        {
            get { return (bool)this.GetValue(IsCloseProperty); }
            set { this.SetValue(IsCloseProperty, value); }
        }
        private static void IsCloseChange(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                MicrophoneUserControl mc = d as MicrophoneUserControl;
                // Turning IsClose off shows level one rather than recomputing from the current
                // Volume, so the icon stays at level one until Volume next changes.
                if (Convert.ToBoolean(e.NewValue))
                {
                    mc.imgVolume.Source = new BitmapImage(new Uri("pack://application:,,,/LorvoTix;component/image/Microphone/icon_microphone_1_silence.png", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    mc.imgVolume.Source = new BitmapImage(new Uri("pack://application:,,,/LorvoTix;component/image/Microphone/icon_microphone_1_1.png", UriKind.RelativeOrAbsolute));
                }
            }
        }

        public static readonly DependencyProperty VolumeProperty =
            DependencyProperty.Register("Volume",
            typeof(int), typeof(MicrophoneUserControl),
            new FrameworkPropertyMetadata(0,
                new PropertyChangedCallback(VolumeChange)));
        public int Volume
        {
            get { return (int)this.GetValue(VolumeProperty); }
            set { this.SetValue(VolumeProperty, value); }
        }
        private static void VolumeChange(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                MicrophoneUserControl mc = d as MicrophoneUserControl;
                // Checks IsEnabled, not IsE, so the IsE icons are replaced by the next Volume
                // change while the control stays enabled.
                if (mc.IsEnabled&&!mc.IsClose)
                {
                    int v = Convert.ToInt32(e.NewValue);
                    // Integer division groups volumes in pairs: 0 gives 1, 1 and 2 give 2, 3 and 4
                    // give 3, and 9 and 10 give 6.
                    v = ((v + 1) / 2) + 1;
                    // A volume of -3 or -4 reaches 0 here and is raised to level 1.
                    if (v == 0)
                    {
                        v = 1;
                    }
                    // From volume 11 upward the formula gives 7 or more, so the level is capped at
                    // 6.
                    if (v > 6)
                    {
                        v = 6;
                    }
                    // The level becomes the file-name suffix, so a volume of 5 loads
                    // icon_microphone_1_4.png.
                    mc.imgVolume.Source = new BitmapImage(new Uri($"pack://application:,,,/LorvoTix;component/image/Microphone/icon_microphone_1_{v}.png", UriKind.RelativeOrAbsolute));
                }
            }
        }

    }
}
