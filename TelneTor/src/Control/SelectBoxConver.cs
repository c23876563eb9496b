/*
 * Turns a bool into either a label color string or an arrow icon path for the selector, with the
 * converter parameter naming which one. Unknown parameters, a null value or a non-string parameter
 * give Visibility.Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TelneTor.Control
{
    //行状态转换箭头数据绑定转换器
    public class SelectBoxConver : IValueConverter
    {

        /// <summary>
        /// 转换绑定的数据
        /// </summary>
        /// <param name="value">需要实际绑定的值</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"> 要返回的值</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(parameter is string))
            {
                return Visibility.Collapsed;
            }

            // Both named branches cast the value to bool, so a value of any other type throws
            // InvalidCastException.
            if (((string)parameter).Equals("LabelColor"))
            {
                if (!(bool)value)
                {
                    return "#333333";
                }
                else
                {
                    return "#666666";
                }

            }
            else if (((string)parameter).Equals("IconPath"))
            {
                // True gives the plain icon and false the "_dis" variant; for example, false ends
                // in icon_arrow_down_dis.png.
                return "pack://application:,,,/MPCmover;component/Resource/icon_arrow_down" + ((bool)value ? ".png" : "_dis.png");
            }

            return Visibility.Collapsed;
        }

        /// <summary>
        /// 不会被调用
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This throws, so any binding using this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}
