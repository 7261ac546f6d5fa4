/*
 * WPF binding converter that shows an option value as its trimmed string, with null shown as an
 * empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace jaltatro.CommonControl.Question
{
    /// <summary>
    /// 选项内容显示：去掉首尾空白，空内容显示为空串
    /// </summary>
    public class QuestionOptionContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? "" : value.ToString().Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The edited text is passed back untrimmed.
            return value;
        }
    }
}
