/*
 * A WPF user control exposes a double Value dependency property, defaulting to 0, whose property
 * setter clamps input to the range 0 to 1.
 */
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CommonControl.AnswerCard
{
    /// <summary>
    /// AcArcPercentResultControl.xaml 的交互逻辑
    /// </summary>
    public partial class AcArcPercentResultControl : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(AcArcPercentResultControl), new PropertyMetadata((double)0));

        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }

            set
            {
                // Out-of-range input is clamped: 1.5 stores 1 and -0.2 stores 0. Bindings and XAML
                // call SetValue directly, so values set that way skip this check.
                if (value > 1)
                {
                    SetValue(ValueProperty, 1d);
                }
                else if (value < 0)
                {
                    SetValue(ValueProperty, 0d);
                }
                else
                {
                    SetValue(ValueProperty, value);
                }
            }
        }

        public AcArcPercentResultControl()
        {
            // Loads the markup from the paired XAML file.
            InitializeComponent();
        }
    }
}
