using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Messenger;
using Cirrious.MvvmCross.Wpf.Views;
using pelvatra.Core;
using pelvatra.Core.Messages;
using pelvatra.Core.Model;
using pelvatra.Core.Services;
using pelvatra.Core.ViewModels;
using pelvatra.UI.WinDesktop.Common;
using pelvatra.UI.WinDesktop.Controls;
using pelvatra.UI.WinDesktop.Controls.Dialogs;
using pelvatra.UserInteractionPlugin.Wpf;

namespace pelvatra.UI.WinDesktop.Views
{
    public partial class GalleryView : MvxWpfView
    {
        private ChooseScanningModeDialog scanningModeDialog;
        private UpdateDialog updateDialog;
        private MetroDialogSettings dialogSettings = new MetroDialogSettings() { AnimateShow = false, AnimateHide = false };

        public GalleryView()
        {
            InitializeComponent();
            Loaded += (object o, RoutedEventArgs e) => 
                {
                    if (ViewModel != null)
                    {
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

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private Task OnShowDialog(GalleryViewModel.DialogType dialogType, object dataContext)
        {
            switch (dialogType)
            {
                case GalleryViewModel.DialogType.ChooseScanningModeDialog:
                    scanningModeDialog = new ChooseScanningModeDialog();
                    scanningModeDialog.DataContext = dataContext;
                    var parentWindow1 = Window.GetWindow(this) as MetroWindow;
                    return DialogManager.ShowMetroDialogAsync(parentWindow1, scanningModeDialog, dialogSettings);
                case GalleryViewModel.DialogType.UpdateDialog:
                    updateDialog = new UpdateDialog();
                    updateDialog.DataContext = dataContext;
                    var parentWindow2 = Window.GetWindow(this) as MetroWindow;
                    return DialogManager.ShowMetroDialogAsync(parentWindow2, updateDialog, dialogSettings);
                case GalleryViewModel.DialogType.DownloadingUpdateDialog:
                    var parentWindow3 = Window.GetWindow(this) as MetroWindow;
                    WpfProgressDialog progressDialog = new WpfProgressDialog(parentWindow3) { DataContext = dataContext };
                    return DialogManager.ShowMetroDialogAsync(parentWindow3, progressDialog, dialogSettings);
                default:
                    throw new Exception("Unknown dialog type");
            }
        }

        private async Task<object> OnHideDialog(GalleryViewModel.DialogType dialogType)
        {
            switch (dialogType)
            {
                case GalleryViewModel.DialogType.ChooseScanningModeDialog:
                    var parentWindow1 = Window.GetWindow(this) as MetroWindow;
                    await DialogManager.HideMetroDialogAsync(parentWindow1, scanningModeDialog);
                    return scanningModeDialog.DataContext;
                case GalleryViewModel.DialogType.UpdateDialog:
                    var parentWindow2 = Window.GetWindow(this) as MetroWindow;
                    await DialogManager.HideMetroDialogAsync(parentWindow2, updateDialog);
                    return updateDialog.DataContext;
                default:
                    throw new Exception("Unknown dialog type");
            }
        }

        private void FlyoutOpenChanged(object sender, RoutedEventArgs e)
        {
            Flyout flyout = sender as Flyout;
            if (flyout != null && !flyout.IsOpen)
                VirtualKeyboard.Hide();
        }

        private void OnGotFocusTextBox(object sender, RoutedEventArgs e)
        {
            VirtualKeyboard.Show();
        }

        private void ChangeLanguageButton_Click(object sender, RoutedEventArgs e)
        {
            InvalidateVisual();
        }

        private void GalleryControl_MouseUp(object sender, MouseButtonEventArgs e)
        {    
            ViewModel.TurnOffAllBundles();
            e.Handled = true;
        }
    }
}
