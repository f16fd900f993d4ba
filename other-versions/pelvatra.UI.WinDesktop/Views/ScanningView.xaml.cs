/*
 * Hosts an OpenGL scan renderer and a transparent overlay window bound to the scanning view model,
 * and intercepts closing of the host window. The renderer is registered as IScanRenderer in the
 * MvvmCross container. While the view is loaded the display is kept from idling; unloading
 * reverses that, unhooks Closing, closes the overlay and disposes the OpenGL control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Wpf.Views;
using pelvatra.Core.Graphics;
using pelvatra.Core.ViewModels;
using pelvatra.OpenGL.Win;
using pelvatra.UI.WinDesktop.Controls;
using pelvatra.UI.WinDesktop.Controls.Windows;
using pelvatra.Windows.Services;

namespace pelvatra.UI.WinDesktop.Views
{
    /// <summary>
    /// Interaction logic for ScanningView.xaml
    /// </summary>
    public partial class ScanningView : MvxWpfView
    {
        /// <summary>
        /// Stored so OnUnloaded can remove the same Closing handler it added.
        /// </summary>
        private Window currentWindow;
        private ScanViewTransparentWindow upperWindow;
        private OpenGLControl openGLControl;

        public new ScanningViewModel ViewModel
        {
            get { return (ScanningViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        public ScanningView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            ScanRenderer scanRenderer = new ScanRenderer();
            Mvx.RegisterSingleton<IScanRenderer>(scanRenderer);
            openGLControl = new OpenGLControl(scanRenderer);
            winFormsHost.Child = openGLControl;
        }
        
        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            currentWindow = Window.GetWindow(this);
            if (currentWindow != null)
                currentWindow.Closing += OnApplicationClosing;

            upperWindow = new ScanViewTransparentWindow();
            upperWindow.DataContext = ViewModel;
            upperWindow.Owner = currentWindow;
            upperWindow.Show();
            
            SystemServices.Display.KeepDisplayInIdleState(true);
        }

        private void OnUnloaded(object sender, EventArgs args)
        {
            SystemServices.Display.KeepDisplayInIdleState(false);

            if (currentWindow != null)
                currentWindow.Closing -= OnApplicationClosing;

            if (upperWindow != null)
                upperWindow.CloseWithoutExit();

            openGLControl.Dispose();
        }
        
        /// <summary>
        /// The first close is cancelled and handed to the view model; if the state is Closing
        /// afterwards, Shutdown closes the window again and the early return lets that second close
        /// through. Otherwise the window stays open.
        /// </summary>
        private async void OnApplicationClosing(object sender, CancelEventArgs e)
        {
            if (ViewModel.CapturingState == Core.ViewModels.CapturingState.Closing)
                return;

            e.Cancel = true;
            await ViewModel.CloseApplicationAsync();

            if (ViewModel.CapturingState == Core.ViewModels.CapturingState.Closing)
                Application.Current.Shutdown();
        }
    }
}
