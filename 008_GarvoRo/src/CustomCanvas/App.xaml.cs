/*
 * Custom entry point that builds the WPF application, loads its XAML resources and blocks running
 * the main window.
 */
using System;
using System.Windows;

namespace CustomCanvas
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        static App app = null;

        [STAThread]
        static void Main(string[] args)
        {
            app = new App();
            app.InitializeComponent();
            app.Run(new MainWindow());
            // Run returns when the main window closes; Exit then ends the process even if
            // foreground threads remain.
            Environment.Exit(0);
        }
    }
}
