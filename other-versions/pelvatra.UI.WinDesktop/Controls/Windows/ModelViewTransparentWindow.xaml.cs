/*
 * Transparent, always-maximized host window for a model viewer that mirrors its window state to
 * its owner and closes the owner when it closes, unless closed through CloseWithoutExit. It also
 * shows the virtual keyboard for text input, hides it when a flyout closes, and opens the view
 * model's Sketchfab page.
 */
using MahApps.Metro.Controls;
using MvvmCross.Platform;
using System.Windows;
using System.Windows.Threading;
using System;

using ViewModels = pelvatra.Core.ViewModels;
using System.Windows.Input;

namespace pelvatra.UI.WinDesktop.Controls.Windows
{
    /// <summary>
    /// Interaction logic for ModelViewTransparentWindow.xaml
    /// </summary>
    public partial class ModelViewTransparentWindow : MetroWindow
    {
        public ModelViewTransparentWindow()
        {
            InitializeComponent();

            this.AllowsTransparency = true;
            // Runs once the window handle exists.
            this.SourceInitialized += (o, e) =>
                pelvatra.Windows.Services.SystemServices.WindowUtility.PreventMovingWindow(this);
            this.Closing += (o, e) =>
            {
                if(needToCloseParentWindow && this.Owner != null)
                {
                    this.Owner.Close();
                }
            };
            // Normal is turned back into Maximized, so only maximized and minimized remain; the
            // owner copies the state, so minimizing this window minimizes the owner too.
            this.StateChanged += (o, e) =>
            {
                if (this.WindowState == System.Windows.WindowState.Normal)
                {
                    this.WindowState = System.Windows.WindowState.Maximized;
                }

                if(this.Owner != null)
                {
                    this.Owner.WindowState = this.WindowState;
                }
            };
        }

        /// <summary>
        /// Clears the flag before Close so the Closing handler leaves the owner open.
        /// </summary>
        public void CloseWithoutExit()
        {
            needToCloseParentWindow = false;
            this.Close();
        }

        /// <summary>
        /// The keyboard is hidden only when the flyout closes, but the owner gets focus on every
        /// open or close.
        /// </summary>
        private void Flyout_IsOpenChanged(object sender, RoutedEventArgs e)
        {
            var control = sender as Flyout;
            if (control != null && !control.IsOpen)
            {
                UserInteractionPlugin.Wpf.VirtualKeyboard.Hide();
            }

            if(this.Owner != null)
            {
                this.Owner.Focus();
            }

        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            UserInteractionPlugin.Wpf.VirtualKeyboard.Show();
        }

        private void SketchfabAPITokenLabel_Click(object sender, MouseButtonEventArgs e)
        {
            // Does nothing unless the DataContext is a ModelViewerViewModel with a SketchfabPanel.
            var viewModel = this.DataContext as ViewModels.ModelViewerViewModel;
            if(viewModel != null && viewModel.SketchfabPanel != null)
            {
                try
                {
                    Mvx.Resolve<Core.Services.Web.IWebService>().OpenWebPage(viewModel.SketchfabPanel.SketchfabUrl);
                }
                catch(Exception ex)
                {
                    // Failures resolving the service or opening the page are logged and not
                    // rethrown.
                    Mvx.Error("Exception during openning Sketchfab page: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Default true, so an ordinary close also closes the owner.
        /// </summary>
        private bool needToCloseParentWindow = true;

    }

}
