/*
 * Keeps a maximized, transparent scanning window tied to its owner window and shows the
 * stop-scanning dialog when the view model asks. Restoring the window forces it back to maximized,
 * and its state is copied to the owner, so minimizing one minimizes both. Closing it also closes
 * the owner unless CloseWithoutExit cleared needToCloseParentWindow first.
 */
using pelvatra.UI.WinDesktop.Controls.Dialogs;
using pelvatra.Windows.Services.SystemServices;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows;

namespace pelvatra.UI.WinDesktop.Controls.Windows
{
    public partial class ScanViewTransparentWindow
    {
        bool needToCloseParentWindow;
        StopScanningDialog stopScanningDialog;
        MetroDialogSettings dialogSettings = new MetroDialogSettings { AnimateHide = false, AnimateShow = false };

        public void CloseWithoutExit()
        {
            if (Owner != null)
                Owner.Focus();
            needToCloseParentWindow = false;
            Close();
        }

        public ScanViewTransparentWindow()
        {
            needToCloseParentWindow = true;
            InitializeComponent();

            AllowsTransparency = true;
            // The native window handle exists once SourceInitialized fires, so the move
            // restriction is applied there.
            SourceInitialized += (o, e) => WindowUtility.PreventMovingWindow(this);
            SetContentGridSize();
            StateChanged += (o, e) =>
            {
                if (WindowState == WindowState.Normal)
                    WindowState = WindowState.Maximized;

                if (Owner != null)
                    Owner.WindowState = WindowState;
            };
            Closing += (o, e) =>
            {
                if (needToCloseParentWindow && Owner != null)
                    Owner.Close();
            };
            DataContextChanged += (o, e) =>
            {
                // Handlers are added each time the data context becomes a ScanningViewModel.
                // HideQuitDialog hides whichever dialog ShowQuitDialog created last.
                var viewModel = this.DataContext as Core.ViewModels.ScanningViewModel;
                if (viewModel != null)
                {
                    viewModel.ShowQuitDialog += displayItem =>
                    {
                        stopScanningDialog = new StopScanningDialog(displayItem);
                        return this.ShowMetroDialogAsync(stopScanningDialog, dialogSettings);
                    };
                    viewModel.HideQuitDialog += () => this.HideMetroDialogAsync(stopScanningDialog);
                }
            };
        }

        public void SetContentGridSize()
        {
            // Scales the grid evenly to fit the primary screen: an 800x600 grid on 1920x1080 gives
            // ratios 2.4 and 1.8, uses 1.8 and becomes 1440x1080. A second call finds a ratio of 1
            // and leaves the size unchanged.
            double maxWidth = SystemParameters.PrimaryScreenWidth;
            double maxHeight = SystemParameters.PrimaryScreenHeight;
            var ratio = Math.Min(maxWidth / contentGrid.Width, maxHeight / contentGrid.Height);
            contentGrid.Height *= ratio;
            contentGrid.Width *= ratio;
        }
    }
}
