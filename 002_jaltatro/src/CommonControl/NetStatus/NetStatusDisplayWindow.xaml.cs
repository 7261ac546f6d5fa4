/*
 * Hover popup that details the latest sample from a NetStatusControl. Its constructor subscribes
 * to the control's OnNetStatusChanged, and each raised sample is rendered as ping, quality, CPU
 * and memory text. The window hides itself when the mouse leaves, so the control can show it
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace jaltatro.CommonControl.NetStatus
{
    /// <summary>
    /// NetStatusDisplayWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NetStatusDisplayWindow : Window
    {
        private NetStatusControl netStatus = null;

        public NetStatusDisplayWindow(NetStatusControl netStatus)
        {
            InitializeComponent();
            // The control is kept for its brushes, so the text colours match the bars.
            this.netStatus = netStatus;
            this.MouseLeave += NetStatusDisplayWindow_MouseLeave;
            this.netStatus.OnNetStatusChanged += NetStatus_OnNetStatusChanged;
        }

        private void NetStatus_OnNetStatusChanged(long pingTime, int level, double cpu, double memory)
        {
            //防止ping值超过3位
            if (pingTime < 0)
                this.txtPing.Text = "∞";
            else
            {
                // A failed ping (-1) shows ∞. Times are capped at three digits, so 1500 shows as
                // 999ms.
                if (pingTime > 999)
                    pingTime = 999;
                this.txtPing.Text = Convert.ToString(pingTime) + "ms";
            }
            // Levels 4 and 3 are green, 2 is yellow, and 1 and 0 are red; any other level leaves
            // the previous text.
            if(level==4)
            {
                this.txtNetText.Text = "极好";
                this.txtNetText.Foreground = netStatus.ClrGreen;
            }
            else if(level == 3)
            {
                this.txtNetText.Text = "好";
                this.txtNetText.Foreground = netStatus.ClrGreen;
            }
            else if (level == 2)
            {
                this.txtNetText.Text = "中";
                this.txtNetText.Foreground = netStatus.ClrYellow;
            }
            else if (level == 1)
            {
                this.txtNetText.Text = "差";
                this.txtNetText.Foreground = netStatus.ClrRed;
            }
            else if(level==0)
            {
                this.txtNetText.Text = "堵塞";
                this.txtNetText.Foreground = netStatus.ClrRed;
            }

            // A negative reading is the control's -1 failure value and shows as unknown. f0
            // rounds, so 37.6 shows as 38%.
            if(cpu>=0)
            {
                txtCpu.Text = cpu.ToString("f0") + "%";
            }else
            {
                txtCpu.Text = "未知";
            }

            if(memory>=0)
            {
                txtMemory.Text = memory.ToString("f0") + "%";
            }else
            {
                txtMemory.Text = "未知";
            }
        }

        private void NetStatusDisplayWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hidden rather than closed, so the control's next hover reuses the same window.
            this.Hide();
        }
    }
}
