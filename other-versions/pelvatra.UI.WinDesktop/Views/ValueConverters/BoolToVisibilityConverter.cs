/*
 * Binding converter from bool to Visibility: true shows, false collapses. ConvertBack maps Visible
 * to true and both Hidden and Collapsed to false. Values of any other type throw
 * ArgumentException, and a null value fails at GetType.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace pelvatra.UI.WinDesktop.Views.ValueConverters
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value.GetType() != typeof(bool))
                throw new ArgumentException("Invalid argument type");

            return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value.GetType() != typeof(Visibility))
                throw new ArgumentException("Invalid argument type");

            Visibility state = (Visibility)value;
            return (state == Visibility.Visible);
        }
    }
}
