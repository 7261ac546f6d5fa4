/*
 * Shows a colored message popup centered over a window and closes it after three seconds, with at
 * most one toast per instance at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace jaltatro.Help
{
    /// <summary>
    /// 窗口底部居中的提示条，3秒后自动消失；type 为 success/error/warning/information
    /// </summary>
    public class ToastHelp
    {
        private Window owner;
        private double dpiScale = 1;
        private Popup popup;
        private DispatcherTimer timer;

        public ToastHelp()
        {
        }

        public ToastHelp(Window owner, double dpiScale)
        {
            this.owner = owner;
            this.dpiScale = dpiScale;
        }

        public void ShowToast(string type, string msg)
        {
            // Falls back to the application's main window; with neither, nothing is shown.
            Window window = owner ?? Application.Current?.MainWindow;
            if (window == null) return;
            // Invoke runs the work on the window's UI thread, so callers on any thread can show a
            // toast and wait until it is open.
            window.Dispatcher.Invoke(() =>
            {
                // Closes any earlier toast and its timer, so a quick second call replaces the text
                // and restarts the three seconds.
                DestoryToast();
                // Any type other than success, error or warning, information included, gets dark
                // grey.
                Color color = type == "success" ? Color.FromRgb(0x52, 0xC4, 0x1A) : type == "error" ? Color.FromRgb(0xF5, 0x22, 0x2D)
                    : type == "warning" ? Color.FromRgb(0xFA, 0xAD, 0x14) : Color.FromRgb(0x40, 0x40, 0x40);
                popup = new Popup
                {
                    PlacementTarget = window,
                    Placement = PlacementMode.Center,
                    AllowsTransparency = true,
                    Child = new Border
                    {
                        Background = new SolidColorBrush(color),
                        CornerRadius = new CornerRadius(4),
                        Padding = new Thickness(16, 8, 16, 8),
                        Child = new TextBlock { Text = msg, Foreground = Brushes.White, FontSize = 14 }
                    },
                    IsOpen = true
                };
                timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                timer.Tick += (s, e) => DestoryToast();
                timer.Start();
            });
        }

        public void DestoryToast()
        {
            timer?.Stop();
            timer = null;
            // Repeated calls do nothing once the popup is cleared.
            if (popup != null)
            {
                popup.IsOpen = false;
                popup = null;
            }
        }
    }
}
