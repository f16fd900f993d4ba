/*
 * Starts the core app the way the desktop host does and checks the pieces it wires together. A
 * shared platform provides proxies for the services, a folder under the test root for every
 * file-helper path, and a loopback server address. The tests cover screen construction, navigation
 * parameters, and keeping the accepted licence. They also cover the bundle archive round trip, zip
 * validation and extraction, password encryption, request signing, NTP time, and the radio-button
 * enum converter. StartApp must run first in the tests that use the app, because it sets the
 * static root that Folders answers with.
 */
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using pelvatra.Core.DllImport;
using pelvatra.Core.Graphics;
using pelvatra.Core.ScanningApi;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Services.Media;
using pelvatra.Core.Services.Samples;
using pelvatra.Core.Services.Sharing;
using pelvatra.Core.Services.Time;
using pelvatra.Core.Services.UserSettings;
using pelvatra.Core.Services.ZIP;
using pelvatra.Core.Utils;
using pelvatra.Core.ValueConverters;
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
            // root is static because Folders is built by DispatchProxy and cannot take constructor
            // arguments, so it must be set before the proxy is used.
            root = Directory.CreateDirectory(Path.Combine(platform.Root, "helper")).FullName;
            // The address is saved through a separate AppParamsService on the shared data store
            // before App.Initialize runs.
            new AppParamsService(Mvx.Resolve<IDataStore>()).SaveParameters(serverAddress: "http://127.0.0.1:9");
            Mvx.RegisterType<ICrypto, WinCrypto>();
            TestPlatform.Register<ISystemUtilsService>();
            Mvx.RegisterSingleton<IFileHelperService>(DispatchProxy.Create<IFileHelperService, Folders>());
            TestPlatform.Register<IDebugService>();
            TestPlatform.Register<IImageLoaderService>();
            TestPlatform.Register<ISampleService>();
            TestPlatform.Register<IFacebookService>();
            TestPlatform.Register<IModelViewer>();
            Mvx.LazyConstructAndRegisterSingleton<IScanningService, RealSenseScanningApi>();
            var app = new App();
            // The test below checks that IScanningService stays the RealSenseScanningApi
            // registered here after Initialize.
            app.AddAlreadyRegisteredTypes(typeof(IScanningService));
            // Clears the current synchronization context, so awaits inside Initialize do not post
            // back to the test runner's context.
            SynchronizationContext.SetSynchronizationContext(null);
            app.Initialize();
            return platform;
        }

        static string root;

        // Every folder the file helper names is one folder of the test platform.
        public class Folders : TestPlatform.Idle
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Every file-helper method that returns a string gets the same folder. Any other
                // method falls to TestPlatform.Idle.
                return method.ReturnType == typeof(string) ? root : base.Invoke(method, args);
            }
        }

        [Fact]
        public void AppInitializesAndEveryScreenCanBeBuilt()
        {
            StartApp();
            Assert.IsType<RealSenseScanningApi>(Mvx.Resolve<IScanningService>());
            string name, firmware;
            Assert.True(ScanningService.GetCameraNameAndFW(out name, out firmware));
            // The camera name and firmware must contain no NUL character, and the name must not be
            // empty.
            Assert.DoesNotContain('\0', name + firmware);
            Assert.NotEmpty(name);
            foreach (var type in new[] { typeof(IntroductionViewModel), typeof(LicenseAgreementViewModel), typeof(GalleryViewModel),
                typeof(HelpViewModel), typeof(ScanningViewModel), typeof(ModelViewerViewModel) })
                Assert.NotNull(Mvx.IocConstruct(type));
        }

        [Fact]
        public void GalleryOpensModelsByTheViewerInitParameters()
        {
            var platform = StartApp();
            var gallery = Mvx.IocConstruct<GalleryViewModel>();
            gallery.OpenSampleModel(new Sample { Name = "bust" });
            gallery.OpenOnlineMesh(7);

            // Every key the gallery puts in a navigation request must be a parameter name of
            // ModelViewerViewModel.Init, so a misspelt key fails here. Requests[0] opens the
            // sample and Requests[1] the online mesh.
            var init = typeof(ModelViewerViewModel).GetMethod("Init").GetParameters().Select(p => p.Name).ToList();
            Assert.All(platform.Requests, r => Assert.Empty(r.ParameterValues.Keys.Except(init)));
            Assert.Equal("bust", platform.Requests[0].ParameterValues["sampleModelName"]);
            Assert.Equal(7, platform.Requests[1].ParameterValues["bundleId"]);
        }

        [Fact]
        public void AcceptedLicenceIsKeptForTheNextStart()
        {
            var platform = StartApp();
            Assert.False(Mvx.Resolve<IAppParamsService>().GetParameters().IsLicenseAccepted);
            new LicenseAgreementViewModel().AcceptLicenseCommand.Execute(null);

            // A new AppParamsService on a new DataStore reads the value from storage, not from the
            // first service's memory.
            var next = new AppParamsService(new DataStore(Mvx.Resolve<IMvxFileStore>())).GetParameters();
            Assert.True(next.IsLicenseAccepted);
            Assert.True(next.ShowIntroVideo);
            Assert.Equal(typeof(GalleryViewModel), platform.Requests[0].ViewModelType);
        }

        [Fact]
        public void NewScanIsStoredAndItsDataGoThroughTheArchive()
        {
            StartApp();
            var bundles = Mvx.Resolve<IBundleService>();
            Thread.Sleep(300); // the start-up clean-up of unfinished scans runs first, as in the program
            var bundle = bundles.CreateNewBundle(ScanningMode.BUST);
            Assert.Equal("Bust", new DataStore(Mvx.Resolve<IMvxFileStore>()).GetById<DataBundle>(bundle.Id).Name);

            File.WriteAllText(BundleFileUtility.GetFile(bundle.Id, BundleFile.CLIENT_INFO), "{\"scan\":1}");
            Assert.True(bundles.TryArchiveBundle(bundle.Id));
            // Renaming the archive to the result archive lets TryDecompressBundle treat it as a
            // server result. Its content must then appear in the results folder as
            // client_info.json.
            File.Move(BundleFileUtility.GetFile(bundle.Id, BundleFile.ARCHIVE), BundleFileUtility.GetFile(bundle.Id, BundleFile.RESULT_ARCHIVE));
            Assert.True(bundles.TryDecompressBundle(bundle.Id));
            Assert.Equal("{\"scan\":1}", File.ReadAllText(Path.Combine(BundleFileUtility.GetDirectory(bundle.Id, BundleDir.RESULTS), "client_info.json")));
        }

        [Fact]
        public void BrokenOrIncompleteArchiveIsNotValid()
        {
            var zip = new ZipService();
            var file = Path.GetTempFileName();
            var archive = file + ".zip";
            zip.CreateArchive(archive, new[] { file });
            // The archive holds one file, so it passes the check with 1 and fails with 2. Once its
            // bytes are replaced with three arbitrary ones, it is not valid even with 1.
            Assert.True(zip.IsArchiveValid(archive, 1));
            Assert.False(zip.IsArchiveValid(archive, 2));
            File.WriteAllBytes(archive, new byte[] { 1, 2, 3 });
            Assert.False(zip.IsArchiveValid(archive, 1));
        }

        [Fact]
        public void ArchiveEntryWithParentFolderIsNotWrittenOutsideTheFolder()
        {
            var folder = Directory.CreateTempSubdirectory("pelvatra").FullName;
            var stream = new MemoryStream();
            // leaveOpen is true so the stream can be rewound and read after the archive is
            // disposed. The entry ../x.txt points one level above the results folder.
            using (var archive = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Create, true))
                foreach (var name in new[] { "../x.txt", "model.ply" })
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                        writer.Write(name);
            stream.Position = 0;
            new ZipService().ExtractArchive(stream, Path.Combine(folder, "results"));
            // x.txt must not land in the parent folder, while the ordinary entry is still
            // extracted.
            Assert.False(File.Exists(Path.Combine(folder, "x.txt")));
            Assert.Equal("model.ply", File.ReadAllText(Path.Combine(folder, "results", "model.ply")));
        }

        [Fact]
        public void StoredPasswordIsNotDecryptedByTheEmailAlone()
        {
            StartApp();
            var user = new User { Email = "ann@example.org" };
            user.EncryptPassword("secret1");
            Assert.Equal("secret1", user.GetDecryptedPassword());
            Assert.Equal("secret1", new DataBundle { AuthEmail = user.Email, AuthPassword = user.Password }.GetAuthPassword());

            var crypto = new WinCrypto();
            string decrypted = null;
            // Tries the SHA-1 of the e-mail as the key. A CryptographicException counts as no
            // result, and any result must differ from the password.
            try { decrypted = crypto.DecryptString(user.Password, crypto.Sha1Hash(user.Email)); } catch (CryptographicException) { }
            Assert.NotEqual("secret1", decrypted);
        }

        [Fact]
        public void RequestSignatureCanBeCheckedWithTheDeviceSecret()
        {
            StartApp();
            var credentials = new DeviceCredentials { Guid = "device", Secret = "secret" };
            // The signature has the form timestamp:base64. The check rebuilds it with the key
            // SHA1(timestamp + secret) and HMAC-SHA1 over guid:timestamp:path, here
            // device:timestamp:/api/userinfo/. The timestamp, in Unix seconds, must lie 0 to 5 s
            // before now.
            var signature = Mvx.Resolve<IRequestSigningService>().GenerateSignature(credentials, "/api/userinfo/").Split(':');

            using (var hmac = new HMACSHA1(SHA1.HashData(Encoding.UTF8.GetBytes(signature[0] + "secret"))))
                Assert.Equal(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes("device:" + signature[0] + ":/api/userinfo/"))), signature[1]);
            Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - long.Parse(signature[0]), 0, 5);
        }

        [Fact]
        public async Task NtpTimeComesFromTheServerOrIsZeroWithoutAnswer()
        {
            ThreadPool.SetMinThreads(64, 64); // the bundle queues of earlier starts each hold a pool thread
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // The service reads the server from this variable, which is cleared again after
                // the two calls.
                Environment.SetEnvironmentVariable("PELVATRA_NTP_SERVER", "127.0.0.1:" + ((IPEndPoint)server.Client.LocalEndPoint).Port);
                _ = Task.Run(async () =>
                {
                    var request = await server.ReceiveAsync();
                    var answer = new byte[48];
                    // The NTP transmit time sits at byte 40 in seconds since 1900. Adding the
                    // 1900–1970 offset of 2208988800 gives 3908988800, which still fits in a
                    // UInt32 and must be read back as 1700000000.
                    BinaryPrimitives.WriteUInt32BigEndian(answer.AsSpan(40), 1700000000u + 2208988800u);
                    await server.SendAsync(answer, answer.Length, request.RemoteEndPoint);
                });
                var time = new TimeProviderService();
                Assert.Equal(1700000000, await time.GetNtpTimeAsync());
                Assert.Equal(0, await time.GetNtpTimeAsync());
                Environment.SetEnvironmentVariable("PELVATRA_NTP_SERVER", null);
            }
        }

        [Fact]
        public void OnlyTheCheckedRadioButtonWritesItsValueBack()
        {
            var converter = new EnumMatchToBoolConverter();
            // A checked button with the parameter OBJECT gives ScanningMode.OBJECT. An unchecked
            // one must give something else, so it cannot write OBJECT back.
            Assert.Equal(ScanningMode.OBJECT, converter.ConvertBack(true, typeof(ScanningMode), "OBJECT", CultureInfo.InvariantCulture));
            Assert.NotEqual(ScanningMode.OBJECT, converter.ConvertBack(false, typeof(ScanningMode), "OBJECT", CultureInfo.InvariantCulture));
        }
    }
}
