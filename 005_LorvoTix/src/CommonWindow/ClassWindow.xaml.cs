/*
 * Holds the window class for a classroom view, and forces this window to render in software once
 * it has loaded.
 */
using System.Windows;
using System.Windows.Interop;

namespace LorvoTix.CommonWindow
{
    /// <summary>
    /// ClassWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ClassWindow : Window
    {
        public ClassWindow()
        {
            InitializeComponent();
            this.Loaded += ClassWindow_Loaded;
        }

        private void ClassWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The HwndSource only exists after the window is shown, which is why this runs in
            // Loaded and not in the constructor.
            HwndSource hWndSource = (HwndSource)HwndSource.FromVisual(this);
            //得到HwndTarget对象  
            HwndTarget hWndTarget = hWndSource.CompositionTarget;
            //在硬件未渲染前设置渲染模式  
            hWndTarget.RenderMode = RenderMode.SoftwareOnly;
        }
    }
}
