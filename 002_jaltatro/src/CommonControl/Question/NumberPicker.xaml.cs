/*
 * A numeric spinner that holds an integer between MinNumber and MaxNumber and shows it in
 * txtNumber. Every assignment to Number is clamped, raises OnAddAndSubtract with the stored value
 * and redraws the text. Up/down buttons and the mouse wheel step the value by one and wrap at
 * either end. TimeUp and Reset switch the text colour between two brushes taken from application
 * resources.
 */
using jaltatro.CommonControl.Question;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace jaltatro.CommonControl.Question
{
    /// <summary>
    /// NumberPicker.xaml 的交互逻辑
    /// </summary>
    public partial class NumberPicker : UserControl
    {
        /// <summary>
        /// The default brush is looked up in the application resources once, when the type is
        /// initialized, and is then shared by every instance.
        /// </summary>
        public static readonly DependencyProperty TextBackgroundProperty = DependencyProperty.Register("TextBackground", typeof(Brush), typeof(NumberPicker), new PropertyMetadata(Application.Current.Resources["BlackMenuBg"]));
        public Brush TextBackground { get => GetValue(TextBackgroundProperty) as Brush; set => SetValue(TextBackgroundProperty, value); }

        /// <summary>
        /// MinNumber and MaxNumber are plain properties, so changing them neither re-clamps the
        /// current Number nor refreshes the display.
        /// </summary>
        public int MinNumber { get; set; } = 0;

        public int MaxNumber { get; set; } = 9;

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(NumberPicker), new PropertyMetadata(false));
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

        public event OnAddAndSubtractHandler OnAddAndSubtract;

        private int _number;
        /// <summary>
        /// Out-of-range values are clamped rather than rejected: with the range 0 to 9, setting 12
        /// stores 9 and setting -3 stores 0.
        /// </summary>
        public int Number
        {
            get { return _number; }
            set
            {
                if (value > MaxNumber)
                {
                    _number = MaxNumber;
                }
                else
                {
                    if (value < MinNumber)
                    {
                        _number = MinNumber;
                    }
                    else
                    {
                        _number = value;
                    }
                }
                // Fires on every assignment, even when the stored value has not changed, and
                // passes the clamped value rather than the requested one.
                OnAddAndSubtract?.Invoke(this.Number);
                RefreshUI();
            }
        }


        public NumberPicker()
        {
            InitializeComponent();
            this.Loaded += NumberPicker_Loaded;
            this.MouseWheel += NumberPicker_MouseWheel;
        }

        private void NumberPicker_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (IsReadOnly)
            {
                return;
            }
            // A positive wheel delta counts up; zero or a negative delta counts down.
            if (e.Delta > 0)
            {
                AddNumber();
            }
            else
            {
                SubtractNumber();
            }
        }

        private void NumberPicker_Loaded(object sender, RoutedEventArgs e)
        {
            // The setter is the only other path that calls RefreshUI, so this draws the initial
            // value even if Number was never assigned.
            this.RefreshUI();
        }

        private void RefreshUI()
        {
            this.txtNumber.Text = Convert.ToString(this.Number);
        }

        private void BtnUp_Click(object sender, RoutedEventArgs e)
        {
            AddNumber();
        }

        private void BtnDown_Click(object sender, RoutedEventArgs e)
        {
            SubtractNumber();
        }

        public void AddNumber()
        {
            // Wraps around: with the range 0 to 9, going up from 9 gives 0.
            if (Number < MaxNumber)
            {
                Number = Number + 1;
            }
            else
            {
                Number = MinNumber;
            }
        }

        public void SubtractNumber()
        {
            // Wraps the other way: going down from 0 gives 9.
            if (Number > MinNumber)
            {
                Number = Number - 1;
            }
            else
            {
                Number = MaxNumber;
            }
        }

        public void TimeUp() {
            var brush= Application.Current.Resources["TimeUpColor"] as System.Windows.Media.SolidColorBrush;
            // If the resource is missing or is not a SolidColorBrush, the cast yields null and the
            // current colour is kept.
            if (brush != null)
            {
                this.txtNumber.Foreground = brush;
            }
        }

        public void Reset()
        {
            var brush = Application.Current.Resources["ChatThemeBlue"] as System.Windows.Media.SolidColorBrush;
            if (brush != null)
            {
                this.txtNumber.Foreground = brush;
            }
        }
    }
}
