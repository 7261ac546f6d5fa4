/*
 * WPF window code-behind with a constructor that only loads its XAML layout.
 */
using System.Windows;
using HyPenAssis;
using log4net;

namespace IxvoRix
{
    /// <summary>
    /// OneToOneWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OneToOneWindow : Window
    {

        public OneToOneWindow()
        {
            // This must run first so that named XAML elements exist before any later code uses
            // them.
            InitializeComponent();

        }

    }
}
