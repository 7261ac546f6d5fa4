using System.Windows;
using IxvoRix.biz;
using IxvoRix.biz.video_pannel;
using HyPenAssis;
using IxvoRix.common;
using log4net;
using Vlc.DotNet.Core;

namespace IxvoRix
{
    /// <summary>
    /// O2oMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class O2oMainWindow : Window
    {
        public O2oMainWindow()
        {
            InitializeComponent();
        }
    }
}
