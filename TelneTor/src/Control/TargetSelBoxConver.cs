/*
 * Maps bound values for a target selector to a label color, an up or down icon path, or a reduced
 * popup list height, chosen by the converter parameter string. Each branch casts the value to the
 * type it expects: an int for colors and heights, and a bool for the icon. Anything unmatched
 * gives Visibility.Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TelneTor.Control
{
    //行状态转换箭头数据绑定转换器
    public class TargetSelBoxConver : IValueConverter
    {
        public string GetIconPath(bool value)
        {
            // True gives icon_file_up.png and false gives icon_file_down.png.
            return "pack://application:,,,/MPCmover;component/Resource/icon_file_" + (value ? "up.png" : "down.png");
        }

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

            if (((string)parameter).Equals("LabelColor"))
            {
                // The int is compared with Main.DirStatus values cast to int. Statuses other than
                // Include and Part share the default color.
                switch ((int)value)
                {
                    case (int)Main.DirStatus.Include:
                        return "#666666";
                    case (int)Main.DirStatus.Part:
                        return "#FA311B";
                    default:
                        return "#333333";
                }
            }

            if (((string)parameter).Equals("IconPath"))
            {
                return GetIconPath((bool)value);
            }

            if (((string)parameter).Equals("PopListHeight"))
            {
                // Returns a boxed int ten below the input; for example, 200 becomes 190.
                return (int)value-10;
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
            // This throws, so bindings using this converter must stay one-way.
            throw new NotImplementedException();
        }
    }
}
