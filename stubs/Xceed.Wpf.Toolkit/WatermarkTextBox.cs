// Stand-in for Xceed.Wpf.Toolkit.WatermarkTextBox: a TextBox that shows its Watermark text while it is empty.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkTextBox),
                new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).ShowWatermark()));

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public WatermarkTextBox()
        {
            TextChanged += (s, e) => ShowWatermark();
        }

        /// <summary>
        /// The watermark is painted as the box's background while the box is empty.
        /// </summary>
        private void ShowWatermark()
        {
            if (string.IsNullOrEmpty(Text) && Watermark != null)
            {
                Background = new VisualBrush(new TextBlock { Text = Watermark.ToString(), Foreground = Brushes.Gray, Margin = new Thickness(3, 1, 0, 0) })
                {
                    Stretch = Stretch.None,
                    AlignmentX = AlignmentX.Left,
                    AlignmentY = AlignmentY.Top
                };
            }
            else
            {
                // ClearValue also wipes any Background the page set. The real toolkit control
                // draws the watermark in its template and leaves Background alone.
                ClearValue(BackgroundProperty);
            }
        }
    }
}
