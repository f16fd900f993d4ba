/*
 * Code-behind for a gallery screen that shows and hides dialogs on its view model's request,
 * drives a virtual keyboard for text input and absorbs touch scroll feedback. Dialog handlers are
 * attached when the DataContext changes and again on Loaded, where they are removed first so the
 * count stays at one. Unloaded detaches them. Show requests accept scan mode, update, progress and
 * license dialogs. Hide requests accept only scan mode and update; they close the instance stored
 * by the last show and return its DataContext.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MvvmCross.Wpf.Views;
using pelvatra.Core.ViewModels;
using pelvatra.Core.ViewModels.DisplayItems;
using pelvatra.UI.WinDesktop.Controls;
using pelvatra.UI.WinDesktop.Controls.Dialogs;
using pelvatra.UserInteractionPlugin.Wpf;

namespace pelvatra.UI.WinDesktop.Views
{
    public partial class GalleryView : MvxWpfView
    {
        /// <summary>
        /// Latest shown scan-mode and update dialogs, read back by OnHideDialog.
        /// </summary>
        private ChooseScanningModeDialog scanningModeDialog;
        private UpdateDialog updateDialog;
        /// <summary>
        /// Animations are off, so dialogs appear and vanish without a transition.
        /// </summary>
        private MetroDialogSettings dialogSettings = new MetroDialogSettings() { AnimateShow = false, AnimateHide = false };

        public GalleryView()
        {
            InitializeComponent();
            Loaded += (object o, RoutedEventArgs e) => 
                {
                    if (ViewModel != null)
                    {
                        // Removing before adding keeps one handler each, even after an earlier
                        // DataContext subscription or a repeated Loaded; OnViewLoaded then runs on
                        // every load.
                        ViewModel.ShowDialogAsync -= OnShowDialog;
                        ViewModel.HideDialogAsync -= OnHideDialog;
                        ViewModel.ShowDialogAsync += OnShowDialog;
                        ViewModel.HideDialogAsync += OnHideDialog;
                        ViewModel.OnViewLoaded();
                    }
                };
            Unloaded += (object o, RoutedEventArgs e) => 
                {
                    ViewModel.ShowDialogAsync -= OnShowDialog;
                    ViewModel.HideDialogAsync -= OnHideDialog;
                };
        }

        public new GalleryViewModel ViewModel
        {
            get { return (GalleryViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        /// <summary>
        /// Moves the dialog handlers from the old view model to the new one; a null value or one of
        /// another type is skipped.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property.Name == "DataContext")
            {
                GalleryViewModel oldViewModel = e.OldValue as GalleryViewModel;
                GalleryViewModel newViewModel = e.NewValue as GalleryViewModel;
                if (oldViewModel != null)
                {
                    oldViewModel.ShowDialogAsync -= OnShowDialog;
                    oldViewModel.HideDialogAsync -= OnHideDialog;
                }
                if (newViewModel != null)
                {
                    newViewModel.ShowDialogAsync += OnShowDialog;
                    newViewModel.HideDialogAsync += OnHideDialog;
                }
            }
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Handling the event turns off WPF's boundary feedback, which otherwise shifts the window
        /// when a touch pan reaches the end of the scroll range.
        /// </summary>
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Each case builds a new dialog bound to the given data context and shows it on the
        /// containing MetroWindow.
        /// </summary>
        private async Task OnShowDialog(GalleryViewModel.DialogType dialogType, object dataContext)
        {
            switch (dialogType)
            {
                case GalleryViewModel.DialogType.ScanMode:
                    scanningModeDialog = new ChooseScanningModeDialog();
                    scanningModeDialog.DataContext = dataContext;
                    var parentWindow1 = Window.GetWindow(this) as MetroWindow;
                    await DialogManager.ShowMetroDialogAsync(parentWindow1, scanningModeDialog, dialogSettings);
                    break;
                case GalleryViewModel.DialogType.Update:
                    updateDialog = new UpdateDialog();
                    updateDialog.DataContext = dataContext;
                    var parentWindow2 = Window.GetWindow(this) as MetroWindow;
                    await DialogManager.ShowMetroDialogAsync(parentWindow2, updateDialog, dialogSettings);
                    break;
                // No reference is stored, so this dialog cannot be closed through OnHideDialog.
                case GalleryViewModel.DialogType.ProgressDialog:
                    var parentWindow3 = Window.GetWindow(this) as MetroWindow;
                    WpfProgressDialog progressDialog = new WpfProgressDialog(parentWindow3) { DataContext = dataContext };
                    await DialogManager.ShowMetroDialogAsync(parentWindow3, progressDialog, dialogSettings);
                    break;
                // Shows the dialog, waits for the display item to signal close, then hides it, so
                // the task ends only after it has closed; the data context must be a
                // LicenseDialogDisplayItem, or the cast throws.
                case GalleryViewModel.DialogType.License:
                    var parentWindow4 = Window.GetWindow(this) as MetroWindow;
                    LicenseDialog licenseDialog = new LicenseDialog() { DataContext = dataContext };
                    await DialogManager.ShowMetroDialogAsync(parentWindow4, licenseDialog, dialogSettings);
                    await ((LicenseDialogDisplayItem)dataContext).WaitForCloseAsync();
                    await DialogManager.HideMetroDialogAsync(parentWindow4, licenseDialog);
                    break;
                default:
                    throw new Exception("Unknown dialog type");
            }
        }

        /// <summary>
        /// Hides the last dialog of the given type and returns its DataContext so the caller can
        /// read what was set while it was open; any type other than ScanMode or Update throws.
        /// </summary>
        private async Task<object> OnHideDialog(GalleryViewModel.DialogType dialogType)
        {
            switch (dialogType)
            {
                case GalleryViewModel.DialogType.ScanMode:
                    var parentWindow1 = Window.GetWindow(this) as MetroWindow;
                    await DialogManager.HideMetroDialogAsync(parentWindow1, scanningModeDialog);
                    return scanningModeDialog.DataContext;
                case GalleryViewModel.DialogType.Update:
                    var parentWindow2 = Window.GetWindow(this) as MetroWindow;
                    await DialogManager.HideMetroDialogAsync(parentWindow2, updateDialog);
                    return updateDialog.DataContext;
                default:
                    throw new Exception("Unknown dialog type");
            }
        }

        /// <summary>
        /// The keyboard is hidden only when a flyout closes; opening one does nothing here.
        /// </summary>
        private void FlyoutOpenChanged(object sender, RoutedEventArgs e)
        {
            Flyout flyout = sender as Flyout;
            if (flyout != null && !flyout.IsOpen)
                VirtualKeyboard.Hide();
        }

        /// <summary>
        /// Any text box that gains focus brings up the keyboard.
        /// </summary>
        private void OnGotFocusTextBox(object sender, RoutedEventArgs e)
        {
            VirtualKeyboard.Show();
        }

        /// <summary>
        /// Forces a redraw after the language changes.
        /// </summary>
        private void ChangeLanguageButton_Click(object sender, RoutedEventArgs e)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Clicking the gallery turns off all bundles, and marking the event handled stops it from
        /// bubbling further.
        /// </summary>
        private void GalleryControl_MouseUp(object sender, MouseButtonEventArgs e)
        {    
            ViewModel.TurnOffAllBundles();
            e.Handled = true;
        }
    }
}
