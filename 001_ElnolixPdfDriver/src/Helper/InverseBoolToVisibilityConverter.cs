/*
 * Maps true to Collapsed and everything else to Visible for WPF bindings, and maps back only
 * Collapsed to true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Elnolix.PdfDriver.Helper
{
    public class InverseBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, false and non-bool values all produce Visible.
            if ((value is bool) && ((bool)value))
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both Visible and Hidden convert back to false.
            if (value is Visibility && (Visibility)value == Visibility.Collapsed)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
