using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CommonControl
{
    /// <summary>
    /// 启动器检查项：IsCheckStatus 1检查中，2未通过，3已通过
    /// </summary>
    public class LauncherTextControl : UserControl
    {
        private readonly TextBlock tbStatus = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
        private int isCheckStatus;

        public LauncherTextControl()
        {
            Content = tbStatus;
        }

        public int IsCheckStatus
        {
            get { return isCheckStatus; }
            set
            {
                isCheckStatus = value;
                tbStatus.Text = value == 1 ? "检查中..." : value == 2 ? "未通过" : value == 3 ? "已通过" : "";
            }
        }
    }
}
