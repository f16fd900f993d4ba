/*
 * Builds the MvvmCross container that a core test needs without a desktop: a file store in a new
 * temp folder, the Messenger and Json plugins, itself as view and main-thread dispatcher, and
 * do-nothing proxies for outward-facing services. Create a TestPlatform first, register any
 * further proxies, then call RegisterCoreServices, since the core services are lazy singletons
 * that resolve their dependencies on first use. Until lets a test wait for work finishing on other
 * threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.IoC;
using MvvmCross.Plugins.File;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Web;
using pelvatra.Core.ScanningApi;
using pelvatra.Core.Utils;
using pelvatra.Windows.Services;
using pelvatra.UserInteractionPlugin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pelvatra.Core.Tests
{
    // Supplies what the desktop platform would: a file store in a new folder, the plugins, the view dispatcher,
    // and platform services that do nothing.
    public class TestPlatform : IMvxViewDispatcher
    {
        public readonly List<MvxViewModelRequest> Requests = new List<MvxViewModelRequest>();
        /// <summary>
        /// CreateTempSubdirectory makes a new, uniquely named folder under the temp path, so each
        /// instance starts empty.
        /// </summary>
        public readonly string Root = Directory.CreateTempSubdirectory("pelvatra").FullName;

        public TestPlatform()
        {
            var fileStore = new MvxIoFileStoreBase(Root);
            Mvx.RegisterSingleton<IMvxFileStore>(fileStore);
            // One store instance serves both the sync and async interfaces.
            Mvx.RegisterSingleton<IMvxFileStoreAsync>(fileStore);
            new MvvmCross.Plugins.Messenger.PluginLoader().EnsureLoaded();
            new MvvmCross.Plugins.Json.PluginLoader().EnsureLoaded();
            Mvx.RegisterSingleton<IMvxViewDispatcher>(this);
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(this);
            Register<IUserInteraction>();
            Register<IAnalyticsService>();
            Register<IApplicationInfoService>();
            Register<IWebService>();
            Mvx.LazyConstructAndRegisterSingleton<IDataStore, DataStore>();
        }

        public static void Register<T>() where T : class
        {
            // DispatchProxy needs T to be an interface; each call on the returned object goes to
            // Idle.Invoke.
            Mvx.RegisterSingleton<T>(DispatchProxy.Create<T, Idle>());
        }

        // The core's services as App.Initialize registers them, WinCrypto as Setup does; the licence check asks no outside clock.
        public static void RegisterCoreServices()
        {
            // The .invalid top-level domain is reserved and never resolves, so any lookup of this
            // server fails.
            Environment.SetEnvironmentVariable("PELVATRA_NTP_SERVER", "ntp.invalid");
            Mvx.RegisterType<ICrypto, WinCrypto>();
            // Each creatable type in App's assembly whose name ends with Service is registered
            // under its interfaces as a lazy singleton.
            typeof(App).Assembly.CreatableTypes().EndingWith("Service").AsInterfaces().RegisterAsLazySingleton();
            Mvx.LazyConstructAndRegisterSingleton<ICameraApi, CameraApi>();
        }

        // Waits, at most the given seconds, until the condition holds.
        public static void Until(Func<bool> done, int seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!done())
            {
                // The condition is checked before the deadline, so one that already holds returns
                // at once; otherwise it is polled every 20 ms, about 500 times over 10 s.
                Assert.True(DateTime.UtcNow < end, "timed out");
                System.Threading.Thread.Sleep(20);
            }
        }

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            Requests.Add(request);
            return true;
        }

        public bool RequestMainThreadAction(Action action)
        {
            // Runs the action synchronously on the calling thread, so dispatched UI work completes
            // before the caller continues.
            action();
            return true;
        }

        // Answers every call with an empty value: a finished task, false, zero or null.
        public class Idle : DispatchProxy
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                var type = method.ReturnType;
                if (type == typeof(Task))
                    return Task.CompletedTask;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    var result = type.GenericTypeArguments[0];
                    // For Task<bool> this calls Task.FromResult<bool>(false), giving a completed
                    // task holding false; for reference results the task holds null.
                    return typeof(Task).GetMethod("FromResult").MakeGenericMethod(result).Invoke(null, new[] { Default(result) });
                }
                return Default(type);
            }

            static object Default(Type type)
            {
                // typeof(void) counts as a value type but cannot be instantiated, so void methods
                // get null, which the proxy ignores.
                return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }
    }
}
