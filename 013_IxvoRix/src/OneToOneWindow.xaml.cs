using System.Windows;
using IxvoRix.biz;
using HyPenAssis;
using IxvoRix.common;
using IxvoRix.biz.video_pannel;
using log4net;
using Vlc.DotNet.Core;

namespace IxvoRix
{
    /// <summary>
    /// OneToOneWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OneToOneWindow : Window
    {

        public OneToOneWindow()
        {
            InitializeComponent();

        }

    }
}
