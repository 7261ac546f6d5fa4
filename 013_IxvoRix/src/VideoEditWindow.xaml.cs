/*
 * Lets the user choose a start and end second on two sliders while a MediaElement previews that
 * position, then runs Recoder\ffmpeg.exe, found beside the program, to copy that span into a new
 * file next to the source without re-encoding. The constructor loads the source. MediaOpened sizes
 * both sliders to the video's length, and ValueChanged keeps the time labels and the preview
 * position in step. The cut handler checks the range, runs ffmpeg and waits for it to finish. On
 * success it fills CutFilePath, EslipsTime and VideoTime and closes with DialogResult true, so
 * callers should read those properties only after ShowDialog returns true.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace IxvoRix
{
    /// <summary>
    /// 剪切录播视频：选开始、结束位置，用Recoder\ffmpeg.exe无转码截取到新文件
    /// </summary>
    public partial class VideoEditWindow : Window
    {
        private log4net.ILog logger = log4net.LogManager.GetLogger("VideoEditWindow");
        private VideoInfoEntity video;

        public string CutFilePath { get; private set; }
        public double EslipsTime { get; private set; }
        public string VideoTime { get; private set; }

        public VideoEditWindow(VideoInfoEntity v)
        {
            InitializeComponent();
            video = v;
            player.Source = new Uri(v.OutFilePath);
            player.Play();
            player.Pause();
        }

        private void player_MediaOpened(object sender, RoutedEventArgs e)
        {
            // If the media reports no duration, the entity's EslipsTime is used as milliseconds:
            // 90000 gives 90 seconds. This matches the factor of 1000 used when the cut's length
            // is stored below.
            double total = player.NaturalDuration.HasTimeSpan ? player.NaturalDuration.TimeSpan.TotalSeconds : video.EslipsTime / 1000;
            sldStart.Maximum = sldEnd.Maximum = total;
            sldEnd.Value = total;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            txtStart.Text = TimeSpan.FromSeconds(sldStart.Value).ToString(@"hh\:mm\:ss");
            txtEnd.Text = TimeSpan.FromSeconds(sldEnd.Value).ToString(@"hh\:mm\:ss");
            // e.NewValue comes from whichever slider moved, so the preview jumps to the handle
            // being dragged, whether start or end.
            player.Position = TimeSpan.FromSeconds(e.NewValue);
        }

        private void btnCut_Click(object sender, RoutedEventArgs e)
        {
            if (sldEnd.Value <= sldStart.Value)
            {
                MessageBox.Show("结束位置须在开始位置之后", "提示");
                return;
            }
            // For example, D:\v\a.mp4 cut at 14:05:09 is written as D:\v\a_140509.mp4, in the
            // source's folder and with its extension.
            string outFile = Path.Combine(Path.GetDirectoryName(video.OutFilePath), Path.GetFileNameWithoutExtension(video.OutFilePath) + "_" + DateTime.Now.ToString("HHmmss") + Path.GetExtension(video.OutFilePath));
            try
            {
                // Closes the preview so the player no longer has the source open while ffmpeg
                // reads it.
                player.Close();
                ProcessStartInfo psi = new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + @"Recoder\ffmpeg.exe");
                psi.ArgumentList.Add("-ss");
                // Invariant culture keeps a dot as the decimal mark whatever the system locale,
                // and "0.###" keeps at most millisecond precision: 12.5 becomes "12.5" and 3.14159
                // becomes "3.142".
                psi.ArgumentList.Add(sldStart.Value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
                psi.ArgumentList.Add("-to");
                psi.ArgumentList.Add(sldEnd.Value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
                psi.ArgumentList.Add("-i");
                psi.ArgumentList.Add(video.OutFilePath);
                // With "-c copy" and -ss placed before -i, ffmpeg copies the streams as they are,
                // so the cut is fast but may start at a keyframe near the chosen second.
                psi.ArgumentList.Add("-c");
                psi.ArgumentList.Add("copy");
                psi.ArgumentList.Add(outFile);
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                using (Process p = Process.Start(psi))
                {
                    p.WaitForExit();
                }
                // ffmpeg's exit code is not read; only whether the output file exists decides
                // success.
                if (!File.Exists(outFile))
                {
                    MessageBox.Show("剪切失败", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                CutFilePath = outFile;
                // Stored in milliseconds, like the entity's EslipsTime. For example, cutting 30 s
                // to 95.5 s gives 65500 and VideoTime "00:01:05".
                EslipsTime = (sldEnd.Value - sldStart.Value) * 1000;
                VideoTime = TimeSpan.FromSeconds(sldEnd.Value - sldStart.Value).ToString(@"hh\:mm\:ss");
                DialogResult = true;
            }
            catch (Exception ex)
            {
                logger.Error("剪切视频错误" + ex.Message, ex);
                MessageBox.Show("剪切失败：" + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
