/*
 * Code-behind for the scanning screen. It hosts a ScanRenderer in an OpenGL control, registers
 * that renderer as the IScanRenderer singleton, and lays a transparent window over it bound to the
 * view model. While loaded it calls KeepDisplayInIdleState with true, and with false on unload. It
 * also catches the window's Closing event so the application cannot exit in the middle of a
 * capture.
 */
using System.Windows;
using System.ComponentModel;
using MvvmCross.Wpf.Views;
using MvvmCross.Platform;
using SystemServices = pelvatra.Windows.Services.SystemServices;
using pelvatra.Core.Graphics;
using pelvatra.Core.ViewModels;
using pelvatra.OpenGL.Win;
using pelvatra.UI.WinDesktop.Controls;
using pelvatra.UI.WinDesktop.Controls.Windows;

namespace pelvatra.UI.WinDesktop.Views {
    public partial class ScanningView : MvxWpfView{ 
        private Window currentWindow;
        private ScanViewTransparentWindow upperWindow;
        private OpenGLControl openGLControl;

        public new ScanningViewModel ViewModel {
            get { return (ScanningViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        public ScanningView () {
            InitializeComponent ();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Register ScanRenderer
            var scanRenderer = new ScanRenderer();
            Mvx.RegisterSingleton<IScanRenderer> (scanRenderer);
            openGLControl = new OpenGLControl (scanRenderer);
            winFormsHost.Child = openGLControl;
        }

        private void OnLoaded (object sender, RoutedEventArgs args) {
            // Add handlers
            currentWindow = Window.GetWindow (this);
            if (currentWindow != null) {
                currentWindow.Closing += OnApplicationClosing;
            }
            upperWindow = new ScanViewTransparentWindow ();
            upperWindow.DataContext = ViewModel;
            upperWindow.Owner = currentWindow;
            upperWindow.Show ();
            // Paired with the false call at the start of OnUnloaded.
            SystemServices.Display.KeepDisplayInIdleState (keepOn: true);
        }

        private void OnUnloaded (object sender, RoutedEventArgs args) {
            SystemServices.Display.KeepDisplayInIdleState (keepOn: false);
            // Remove handlers
            if (currentWindow != null) {
                currentWindow.Closing -= OnApplicationClosing;
            }
            if (upperWindow != null) {
                upperWindow.CloseWithoutExit ();
            }
            openGLControl.Dispose ();
        }

        /// <summary>
        /// Any state other than Stopped or NotInitialized cancels this close. A handler is then
        /// added that shuts the application down once the state reaches Stopped, and after that the
        /// view model is asked to close the application. The handler is added before
        /// CloseApplication, so a Stopped change raised during that call is still seen.
        /// </summary>
        private void OnApplicationClosing (object sender, CancelEventArgs e) {
            if (ViewModel.CapturingState != CapturingState.Stopped && ViewModel.CapturingState != CapturingState.NotInitialized) {
                e.Cancel = true;
                ViewModel.PropertyChanged += (o, a) => {
                    if (ViewModel.CapturingState == CapturingState.Stopped) {
                        Application.Current.Shutdown ();
                    }
                };
                ViewModel.CloseApplication ();
            }
        }
    }
}
