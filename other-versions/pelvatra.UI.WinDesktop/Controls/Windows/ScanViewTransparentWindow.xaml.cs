/*
 * Transparent, always-maximized scanning window that mirrors its window state to its owner and
 * closes the owner unless closed through CloseWithoutExit. At construction the content grid is
 * scaled to the primary screen. When its DataContext becomes a ScanningViewModel, the view model's
 * quit-dialog delegates are wired to show and hide a StopScanningDialog on this window.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows;

namespace pelvatra.UI.WinDesktop.Controls.Windows
{
    /// <summary>
    /// Interaction logic for ScanViewTransparentWindow.xaml
    /// </summary>
    public partial class ScanViewTransparentWindow : MetroWindow
    {
        private bool needToCloseParentWindow = true;

        /// <summary>
        /// Disables show and hide animations for the quit dialog.
        /// </summary>
        private MetroDialogSettings dialogSettings = new MetroDialogSettings
        {
            AnimateShow = false,
            AnimateHide = false
        };

		/// <summary>
		/// Holds the last dialog shown so HideQuitDialog hides that same instance; null until
		/// ShowQuitDialog has run.
		/// </summary>
		private Dialogs.StopScanningDialog stopScanningDialog;

        public ScanViewTransparentWindow()
        {
            InitializeComponent();

            this.AllowsTransparency = true;
            this.SourceInitialized += (o, e) =>
                pelvatra.Windows.Services.SystemServices.WindowUtility.PreventMovingWindow(this);
            // Runs right after InitializeComponent, relying on Width and Height set in XAML.
            SetContentGridSize();
            this.StateChanged += (o, e) =>
            {
                if (this.WindowState == System.Windows.WindowState.Normal)
                {
                    this.WindowState = System.Windows.WindowState.Maximized;
                }

                if (this.Owner != null)
                {
                    this.Owner.WindowState = this.WindowState;
                }
            };
            this.Closing += (o, e) =>
            {
                if (needToCloseParentWindow && this.Owner != null)
                {
                    this.Owner.Close();
                }
            };

            // Attaches the handlers whenever the DataContext becomes a ScanningViewModel.
            this.DataContextChanged += (o, e) =>
            {
                var viewModel = this.DataContext as Core.ViewModels.ScanningViewModel;
                if (viewModel != null)
                {
                    // The view model passes the item to show and receives the Task of showing the
                    // dialog.
                    viewModel.ShowQuitDialog += displayItem => {
                        stopScanningDialog = new Dialogs.StopScanningDialog(displayItem);
                        return this.ShowMetroDialogAsync(stopScanningDialog, dialogSettings);
                    };

                    viewModel.HideQuitDialog += () => {
                        return this.HideMetroDialogAsync(stopScanningDialog);
                    };
                }
            };


        }

        /// <summary>
        /// Focuses the owner first, then clears the flag so the Closing handler leaves it open.
        /// </summary>
        public void CloseWithoutExit()
        {
            if(this.Owner != null)
            {
                this.Owner.Focus();
            }
            needToCloseParentWindow = false;
            this.Close();
        }

        /// <summary>
        /// Scales by the smaller ratio to keep proportions: a 1280x720 grid on a 1920x1200 screen
        /// gives ratios 1.5 and 1.67, scale 1.5, size 1920x1080.
        /// </summary>
        public void SetContentGridSize()
        {
            var screenWidth = SystemParameters.PrimaryScreenWidth;
            var screenHeight = SystemParameters.PrimaryScreenHeight;
            var scale = Math.Min(screenWidth / contentGrid.Width, screenHeight / contentGrid.Height);

            contentGrid.Height *= scale;
            contentGrid.Width *= scale;
        }

    }
}
