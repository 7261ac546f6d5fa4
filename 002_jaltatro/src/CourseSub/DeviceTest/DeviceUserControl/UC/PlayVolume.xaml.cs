/*
 * Shows an integer volume as a row of ten bars. Each change to Volume rebuilds the stpPlayVolume
 * panel, colouring the first Volume bars with SuccessColor and the rest with TitleMinTextColor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace jaltatro.CourseSub.DeviceTest.DeviceUserControl.UC
{
    /// <summary>
    /// PlayVolume.xaml 的交互逻辑
    /// </summary>
    public partial class PlayVolume : UserControl
    {
        public PlayVolume()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 声音大小
        /// </summary>
        public int Volume
        {
            get { return (int) GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }
        
        /// <summary>
        /// The default is 0, and WPF does not run the callback for a default value, so no bars are
        /// built until Volume is first set.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty =
            DependencyProperty.Register("Volume", typeof(int), typeof(PlayVolume),
                new FrameworkPropertyMetadata(0, VolumeChange));

        private static void VolumeChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                PlayVolume playVolume = d as PlayVolume;
                // Clearing first keeps each change from adding ten more bars.
                playVolume.stpPlayVolume.Children.Clear();
                for (int i = 0; i < 10; i++)
                {
                    Border border = new Border();
                    border.Height = 33;
                    border.Width = 10;
                    // Only bars after the first get a left margin, so the gap falls between bars.
                    if(i!=0)
                        border.Margin = new Thickness(20, 0, 0, 0);
                    // With Volume 3, bars 0–2 light; 10 or more lights all, and 0 or less lights
                    // none.
                    if (i + 1 <= (int) e.NewValue)
                    {
                        border.Background = playVolume.FindResource("SuccessColor") as SolidColorBrush;
                    }
                    else
                    {
                        border.Background = playVolume.FindResource("TitleMinTextColor") as SolidColorBrush;
                    }
                    playVolume.stpPlayVolume.Children.Add(border);
                }
            }
        }
    }
}
