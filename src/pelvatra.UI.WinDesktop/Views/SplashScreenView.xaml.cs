/*
 * Splash screen that asks its view model to navigate to the gallery as soon as it is loaded, so
 * ViewModel must be set before Loaded.
 */
using MvvmCross.Wpf.Views;
using System.Windows;
using pelvatra.Core.ViewModels;

namespace pelvatra.UI.WinDesktop.Views
{
    public partial class SplashScreenView : MvxWpfView
    {
        public new SplashScreenViewModel ViewModel
        {
            get { return (SplashScreenViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        public SplashScreenView()
        {
            Loaded += (s, arg) => ViewModel.GoToGallery();

            InitializeComponent();
        }
    }
}
