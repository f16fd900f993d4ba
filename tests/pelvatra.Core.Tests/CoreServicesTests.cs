using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using MvvmCross.Platform;
using pelvatra.Core.Graphics;
using pelvatra.Core.ScanningApi;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Services.Media;
using pelvatra.Core.Services.Samples;
using pelvatra.Core.Services.Sharing;
using pelvatra.Core.Services.Update;
using pelvatra.Core.ViewModels;
using pelvatra.Windows.Services;
using Xunit;

namespace pelvatra.Core.Tests
{
    public class CoreServicesTests
    {
        // Supplies the platform as the desktop Setup does, then runs App.Initialize to its end.
        static TestPlatform StartApp()
        {
            var platform = new TestPlatform();
            TestPlatform.Register<ISystemUtilsService>();
            Mvx.RegisterSingleton<IFileHelperService>(DispatchProxy.Create<IFileHelperService, Folders>());
            TestPlatform.Register<IDebugService>();
            TestPlatform.Register<IImageLoaderService>();
            TestPlatform.Register<ISampleService>();
            TestPlatform.Register<IFacebookService>();
            TestPlatform.Register<IUpdatingService>();
            TestPlatform.Register<IAccelerometerService>();
            TestPlatform.Register<IModelToFileRenderer>();
            TestPlatform.Register<IScanRenderer>();
            TestPlatform.Register<IModelViewer>();
            Mvx.LazyConstructAndRegisterSingleton<IScanningService, RealSenseScanningApi>();
            var app = new App();
            app.AddAlreadyRegisteredTypes(typeof(IScanningService));
            SynchronizationContext.SetSynchronizationContext(null);
            app.Initialize();
            return platform;
        }

        // The file helper's folders are the temporary folder.
        public class Folders : TestPlatform.Idle
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                return method.ReturnType == typeof(string) ? Path.GetTempPath() : base.Invoke(method, args);
            }
        }

        [Fact]
        public void AppInitializesAndEveryScreenCanBeBuilt()
        {
            StartApp();
            Assert.IsType<RealSenseScanningApi>(Mvx.Resolve<IScanningService>());
            foreach (var type in new[] { typeof(IntroductionViewModel), typeof(LicenseAgreementViewModel),
                typeof(HelpViewModel), typeof(ScanningViewModel) })
                Assert.NotNull(Mvx.IocConstruct(type));
        }
    }
}
