/*
 * Two WPF converters that turn a numeric state into button colors, visibilities and label text,
 * with the converter parameter choosing the output. PageUpdateConver maps a single value, treating
 * 0 as one case and every other value as the other. PageUpMultiValueConverter reads the state from
 * values[0], plus values[1] for the cancel label and values[2] for a progress percentage. Neither
 * converts back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TelneTor.Dialog
{
    public class PageUpdateConver : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(parameter is string))
            {
                return Visibility.Collapsed;
            }

            if (((string)parameter).Equals("CoOkBtn"))
            {
                // Equals(0) matches only a boxed int zero; any other value, including a different
                // numeric type holding 0, takes the non-zero branch.
                if (value.Equals(0))
                {
                    return "#FF3482FF";
                }

                return "Transparent";
            }

            if (((string)parameter).Equals("ViCancelBtn"))
            {
                if (value.Equals(0))
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;
            }

            // ViCancelBtn and ViForce hide with Hidden, which keeps layout space, while ViPro uses
            // Collapsed; ViForce is the inverse of ViCancelBtn.
            if (((string)parameter).Equals("ViPro"))
            {
                if (value.Equals(0))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }

            if (((string)parameter).Equals("ViForce"))
            {
                if (value.Equals(0))
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class PageUpMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is compared through string.Equals, so a non-string parameter matches
            // neither branch.
            if ("ProLabel".Equals(parameter))
            {
                if (values[0].Equals(0))
                {
                    return "立即更新";
                }
                if (values[0].Equals(1))
                {
                    // State 1 shows progress from values[2]: a value of 37 gives "37%".
                    return $"{values[2]}%";
                }
                if (values[0].Equals(2))
                {
                    return "继续";
                }
                if (values[0].Equals(3))
                {
                    return "安装中";
                }
                // Any other state, or a value not yet bound, gives an empty label.
                return "";
            }
            else if ("CancelLabel".Equals(parameter))
            {
                // The cancel label has text only in state 0, and its text changes when values[1]
                // equals int 1.
                if (values[0].Equals(0))
                {
                    if (values[1].Equals(1))
                    {
                        return "退出应用";
                    }
                    return "取消";
                }
                return "";
            }

            // Any other parameter reaches this cast; it throws if values[0] or values[1] is not a
            // string or null.
            return !string.IsNullOrEmpty((string)values[0]) && string.IsNullOrEmpty((string)values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
