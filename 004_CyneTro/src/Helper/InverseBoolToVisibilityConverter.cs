/*
 * Binding converter that maps true to Collapsed and everything else, including null and non-bool
 * values, to Visible. ConvertBack returns true only for Collapsed, so Hidden maps back to false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyneTro.Helper
{
    public class InverseBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool v1 && (v1 == true)) return Visibility.Collapsed;
            else return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility v2 && (v2 == Visibility.Collapsed)) return true;
            else return false;
        }
    }
}
