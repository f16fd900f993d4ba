/*
 * Metro dialog shown inside the window passed to the constructor, presenting a URL the user can
 * copy. The confirm button first hides the dialog and then runs the bound display item's
 * YesButtonClickCommand, if both exist.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using pelvatra.Core.Utils;
using pelvatra.Core.ViewModels.DisplayItems;
using pelvatra.Core.Services.Application;

using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Clipboard = System.Windows.Forms.Clipboard;

namespace pelvatra.UI.WinDesktop.Controls.Dialogs
{
	/// <summary>
	/// Interaction logic for SketchfabProgressDialog.xaml
	/// </summary>
	public partial class SketchfabProgressDialog : BaseMetroDialog
	{	
		/// <summary>
		/// HideMetroDialogAsync needs the same window the dialog was shown on.
		/// </summary>
		MetroWindow baseWindow;

		public SketchfabProgressDialog(MetroWindow baseWindow)
		{
			this.baseWindow = baseWindow;
			InitializeComponent();
		}

		async void Button_Click(object sender, RoutedEventArgs e)
		{
			await DialogManager.HideMetroDialogAsync(baseWindow, this);
			var displayItem = DataContext as SketchfabProgressDialogDisplayItem;
			if (displayItem != null && displayItem.YesButtonClickCommand != null)
			{
				displayItem.YesButtonClickCommand.Execute(null);
			}
		}

        private void urlTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Refocusing and selecting all on every change leaves the whole URL ready to copy.
            this.urlTextBox.Focus();
            this.urlTextBox.SelectAll();
        }

        private void CopyToClipboard_Button_Click(object sender, RoutedEventArgs e)
        {
            // Uses the Windows Forms clipboard through the alias declared above.
            Clipboard.SetText(this.urlTextBox.Text);
        }
    }
}
