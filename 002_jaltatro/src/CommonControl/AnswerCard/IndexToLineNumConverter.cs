/*
 * Numbers an item by its one-based position in a list supplied through a multi-binding, as plain
 * digits. For example, the third question of the parent's list shows as "3".
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace jaltatro.CommonControl.AnswerCard
{
    /// <summary>
    /// 多重绑定参数
    /// 1、右侧根据题号响应 1、2、3这样数字（数量来源于parentData
    ///     values[0]:当前选项
    ///     values[1]:parent的数据源：当前选项的身份  eg：parentData.lstQuestion
    /// </summary>
    public class IndexToLineNumConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                dynamic current = values[0];
                dynamic list = values[1];
                // IndexOf is bound dynamically, so an item absent from the list shows "0", while a
                // null list or one without IndexOf throws and shows "-1".
                int index = list.IndexOf(current);
                int result = index + 1;
                return result.ToString();
            }
            catch (Exception)
            {
                return "-1";
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
