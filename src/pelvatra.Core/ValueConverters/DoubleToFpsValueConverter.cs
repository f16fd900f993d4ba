/*
 * Formats a frame rate with two decimals, so 29.976 becomes "29.98 FPS"; the current culture picks
 * the decimal separator.
 */
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace pelvatra.Core.ValueConverters
{
	public class DoubleToFpsValueConverter : MvxValueConverter<double, string>
	{
		protected override string Convert(double value, Type targetType, object parameter, CultureInfo culture)
		{
			return string.Format("{0:0.00} FPS", value);
		}
	}
}
