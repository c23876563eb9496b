/*
 * Converts a count string from TaskResultShow, such as "3个", into a Visibility. "ShowError" is
 * visible unless the count is "0个", and "ShowSuc" is visible only when it is "0个". A null value, a
 * non-string parameter or any other parameter gives Collapsed. ConvertBack throws, so it works
 * one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using TelneTor.Data;

namespace TelneTor.Pages.OldCom
{
    /// <summary>
    /// TaskResultConver
    /// </summary>
    public class TaskResultConver : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(parameter is string))
            {
                return Visibility.Collapsed;
            }
            switch (parameter as string)
            {
                case "ShowError": return ((string)value).Equals("0个") ? Visibility.Collapsed : Visibility.Visible;
                case "ShowSuc": return ((string)value).Equals("0个") ? Visibility.Visible : Visibility.Collapsed;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
