/*
 * Numbers an item by its one-based position in a list supplied through a multi-binding. The number
 * is spelled by NumberToChinese and followed by the enumeration comma "、", and any failure yields
 * the string "-1".
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace jaltatro.CommonControl.AnswerCard
{
    /// <summary>
    /// 多重绑定参数
    ///     values[0]:当前选项
    ///     values[1]:parent的数据源：当前选项的身份 
    /// </summary>
    public class IndexToLineNumChineseConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                dynamic current = values[0];
                dynamic list = values[1];
                // IndexOf is resolved at run time, so values[1] must expose it; an item missing
                // from the list gives index -1, so 0 is passed on for conversion.
                int index = list.IndexOf(current);
                int result = index + 1;
                //序号转为中文
                return Help.NumberConventer.NumberToChinese(result) + "、";
            }
            catch (Exception)
            {
                return "-1";
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
