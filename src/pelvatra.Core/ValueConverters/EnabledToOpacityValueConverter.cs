/*
 * Maps true to full opacity 1.0 and false to half opacity 0.5; only the forward direction is
 * overridden.
 */
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace pelvatra.Core.ValueConverters
{
	public class EnabledToOpacityValueConverter : MvxValueConverter<bool, double>
	{
		protected override double Convert(bool value, Type targetType, object parameter, CultureInfo culture)
		{
			return value ? 1.0 : 0.5;
		}
	}
}
