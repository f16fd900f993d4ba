/*
 * WPF binding converter that maps bool values to Visibility and back.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace pelvatra.UI.WinDesktop.Views.ValueConverters {
    public class BoolToVisibilityConverter : IValueConverter {


        #region IValueConverter implementation

        /// <summary>
        /// true gives Visible and false gives Collapsed. Any non-bool value throws
        /// ArgumentException, and null throws from GetType.
        /// </summary>
        public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value.GetType () != typeof(bool)) {
                throw new ArgumentException ("Invalid argument type");
            }
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Only Visible maps back to true; Hidden and Collapsed both give false.
        /// </summary>
        public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value.GetType () != typeof(Visibility)) {
                throw new ArgumentException ("Invalid argument type");
            }
            return (Visibility)value == Visibility.Visible;
        }

        #endregion
    }
}
