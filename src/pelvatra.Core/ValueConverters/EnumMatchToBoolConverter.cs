/*
 * Compares an enum value's text with the parameter, ignoring case, so Export against "export"
 * gives true; ConvertBack parses the parameter back into targetType.
 */
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace pelvatra.Core.ValueConverters
{
	public class EnumMatchToBoolConverter : MvxValueConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null || parameter == null)
			{
				return false;
			}

			string checkValue = value.ToString();
			string targetValue = parameter.ToString();
			return checkValue.Equals(targetValue, StringComparison.OrdinalIgnoreCase);
		}

		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only true writes back; false or a non-bool gives null, and Enum.Parse throws if the
			// parameter names no member of targetType.
			if (parameter == null || !(value is bool) || !(bool)value)
			{
				return null;
			}
			string targetValue = parameter.ToString();
			return Enum.Parse(targetType, targetValue);
		}
	}
}
