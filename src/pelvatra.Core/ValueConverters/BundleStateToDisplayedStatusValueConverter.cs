/*
 * Turns a bundle state into status text for a DataBundleDisplayItem passed as the converter
 * parameter: idle or finished bundles show their creation date, any other state shows the item's
 * DisplayStatus, and a missing item gives empty text.
 */
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.ViewModels.DisplayItems;
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace pelvatra.Core.ValueConverters
{
	public class BundleStateToDisplayedStatusValueConverter : MvxValueConverter<BundleState, string>
	{
		protected override string Convert(BundleState value, Type targetType, object parameter, CultureInfo culture)
		{
			var dataBundleDI = parameter as DataBundleDisplayItem;
			if (dataBundleDI == null)
				return string.Empty;

			if (value == BundleState.Idle || value == BundleState.Finished)
				return dataBundleDI.Bundle.CreatedDate.ToString();

			return dataBundleDI.DisplayStatus;
		}
	}
}
