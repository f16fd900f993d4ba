/*
 * Code-behind for the 3D model viewer. It hosts an OpenGL control in a Windows Forms host and
 * shows the view model's controls in a separate transparent WPF window owned by the host window.
 * The constructor creates one ModelRenderer, registers it as the IModelViewer singleton and hands
 * it to the OpenGLControl, so code that resolves IModelViewer uses the same renderer the control
 * draws with. Loaded opens the overlay window and Unloaded closes it and disposes the control.
 * Every view model property change repaints the control, and ShowDialog requests open progress
 * dialogs on the overlay window.
 */
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using MvvmCross.Wpf.Views;
using MvvmCross.Platform;
using pelvatra.Core.Graphics;
using pelvatra.OpenGL.Win;
using pelvatra.UI.WinDesktop.Controls;
using pelvatra.UI.WinDesktop.Controls.Dialogs;
using pelvatra.UI.WinDesktop.Controls.Windows;
using pelvatra.Core.ViewModels;

namespace pelvatra.UI.WinDesktop.Views {
    public partial class ModelViewerView : MvxWpfView {
        private ModelViewTransparentWindow propertiesWindow;

        private OpenGLControl openGLControl;

        private MahApps.Metro.Controls.Dialogs.MetroDialogSettings dialogSettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings {
            AnimateShow = false,
            AnimateHide = false
        };
        public new ModelViewerViewModel ViewModel {
            get { return (ModelViewerViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        public ModelViewerView () {
            InitializeComponent ();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Register ModelRenderer
            var modelRenderer = new ModelRenderer ();
            Mvx.RegisterSingleton<IModelViewer> (modelRenderer);
            openGLControl = new OpenGLControl (modelRenderer);
            winFormsHost.Child = openGLControl;
        }

        private void OnLoaded (object sender, RoutedEventArgs args) {
            // Create WPF view into separate window above OpenGL control
            propertiesWindow = new ModelViewTransparentWindow ();
            // An owned window stays above its owner and is minimized along with it, which keeps
            // the overlay on top of the OpenGL content.
            propertiesWindow.Owner = Window.GetWindow (this);
            propertiesWindow.DataContext = ViewModel;
            propertiesWindow.Show ();
        }

        private void OnUnloaded (object sender, RoutedEventArgs args) {
            if (propertiesWindow != null) {
                propertiesWindow.CloseWithoutExit ();
            }
            // Releases the OpenGL control that the constructor created.
            openGLControl.Dispose ();
        }

        /// <summary>
        /// Moves the ShowDialog and PropertyChanged handlers from the old view model to the new
        /// one. Values that are not a ModelViewerViewModel are skipped by the as casts.
        /// </summary>
        protected override void OnPropertyChanged (DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged (e);
            if (e.Property.Name == "DataContext") {
                ModelViewerViewModel oldModel = e.OldValue as ModelViewerViewModel;
                ModelViewerViewModel newModel = e.NewValue as ModelViewerViewModel;

                if (oldModel != null) {
                    oldModel.ShowDialog -= OnShowDialog;
                    oldModel.PropertyChanged -= OnViewModelPropertyChanged;
                }

                if (newModel != null) {
                    newModel.ShowDialog += OnShowDialog;
                    newModel.PropertyChanged += OnViewModelPropertyChanged;
                }
            }
        }

        private void OnViewModelPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Invalidate queues a repaint, so any view model property change redraws the scene.
            openGLControl.Invalidate ();
        }

        /// <summary>
        /// Declared async void because it is an event handler. Each dialog type picks its dialog
        /// class, binds it to displayItem, and shows it on the overlay window created in OnLoaded.
        /// Types not listed are ignored.
        /// </summary>
        private async void OnShowDialog (ModelViewerViewModel.DialogType dialogType, object displayItem) {
            switch (dialogType) {
                case ModelViewerViewModel.DialogType.ProgressDialog:
                {
                    var metroDialog = new WpfProgressDialog (propertiesWindow);
                    metroDialog.DataContext = displayItem;
                    await DialogManager.ShowMetroDialogAsync (propertiesWindow, metroDialog, dialogSettings);
                    break;
                }
                case ModelViewerViewModel.DialogType.SketchfabProgressDialog:
                {
                    var metroDialog = new SketchfabProgressDialog (propertiesWindow);
                    metroDialog.DataContext = displayItem;
                    await DialogManager.ShowMetroDialogAsync (propertiesWindow, metroDialog, dialogSettings);
                    break;
                }
            }
        }
    }
}
