/*
 * Starts the WPF MvvmCross application, registering the Windows implementations of core services
 * before creating the core App. CreateApp registers the DebugTrace stored by CreateDebugTrace as
 * IDebugService. Tracing and the debug service are therefore one object, sharing its cached
 * version and analytics service. IUpdatingService and IImageLoaderService are registered in
 * Initialize after the base setup has run.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Wpf.Platform;
using MvvmCross.Wpf.Views;
using pelvatra.Core;
using pelvatra.Core.Graphics;
using pelvatra.Core.ScanningApi;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Services.Media;
using pelvatra.Core.Services.Preview;
using pelvatra.Core.Services.Samples;
using pelvatra.Core.Services.Sharing;
using pelvatra.Core.Services.Update;
using pelvatra.Core.Services.Web;
using pelvatra.Core.Utils;
using pelvatra.OpenGL.Win;
using pelvatra.UI.WinDesktop.Services;
using pelvatra.Windows.Services;
using pelvatra.Windows.Services.Plugins;
using pelvatra.Windows.Services.SystemServices;
using MvvmCross.Plugins.File;
using System.Windows.Threading;

namespace pelvatra.UI.WinDesktop
{
    public class Setup : MvxWpfSetup
    {
        DebugTrace debugTrace;
        public Setup(Dispatcher dispatcher, IMvxWpfViewPresenter presenter)
            : base(dispatcher, presenter)
        {
        }

        protected override IMvxApplication CreateApp()
        {
            // One instance backs both file-store interfaces, so sync and async callers share it.
            var fileStore = new FileStoreLocalPath();
            Mvx.RegisterSingleton<IMvxFileStore>(fileStore);
            Mvx.RegisterSingleton<IMvxFileStoreAsync>(fileStore);
            // Lazy singletons are built on first resolve; each RegisterType entry below gives a
            // new instance on every resolve.
            Mvx.LazyConstructAndRegisterSingleton<IScanningService, RealSenseScanningApi>();

            Mvx.RegisterType<ICrypto, WinCrypto>();
            Mvx.RegisterType<IModelToFileRenderer, ModelToFileRenderer>();
            Mvx.RegisterType<IFacebookService, WpfFacebookService>();
            Mvx.RegisterType<IWebService, WebService>();
            Mvx.RegisterType<IFileHelperService, WinFileHelperService>();
            Mvx.RegisterType<ISampleService, WinSampleService>();
            Mvx.RegisterType<ISystemUtilsService, WinSystemUtilsService>();

            Mvx.LazyConstructAndRegisterSingleton<IApplicationInfoService, ApplicationInfoService>();
            // Relies on CreateDebugTrace having run before this, so that debugTrace holds the
            // trace instance.
            Mvx.RegisterSingleton<IDebugService>(debugTrace);
            // DebugTrace resolves this on its first error trace, so the service is built no sooner
            // than that request or any earlier one.
            Mvx.LazyConstructAndRegisterSingleton<IAnalyticsService, AnalyticsService>();
            Mvx.LazyConstructAndRegisterSingleton<IAccelerometerService, AccelerometerService>();
            var app = new pelvatra.Core.App();
            // The list names the interfaces registered above plus the two that Initialize
            // registers.
            app.AddAlreadyRegisteredTypes(typeof(IScanningService), typeof(ICrypto), typeof(IModelToFileRenderer), typeof(IFacebookService),
                typeof(IWebService), typeof(IFileHelperService), typeof(ISampleService), typeof(ISystemUtilsService), typeof(IApplicationInfoService),
                typeof(IDebugService), typeof(IAnalyticsService), typeof(IAccelerometerService), typeof(IUpdatingService), typeof(IImageLoaderService));
            return app;
        }

        public override void Initialize()
        {
            base.Initialize();
            Mvx.RegisterSingleton<IUpdatingService>(new UpdatingService());
            Mvx.LazyConstructAndRegisterSingleton<IImageLoaderService, WinImageLoaderService>();
        }

        protected override IMvxTrace CreateDebugTrace()
        {
            debugTrace = new DebugTrace();
            return debugTrace;
        }
    }
}
