/*
 * Turns bound values into what the directory views show, choosing the conversion by the binding's
 * string parameter: a check-state icon URI, a type icon URI, a readable size, a popup height, or a
 * visibility or enabled flag from a string. A null value, a non-string parameter or an unknown
 * parameter all give Visibility.Collapsed. Only one-way use works, because ConvertBack throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using TelneTor.MsgManager;
using TelneTor.Utils;

/// <summary>
/// DirDataConver
/// </summary>
namespace TelneTor.Pages.OldCom
{
    public class DirDataConver : IValueConverter
    {
        /// <summary>
        /// Icon names indexed by the bound type value, so that value must be 0 to 5.
        /// </summary>
        private static readonly string[] DirIcon = new string[]
        {
            "icon_dir_driver",
            "icon_dir_blue",
            "icon_file",
            "icon_dir_user",
            "icon_dir_app",
            "icon_dir_set"
        };
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value == null || !(parameter is string))
            {
                return Visibility.Collapsed;
            }
            if (((string)parameter).Equals("DirStateIcon"))
            {
                // 1 maps to "on", 2 to "su", and any other number to "off"; for example 2 gives
                // icon_check_su.png.
                string state = (int)value == 1 ? "on" : ((int)value == 2 ? "su" : "off");
                return "pack://application:,,,/MPCmover;component/Resource/icon_check_" + state + ".png";
            }
            if (((string)parameter).Equals("DirTypeIcon"))
            {
                string iconFile = DirIcon[(int)value];
                return "pack://application:,,,/MPCmover;component/Resource/" + iconFile + ".png";
            }
            if (((string)parameter).Equals("SizeStr"))
            {
                return FileTools.GetSizeStr((long)value);
            }
            if (((string)parameter).Equals("PopHeight"))
            {
                // One driver gives 44, more than two give 124, and any other count, including 0 or
                // 2, gives 68.
                return ((List<DriverInfo>)value).Count == 1 ? 44 : ((((List<DriverInfo>)value).Count > 2) ? 124 : 68);
            }

            if (((string)parameter).Equals("NeedTimeShow"))
            {
                return string.IsNullOrEmpty((string)value)?Visibility.Collapsed: Visibility.Visible;
            }
            if (((string)parameter).Equals("StarEnable"))
            {
                // Returns a bool rather than a Visibility, so it suits an IsEnabled binding.
                return !string.IsNullOrEmpty((string)value);
            }
            return Visibility.Collapsed;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
