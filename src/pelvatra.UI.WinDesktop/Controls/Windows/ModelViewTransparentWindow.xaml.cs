using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using pelvatra.Windows.Services.SystemServices;
using MahApps.Metro.Controls;
using MvvmCross.Platform;

using pelvatra.Core.Services.Web;
using pelvatra.Core.ViewModels;
using pelvatra.Core.ViewModels.BaseViewModels;

namespace pelvatra.UI.WinDesktop.Controls.Windows
{
    public partial class ModelViewTransparentWindow
    {
        /// <summary>
        /// Indicate if parent window need to be closed,
        /// </summary>
        private bool needToCloseParentWindow;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelViewTransparentWindow"/> class.
        /// </summary>
        public ModelViewTransparentWindow()
        {
            // Defaults to true so that a normal close also closes the owner. Only CloseWithoutExit
            // clears it.
            this.needToCloseParentWindow = true;

            InitializeComponent();

            // allow transparency and prevents moving.
            AllowsTransparency = true;
            // Moving can only be blocked once the native window handle exists, which is why this
            // waits for SourceInitialized.
            SourceInitialized += (o, e) => WindowUtility.PreventMovingWindow(this);

            // when this window is closing, we need to close parent window as well
            Closing += (o, e) =>
            {
                if (needToCloseParentWindow)
                {
                    if (Owner != null)
                    {
                        Owner.Close();
                    }
                }
            };

            // This is needed to update control's layout
            StateChanged += (o, e) => 
            {
                // A restore to Normal is turned straight back into Maximized, so the window is
                // only ever maximized or minimized. The owner copies whichever state results.
                if (WindowState == WindowState.Normal)
                {
                    WindowState = WindowState.Maximized;
                }

                if (Owner != null)
                {
                    Owner.WindowState = WindowState;
                }
            };
        }

        /// <summary>
        /// Closes this window without closing it's owner.
        /// </summary>
        public void CloseWithoutExit()
        {
            // Must be cleared before Close, because the Closing handler reads it.
            this.needToCloseParentWindow = false;

            this.Close();
        }

        #region Event Processing

        /// <summary>
        /// Handles mouse up on label 'Edit Model'.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event arguments.</param>
        private void EditModelLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var viewModel = this.DataContext as ModelViewerViewModel;
            if (viewModel != null)
            {
                viewModel.ModelPropertiesPanel.EditModelInfoCommand.Execute(null);
            }
        }

        /// <summary>
        /// Handles mouse up on label 'Sketchfab Logo'.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event arguments.</param>
        private void OpenSketchfabModel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var viewModel = this.DataContext as ModelViewerViewModel;
            if (viewModel != null)
            {
                viewModel.ModelPropertiesPanel.OpenSketchfabModelCommand.Execute(null);
            }
        }

        #endregion

        private void Flyout_IsOpenChanged(object sender, RoutedEventArgs e)
        {
            var flyout = sender as Flyout;
            if (flyout != null && !flyout.IsOpen)
            {
                // Closing a flyout also hides the on-screen keyboard that its text boxes may have
                // opened.
                UserInteractionPlugin.Wpf.VirtualKeyboard.Hide();
            }

            // HACK this is because closed controls stop receiving TouchDown event
            if (Owner != null)
            {
                // Runs on both open and close, returning focus to the owner window.
                Owner.Focus();
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            UserInteractionPlugin.Wpf.VirtualKeyboard.Show();
        }

        private void SketchfabAPITokenLabel_Click(object sender, MouseButtonEventArgs e)
        {
            var viewModel = this.DataContext as ModelViewerViewModel;

            // Opens nothing when the Sketchfab panel is absent. Failures opening the page are
            // logged, not thrown.
            if (viewModel != null && viewModel.SketchfabPanel != null)
            {
                try
                {
                    var webService = Mvx.Resolve<IWebService>();
                    webService.OpenWebPage(viewModel.SketchfabPanel.SketchfabUrl);
                }
                catch (Exception ex)
                {
                    Mvx.Error("Exception during openning Sketchfab page: {0}", ex);
                }
            }
        }
    }
}
