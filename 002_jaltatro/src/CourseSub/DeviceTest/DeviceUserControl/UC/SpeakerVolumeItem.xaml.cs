/*
 * Draws a level as a column of indicator children. The lowest entries are shown and the rest
 * hidden, and the display is redrawn each time Volume is set.
 */
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CourseSub.DeviceTest.DeviceUserControl.UC
{
    /// <summary>
    /// SpeakerVolumeItem.xaml 的交互逻辑
    /// </summary>
    public partial class SpeakerVolumeItem : UserControl
    {
        public int Volume
        {
            get => _volume;
            set
            {
                _volume = value;
                SetUI();
            }
        }
        public SpeakerVolumeItem()
        {
            InitializeComponent();
            SetUI();
        }
        private int _volume = 0;
        private void SetUI()
        {
            // Levels above the number of children are clamped to it, and levels of 0 or below hide
            // every child.
            int child_count = spVolume.Children.Count;
            //超过子项数量按满格给
            int v = _volume > child_count ? child_count : _volume;

            for (int i = child_count - 1; i >= 0; i--)
            {
                var curr = spVolume.Children[i];
                // true_i counts from the last child, so the last v children are visible. With 5
                // children and volume 3, indexes 4, 3 and 2 show and 1 and 0 hide. Hidden still
                // reserves each one's layout space.
                int true_i = child_count - 1 - i;
                if (true_i < v)
                {
                    curr.Visibility = Visibility.Visible;
                }
                else
                {
                    curr.Visibility = Visibility.Hidden;
                }
            }
        }
    }
}
