/*
 * Starts the WPF desktop app. It creates the main window and sets up MvvmCross with a presenter
 * that shows views inside that window, then starts the first view model and shows the window. On
 * exit it ends the analytics session.
 */
using System.Windows;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Wpf.Views;
using pelvatra.Core.Services.Analytics;

namespace pelvatra.UI.WinDesktop
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            var presenter = new MvxSimpleWpfViewPresenter(mainWindow);
            // Setup is initialized before the first Mvx.Resolve, so the app start object can be
            // resolved from the container.
            new Setup(Dispatcher, presenter).Initialize();
            Mvx.Resolve<IMvxAppStart>().Start();
            mainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Mvx.Resolve<IAnalyticsService>().EndSession();
            base.OnExit(e);
        }
    }
}
