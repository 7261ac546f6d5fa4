/*
 * Keeps a row of SpeakerVolumeItem bars. Each SetVolume call puts the new level in the first bar,
 * then passes values down the row from the end.
 */
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CourseSub.DeviceTest.DeviceUserControl.UC
{
    /// <summary>
    /// SpeakerVolume.xaml 的交互逻辑
    /// </summary>
    public partial class SpeakerVolume : UserControl
    {
        int childCount;
        public SpeakerVolume()
        {
            InitializeComponent();
            childCount = spMain.Children.Count;
        }

        int currChildIndex = 0;
        public void ResetVolume()
        {
            currChildIndex = 0;
        }

        public void SetVolume(int volume)
        {
            // Only the first child gets the new volume directly.
            var iter = spMain.Children[0];
            if (iter is SpeakerVolumeItem)
            {
                var iter_item = iter as SpeakerVolumeItem;
                iter_item.Volume = volume;
            }

            // The loop runs from the last child down to index 1, and each bar copies the bar
            // before it. Index 1 therefore gets item 0's value as just set.
            for (int i = spMain.Children.Count - 1; i > 0; i--)
            {
                var curr = spMain.Children[i] as SpeakerVolumeItem;
                var pre = spMain.Children[i - 1] as SpeakerVolumeItem;
                curr.Volume = pre.Volume;
            }
        }
    }
}
