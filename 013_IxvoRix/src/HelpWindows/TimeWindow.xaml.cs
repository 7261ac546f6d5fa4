/*
 * Shows elapsed recording time in a window that can be hidden without stopping the count. A
 * one-second DispatcherTimer rewrites the text from startTime, and TimerStart resets the start
 * time and shows the window. Every show or hide goes through ShowWindow or HiddenWindow, which
 * keeps IsHidden and the OnShowChange event in step.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace IxvoRix.HelpWindows
{
    public class OnShowChangeEventArgs : EventArgs
    {
        public bool IsHidden { get; set; }
    }

    public delegate void ShowChangedEventHandler(OnShowChangeEventArgs agrs);

    /// <summary>
    /// 录屏计时窗口
    /// </summary>
    public partial class TimeWindow : Window
    {
        private DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
        private DateTime startTime;

        public event ShowChangedEventHandler OnShowChange;

        public bool IsHidden { get; private set; } = true;

        public TimeWindow()
        {
            InitializeComponent();
            // Elapsed time comes from startTime, not from counted ticks. For example, 3725 seconds
            // after the start the text shows 01:02:05. The hh field holds only the hours part, so
            // whole days are not shown.
            timer.Tick += (s, e) => txtTime.Text = (DateTime.Now - startTime).ToString(@"hh\:mm\:ss");
            Closing += TimeWindow_Closing;
        }

        public void TimerStart()
        {
            startTime = DateTime.Now;
            txtTime.Text = "00:00:00";
            timer.Start();
            ShowWindow();
        }

        public void TimerStop()
        {
            timer.Stop();
        }

        public void ShowWindow()
        {
            Show();
            IsHidden = false;
            OnShowChange?.Invoke(new OnShowChangeEventArgs() { IsHidden = false });
        }

        public void HiddenWindow()
        {
            Hide();
            IsHidden = true;
            OnShowChange?.Invoke(new OnShowChangeEventArgs() { IsHidden = true });
        }

        // 关闭即隐藏，计时继续
        private void TimeWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            HiddenWindow();
        }
    }
}
