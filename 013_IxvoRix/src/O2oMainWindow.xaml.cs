/*
 * WPF window code-behind whose constructor sets up the layout declared in its XAML.
 */
using System.Windows;
using HyPenAssis;
using log4net;

namespace IxvoRix
{
    /// <summary>
    /// O2oMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class O2oMainWindow : Window
    {
        public O2oMainWindow()
        {
            // Builds the controls declared in the XAML; without this call the window would show
            // nothing.
            InitializeComponent();
        }
    }
}
