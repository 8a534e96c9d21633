/*
 * One-way converter that wraps a single selected item in a one-element list, so it can be bound to
 * an ItemsSource. A null value gives null, and converting back throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace CyneTro.Helper
{
    class SelectedItemToItemsSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {     
                return null;
            }

            return new List<object>() { value };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
