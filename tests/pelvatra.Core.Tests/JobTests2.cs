/*
 * Runs five view-model jobs, each on a container rebuilt for the test: sharing to Sketchfab with
 * no free exports, signing in over an anonymous account, mailing logs from settings, choosing a
 * scan mode from help, and the gallery's update check and download. Start registers Recorder
 * proxies for the debug, file-helper, application-info and analytics services, and then the core
 * services. Recorder logs every call and answers version, app name and folder queries. Tests read
 * Recorder.Seen to check which platform calls were made and in what order. The update test also
 * serves the version file and the installer from its own HttpListener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using MvvmCross.Plugins.File;
using pelvatra.Core.DllImport;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Services.Samples;
using pelvatra.Core.Services.Update;
using pelvatra.Core.Services.UserSettings;
using pelvatra.Core.Utils;
using pelvatra.Core.ViewModels;
using pelvatra.Core.ViewModels.BaseViewModels;
using pelvatra.Core.ViewModels.DisplayItems;
using pelvatra.Windows.Services;
using Xunit;

namespace pelvatra.Core.Tests
{
    // Jobs 10, 13, 15, 16 and 17 as the program joins them: Sketchfab panel, profile panel, settings panel, help screen, update check at the gallery's start.
    public class JobTests2
    {
        // Platform services that answer what these jobs ask (version, folders) and note every call.
        public class Recorder : TestPlatform.Idle
        {
            /// <summary>
            /// Static because DispatchProxy builds each Recorder with no arguments. All four
            /// proxies add to this one list under its lock.
            /// </summary>
            public static readonly List<(string Name, object[] Args)> Calls = new List<(string, object[])>();
            public static string Folder;
            /// <summary>
            /// A copy taken under the lock, so assertions can enumerate it while other threads keep
            /// adding calls.
            /// </summary>
            public static (string Name, object[] Args)[] Seen { get { lock (Calls) return Calls.ToArray(); } }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                lock (Calls)
                    Calls.Add((method.Name, args));
                switch (method.Name)
                {
                    case "GetVersion": return "2.0";
                    case "GetAppName": return "pelvaTra Scanner 2.0";
                    // Both the log folder and the installation folder resolve to the one Logs
                    // folder that Start creates.
                    case "GetLogDirectory": case "GetInstallationDirectoryPath": return Folder;
                }
                // Any other method falls back to TestPlatform.Idle.
                return base.Invoke(method, args);
            }
        }

        // The platform as Setup supplies it, the core's services as App.Initialize registers them.
        static TestPlatform Start()
        {
            var platform = new TestPlatform();
            ThreadPool.SetMinThreads(64, 64); // the bundle queues and dialogs of earlier tests each hold a pool thread
            // Start must run before a test reads Recorder.Folder.
            Recorder.Folder = Directory.CreateDirectory(Path.Combine(platform.Root, "Logs")).FullName;
            // Clears calls left by an earlier test before the new proxies are registered.
            lock (Recorder.Calls) Recorder.Calls.Clear();
            Mvx.RegisterSingleton(DispatchProxy.Create<IDebugService, Recorder>());
            Mvx.RegisterSingleton(DispatchProxy.Create<IFileHelperService, Recorder>());
            Mvx.RegisterSingleton(DispatchProxy.Create<IApplicationInfoService, Recorder>());
            Mvx.RegisterSingleton(DispatchProxy.Create<IAnalyticsService, Recorder>());
            TestPlatform.Register<ISystemUtilsService>();
            TestPlatform.Register<ISampleService>();
            TestPlatform.RegisterCoreServices();
            return platform;
        }

        [Fact]
        public void SketchfabShareOpensItsPanelAndStopsWithoutFreeExports()
        {
            // Built only for what its constructor registers; nothing else of it is used.
            new SdkTests(); // the scanning SDK stand-in under the core's services
            // With this export record of 3 for this device's hardware fingerprint, the share below
            // ends on the no-free-exports dialog.
            Mvx.Resolve<IDataStore>().UpdateSingleItem(new DeviceExports { HardwareFingerPrint = SharedLibrary.LicenseMethods.GetHardwareFingerprint(), ExportsCount = 3 });
            var viewer = Mvx.IocConstruct<ModelViewerViewModel>();
            // Opened as a sample model titled "Sample", which the Sketchfab panel then shows as
            // its title.
            viewer.Init(-1, "Sample", ModelViewerViewModel.MeshType.SampleModel);
            ProgressDialogDisplayItem dialog = null;
            // Keeps only the latest dialog, so the wait below sees whichever dialog was shown
            // last.
            viewer.ShowDialog += (type, context) => dialog = (ProgressDialogDisplayItem)context;

            viewer.ShareMenuItem.ShareToSketchfabCommand.Execute(null);
            Assert.Equal(ViewModelWithPanels.PanelType.ShareToSketchfab, viewer.ActivePanel);
            Assert.Equal("Sample", viewer.SketchfabPanel.Title);
            viewer.SketchfabPanel.Token = "token";
            viewer.SketchfabPanel.ShareCommand.Execute(null);
            TestPlatform.Until(() => dialog?.Title == Resources.Localization.DialogNoFreeModelExportsAreAvailable);
            Assert.IsType<SketchfabProgressDialogDisplayItem>(dialog);
            // Declines and closes the dialog.
            dialog.NoButtonClickCommand.Execute(null);
        }

        [Fact]
        public async Task SignInTakesOverTheModelsOfTheAnonymousAccount()
        {
            using (new CloudTests()) // the cloud stand-in, the core's services on it, this device registered
            {
                TestPlatform.Register<ISystemUtilsService>();
                var bundles = Mvx.Resolve<IBundleService>();
                var users = Mvx.Resolve<IUserService>();
                var user = new User { Email = "ann@example.org", FirstName = "Ann", LastName = "Lee" };
                user.EncryptPassword("secret1");
                // The account is created and then logged out, and an anonymous account is signed
                // up, so the bundle created next is made while the anonymous account is active.
                Assert.True((await users.SignUpAsync(user)).IsOk);
                users.LogOut();
                Assert.True((await users.SignUpAnonymous()).IsOk);
                var id = bundles.CreateNewBundle(ScanningMode.BUST).Id;

                var profile = Mvx.IocConstruct<GalleryViewModel>().ProfilePanel;
                profile.Email = "ann@example.org";
                profile.Password = "secret1";
                profile.SignInCommand.Execute(null);
                // Signing in through the profile panel moves the anonymous bundle to the signed-in
                // account; the test polls its Owner in the store.
                TestPlatform.Until(() => bundles.GetBundleById(id).Owner == "ann@example.org");
            }
        }

        [Fact]
        public void SettingsMailTheLogsAndKeepTheDetailedLogsFlag()
        {
            Start();
            // One log file in the folder that GetLogDirectory returns; the zip below must hold
            // exactly this file.
            File.WriteAllText(Path.Combine(Recorder.Folder, "log_1.txt"), "trace");
            var settings = Mvx.IocConstruct<GalleryViewModel>().SettingsPanel;
            settings.GetLogsCommand.Execute(null);
            // Keeps only these three calls from the record and checks their order: logging stops,
            // the mail is sent, then logging starts again.
            var names = new[] { "StopLogging", "SendFileByEmail", "StartLogging" };
            Assert.Equal(names, Recorder.Seen.Select(c => c.Name).Where(names.Contains));
            var mail = Recorder.Seen.Single(c => c.Name == "SendFileByEmail").Args;
            // The second argument of SendFileByEmail is the recipient.
            Assert.Equal("support@vendor.example", mail[1]);
            // The first argument is the attachment path, a zip archive holding the single log
            // file.
            using (var archive = ZipFile.OpenRead((string)mail[0]))
                Assert.Equal("log_1.txt", Assert.Single(archive.Entries).Name);

            settings.IsDebugModeEnabled = true;
            // A new AppParamsService over a new DataStore reads the flag back from the file store.
            Assert.True(new AppParamsService(new DataStore(Mvx.Resolve<IMvxFileStore>())).GetParameters().IsDebugTracing);
            // Setting the flag also sets IsDebugMode to true on the debug service.
            Assert.Contains(Recorder.Seen, c => c.Name == "set_IsDebugMode" && (bool)c.Args[0]);
        }

        [Fact]
        public void ScanFromHelpOpensScanningInTheChosenMode()
        {
            var platform = Start();
            var help = Mvx.IocConstruct<HelpViewModel>();
            ScanModeDialogDisplayItem dialog = null;
            var hidden = false;
            // The handlers take the view's place: one keeps the dialog item, and the other notes
            // that the dialog was hidden.
            help.ShowScanModeDialog += item => { dialog = (ScanModeDialogDisplayItem)item; return Task.CompletedTask; };
            help.HideScanModeDialog += () => { hidden = true; return Task.CompletedTask; };

            help.ScanCommand.Execute(null);
            // Choosing full body hides the dialog and makes one navigation request to
            // ScanningViewModel.
            dialog.SelectFullBodyScanningModeCommand.Execute(null);
            Assert.True(hidden);
            var request = Assert.Single(platform.Requests);
            Assert.Equal(typeof(ScanningViewModel), request.ViewModelType);
            Assert.Equal(ScanningMode.FULL_BODY, request.ParameterValues["scanningMode"]);
            // Every navigation parameter name must be a parameter of ScanningViewModel.Init, so a
            // misnamed key fails here.
            Assert.Empty(request.ParameterValues.Keys.Except(typeof(ScanningViewModel).GetMethod("Init").GetParameters().Select(p => p.Name)));
        }

        [Fact]
        public async Task GalleryStartFindsTheUpdateAndDownloadsIt()
        {
            var platform = Start();
            // Port 0 gives a free port, which is released before HttpListener binds the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            // The app version, a newline, then the SDK version. Because 2.0 equals GetVersion, the
            // first check finds no update.
            var versionFile = "2.0\n" + RealSenseScanningApi.RSSdkVersion;
            var installer = new byte[] { 1, 2, 3 };
            var asked = new List<string>();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(address);
                server.Start();
                // Serves requests on a pool thread while the listener runs. The version file and
                // the 2.0.1 installer are served, and anything else gets 404. Every requested path
                // is recorded.
                _ = Task.Run(async () =>
                {
                    while (server.IsListening)
                    {
                        var context = await server.GetContextAsync();
                        var path = context.Request.Url.AbsolutePath;
                        lock (asked)
                            asked.Add(path);
                        var body = path == "/app.version" ? Encoding.UTF8.GetBytes(versionFile) : path == "/pelvatra_scanner_2.0.1.msi" ? installer : null;
                        context.Response.StatusCode = body == null ? 404 : 200;
                        if (body != null)
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });
                // Points the updating service at this server.
                Environment.SetEnvironmentVariable("PELVATRA_UPDATE_SERVER", address);

                Assert.Equal(UpdatingState.NoUpdates, await new UpdatingService().CheckForUpdatesAsync());
                // With equal versions, only the version file is requested.
                Assert.Equal(new[] { "/app.version" }, asked);

                // The listener's loop reads this variable, so 2.0.1 is served from now on and the
                // next check finds an update.
                versionFile = "2.0.1\n" + RealSenseScanningApi.RSSdkVersion;
                // Registered so that the gallery receives this instance from the container.
                Mvx.RegisterSingleton<IUpdatingService>(new UpdatingService());
                var gallery = Mvx.IocConstruct<GalleryViewModel>();
                UpdateDialogDisplayItem update = null;
                var hidden = false;
                // Keeps the last UpdateDialogDisplayItem shown and ignores other dialogs.
                gallery.ShowDialogAsync += (type, item) => { update = item as UpdateDialogDisplayItem ?? update; return Task.CompletedTask; };
                // Notes whether the update dialog was the one hidden, and returns the dialog item
                // as the hide result.
                gallery.HideDialogAsync += type => { hidden = type == GalleryViewModel.DialogType.Update; return Task.FromResult<object>(update); };
                // Loading the view starts the update check.
                gallery.OnViewLoaded();
                TestPlatform.Until(() => update != null);
                Assert.Equal(Resources.Localization.NewVersionAvailable, update.Title);

                // Yes downloads the installer into the Updates folder under the platform Root, and
                // the dialog is hidden once the download is done.
                update.YesButtonCommand.Execute(null);
                TestPlatform.Until(() => hidden);
                Assert.Equal(installer, File.ReadAllBytes(Path.Combine(platform.Root, "Updates", "pelvatra_scanner_2.0.1.msi")));
                // The download is also reported to analytics, as a TrackEvent whose second
                // argument is "Install".
                Assert.Contains(Recorder.Seen, c => c.Name == "TrackEvent" && (string)c.Args[1] == "Install");
                Environment.SetEnvironmentVariable("PELVATRA_UPDATE_SERVER", null);
            }
        }
    }
}

namespace System.Windows
{
    // Stands in for WPF's Application, which the linked WinUpdatingService.cs names after starting the installer.
    public class Application
    {
        /// <summary>
        /// Current has no default value and is set only by whoever assigns it.
        /// </summary>
        public static Application Current { get; set; }

        /// <summary>
        /// Empty, so a call here does not end the test process.
        /// </summary>
        public void Shutdown()
        {
        }
    }
}
