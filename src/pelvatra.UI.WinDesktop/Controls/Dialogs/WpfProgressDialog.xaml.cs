/*
 * Metro progress dialog that closes either from its Yes/No buttons or when the bound
 * ProgressDialogDisplayItem raises CloseEvent. Each button hides the dialog first and then runs
 * the matching command on the display item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using pelvatra.Core.Utils;
using pelvatra.Core.ViewModels.DisplayItems;
using pelvatra.Core.Services.Application;

using pelvatra.Core.ViewModels;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Core.Views;

namespace pelvatra.UI.WinDesktop.Controls.Dialogs
{
	/// <summary>
	/// Interaction logic for WpfProgressDialog.xaml
	/// </summary>
	public partial class WpfProgressDialog : BaseMetroDialog
	{	
		MetroWindow baseWindow;

		public WpfProgressDialog(MetroWindow baseWindow)
		{
			this.baseWindow = baseWindow;

			InitializeComponent();

			// DataContext is read when Loaded fires. If it is not a ProgressDialogDisplayItem at
			// that moment, no close handler is attached, and the dialog closes only through its
			// buttons.
			Loaded += (o, e) =>
			{
				var displayItem = DataContext as ProgressDialogDisplayItem;
				if (displayItem != null)
				{
					displayItem.CloseEvent += async () =>
						await DialogManager.HideMetroDialogAsync(baseWindow, this);
				}
			};
		}

		async void YesButton_Click(object sender, RoutedEventArgs e)
		{
			// Awaiting the hide means the command runs only after the dialog has left the window.
			await DialogManager.HideMetroDialogAsync(baseWindow, this);
			var displayItem = DataContext as ProgressDialogDisplayItem;
			if (displayItem != null)
			{
				displayItem.YesButtonClickCommand.Execute(null);
			}
		}

		async void NoButton_Click(object sender, RoutedEventArgs e)
		{
			await DialogManager.HideMetroDialogAsync(baseWindow, this);
			var displayItem = DataContext as ProgressDialogDisplayItem;
			if (displayItem != null)
			{
				displayItem.NoButtonClickCommand.Execute(null);
			}
		}
	}
}
