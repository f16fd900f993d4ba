/*
 * Runs the core cloud services against an in-memory CloudServer on a free loopback port. The
 * constructor has to follow a fixed order. It starts the server, wraps the real data store in a
 * Recorder, registers the platform proxies and the core services, and saves the server address. It
 * then starts device registration and waits until credentials for that address are stored, so
 * every test starts from a registered device. The tests cover sign-up, sign-in and log-out,
 * anonymous accounts, a scan's full path through cloud processing and e-mail export, and a licence
 * update for an account without a licence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using MvvmCross.Plugins.File;
using pelvatra.Core.DllImport;
using pelvatra.Core.Graphics;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Services.Sharing.Export;
using pelvatra.Core.Services.UserSettings;
using pelvatra.Core.Utils;
using pelvatra.Core.ViewModels.DisplayItems;
using pelvatra.Windows.Services;
using PelvatraCloud;
using Xunit;

namespace pelvatra.Core.Tests
{
    public class CloudTests : IDisposable
    {
        readonly TestPlatform platform = new TestPlatform();
        readonly CloudServer cloud = new CloudServer();
        /// <summary>
        /// DispatchProxy.Create returns an IDataStore proxy whose runtime type is Recorder; the
        /// cast goes through object because the static type is IDataStore.
        /// </summary>
        readonly Recorder store = (Recorder)(object)DispatchProxy.Create<IDataStore, Recorder>();

        public CloudTests()
        {
            // Binding to port 0 lets the system choose a free port. The port is read back and
            // released, and the cloud server then listens on it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            cloud.Start(port);

            // Inner must be set before the proxy is registered, because every call is forwarded to
            // it.
            store.Inner = new DataStore(Mvx.Resolve<IMvxFileStore>());
            Mvx.RegisterSingleton<IDataStore>((IDataStore)(object)store);
            Mvx.RegisterSingleton(DispatchProxy.Create<IApplicationInfoService, Platform>());
            Mvx.RegisterSingleton(DispatchProxy.Create<IFileHelperService, Platform>());
            Mvx.RegisterSingleton(DispatchProxy.Create<IModelToFileRenderer, Platform>());
            TestPlatform.RegisterCoreServices();
            Mvx.Resolve<IAppParamsService>().SaveParameters(serverAddress: cloud.Address);
            Mvx.Resolve<IDeviceRegistrationService>().Init();
            TestPlatform.Until(() => Mvx.Resolve<IDataStore>().Find<DeviceCredentials>(d => d.Server == cloud.Address).Count > 0);
        }

        public void Dispose()
        {
            cloud.Stop();
        }

        // Platform services, answering what these jobs ask of them: the version, the installation folder, a drawn thumbnail.
        public class Platform : TestPlatform.Idle
        {
            /// <summary>
            /// Answers by method name only. Any method not listed here falls through to
            /// TestPlatform.Idle.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                switch (method.Name)
                {
                    case "GetVersion": return "2.0";
                    case "GetInstallationDirectoryPath": return AppContext.BaseDirectory;
                    case "RenderModelToFile": return true;
                }
                return base.Invoke(method, args);
            }
        }

        // The data store, noting each state a bundle is saved in.
        public class Recorder : DispatchProxy
        {
            public IDataStore Inner;
            public readonly List<BundleState> States = new List<BundleState>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Only single-argument Update calls that carry a DataBundle are noted, and only
                // when the state differs from the last one noted. For example, updates in Idle,
                // Idle, Compressing record [Idle, Compressing], so the test sees each step once.
                var bundle = args.Length == 1 ? args[0] as DataBundle : null;
                if (bundle != null && method.Name == "Update" && States.LastOrDefault() != bundle.State)
                    States.Add(bundle.State);
                // Every call, noted or not, is forwarded to the real store through reflection.
                return method.Invoke(Inner, args);
            }
        }

        [Fact]
        public async Task SignUpSignInAndLogOut()
        {
            var users = Mvx.Resolve<IUserService>();
            var user = new User { Email = "ann@example.org", FirstName = "Ann", LastName = "Lee", AgreesPrivacy = true };
            user.EncryptPassword("secret1");

            Assert.True((await users.SignUpAsync(user)).IsOk);
            // A new account is not activated yet, and signing up again with the same e-mail is
            // refused.
            Assert.False(users.IsUserActivated);
            Assert.False((await users.SignUpAsync(user)).IsOk);

            users.LogOut();
            Assert.False(users.IsLoggedIn);
            // A wrong password must come back unauthorised and leave no one logged in.
            var refused = await users.SignInAsync("ann@example.org", "wrong");
            Assert.False(refused.IsAuthorized);
            Assert.False(users.IsLoggedIn);

            Assert.True((await users.SignInAsync("ann@example.org", "secret1")).IsOk);
            Assert.Equal("Ann", users.CurrentUser.FirstName);
            users.LogOut();
            Assert.False(users.IsLoggedIn);
        }

        [Fact]
        public async Task AnonymousAccountGetsScanLimit()
        {
            var users = Mvx.Resolve<IUserService>();
            Assert.True((await users.SignUpAnonymous()).IsOk);
            Assert.True(users.IsUserAnonymous);
            Assert.True(users.CanUseAnonymousAccount());
            Assert.True((await users.UpdateUserInfoAsync()).IsOk);
            users.LogOut();
            // After log-out, the anonymous account can no longer be used.
            Assert.False(users.CanUseAnonymousAccount());
        }

        [Fact]
        public async Task CapturedScanIsProcessedInTheCloudAndExportedByEmail()
        {
            var bundles = Mvx.Resolve<IBundleService>();
            var users = Mvx.Resolve<IUserService>();
            Assert.True((await users.SignUpAnonymous()).IsOk);
            var id = bundles.CreateNewBundle(ScanningMode.BUST).Id;
            // A minimal ASCII PLY with no vertices is enough as the online mesh for the bundle to
            // be compressed and sent.
            File.WriteAllText(BundleFileUtility.GetFile(id, BundleFile.ONLINE_MESH), "ply\nformat ascii 1.0\nelement vertex 0\nend_header\n");
            bundles.FinalizeNewBundle(id, BundleState.Idle, 100, BundleType.ScanBundle);

            Mvx.Resolve<IBundleLoaderService>().Init();
            bundles.SendToRender(id, users.CurrentUser.Email);
            TestPlatform.Until(() => bundles.GetBundleById(id).State == BundleState.Finished, 60);

            // The full pipeline, as noted by the Recorder: the bundle is compressed, registered
            // and sent, processed by the server, then downloaded, decompressed and thumbnailed.
            Assert.Equal(new[] { BundleState.Idle, BundleState.Compressing, BundleState.Registering, BundleState.Sending, BundleState.Processing,
                BundleState.Downloading, BundleState.Decompressing, BundleState.Thumbnailing, BundleState.Finished }, store.States);
            Assert.Equal(BundleServerState.Completed, bundles.GetBundleById(id).ServerState);
            Assert.True(File.Exists(BundleFileUtility.GetFile(id, BundleFile.MODEL_MESH_PLY)));
            Assert.True(File.Exists(BundleFileUtility.GetFile(id, BundleFile.MODEL_TEXTURE)));

            var export = await Mvx.Resolve<IExportService>().ExportBundleByEmailAsync(id, "Bust", null, "bob@example.org");
            Assert.True(export.IsCompleted);
            Assert.Equal("bob@example.org", Assert.Single(cloud.Exports).Emails);
        }
    
        [Fact]
        public async Task UpdateLicenseGetsNoLicense()
        {
            var user = new User { Email = "ann@example.org", FirstName = "Ann", LastName = "Lee" };
            user.EncryptPassword("secret1");
            Assert.True((await Mvx.Resolve<IUserService>().SignUpAsync(user)).IsOk);
            var license = Mvx.Resolve<ILicenseService>();
            LicenseProperties update = null;
            // Keeps the last licence properties the service announces, to check them after the
            // update.
            license.LicenseUpdated += properties => update = properties;
            var toBuy = false;

            // A fresh account has no licence, so UpdateLicense returns false and calls the buy
            // callback. The announced properties show no valid licence and 3 free exports.
            Assert.False(await license.UpdateLicense(new ProgressDialogDisplayItem(), () => { }, async () => toBuy = true, CancellationToken.None));
            Assert.True(toBuy);
            Assert.False(update.HasValidLicense);
            Assert.Equal(3, update.FreeExportsLeft);
        }
    }
}
