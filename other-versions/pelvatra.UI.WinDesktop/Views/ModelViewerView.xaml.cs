/*
 * Hosts an OpenGL model renderer in a WinForms host and floats a transparent properties window
 * over it. The renderer is registered in the MvvmCross container as IModelViewer, so other code
 * resolving that interface draws into this view's control. On load the properties window is
 * created, owned by the host window and bound to the same view model; on unload it is closed and
 * the OpenGL control is disposed. The view model's ShowDialog event is wired whenever the
 * DataContext changes and opens a progress dialog over the properties window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Wpf.Views;
using pelvatra.Core.Graphics;
using pelvatra.Core.ViewModels;
using pelvatra.OpenGL.Win;
using pelvatra.UI.WinDesktop.Controls;
using pelvatra.UI.WinDesktop.Controls.Dialogs;
using pelvatra.UI.WinDesktop.Controls.Windows;
using MahApps.Metro.Controls.Dialogs;

namespace pelvatra.UI.WinDesktop.Views
{
    /// <summary>
    /// Interaction logic for ModelViewerView.xaml
    /// </summary>
    public partial class ModelViewerView : MvxWpfView
    {
        // This dialog settings are used to make show/hide animations off
        private MetroDialogSettings dialogSettings = new MetroDialogSettings() { AnimateHide = false, AnimateShow = false };

        /// <summary>
        /// Created in OnLoaded; dialogs are shown on it, so a ShowDialog event before Loaded would
        /// find it null.
        /// </summary>
        private ModelViewTransparentWindow propertiesWindow;
        private OpenGLControl openGLControl;

        public new ModelViewerViewModel ViewModel
        {
            get { return (ModelViewerViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        public ModelViewerView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            ModelRenderer modelRenderer = new ModelRenderer();
            Mvx.RegisterSingleton<IModelViewer>(modelRenderer);
            // The control keeps the renderer that is registered above, so the registered service
            // and the drawn output are one instance.
            openGLControl = new OpenGLControl(modelRenderer);
            winFormsHost.Child = openGLControl;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            propertiesWindow = new ModelViewTransparentWindow();
            propertiesWindow.Owner = Window.GetWindow(this);
            propertiesWindow.DataContext = ViewModel;
            propertiesWindow.Show();
        }

        private void OnUnloaded(object sender, EventArgs args)
        {
            // CloseWithoutExit closes only the overlay, leaving the main window open.
            if (propertiesWindow != null)
                propertiesWindow.CloseWithoutExit();

            openGLControl.Dispose();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Moving the handler from the old view model to the new one keeps a replaced view
            // model from opening dialogs here and avoids a second subscription on the same one.
            if (e.Property.Name == "DataContext")
            {
                ModelViewerViewModel oldDataContext = e.OldValue as ModelViewerViewModel;
                ModelViewerViewModel newDataContext = e.NewValue as ModelViewerViewModel;

                if (oldDataContext != null)
                    oldDataContext.ShowDialog -= OnShowDialog;

                if (newDataContext != null)
                    newDataContext.ShowDialog += OnShowDialog;
            }
        }

        /// <summary>
        /// Chooses the dialog type from the event, binds it to the item passed in, and shows it
        /// without animations; any other dialog type is ignored.
        /// </summary>
        private async void OnShowDialog(ModelViewerViewModel.DialogType dialogType, object displayItem)
        {
            switch (dialogType)
            {
                case ModelViewerViewModel.DialogType.NoneDialog:
                    WpfProgressDialog progressDialog = new WpfProgressDialog(propertiesWindow);
                    progressDialog.DataContext = displayItem;
                    await DialogManager.ShowMetroDialogAsync(propertiesWindow, progressDialog, dialogSettings);
                    break;

                case ModelViewerViewModel.DialogType.Sketchfab:
                    SketchfabProgressDialog sketchfabDialog = new SketchfabProgressDialog(propertiesWindow);
                    sketchfabDialog.DataContext = displayItem;
                    await DialogManager.ShowMetroDialogAsync(propertiesWindow, sketchfabDialog, dialogSettings);
                    break;

                default:
                    break;
            }
        }
    }
}
