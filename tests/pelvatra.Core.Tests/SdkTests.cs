/*
 * Runs the core's bundle, scanning, local-calculation and licence services through whole jobs
 * against what TestPlatform registers. xUnit builds a new instance of the class for each test, so
 * every test gets a fresh temp folder, and the constructor redoes the container's registrations
 * before anything is resolved. Scan chains bundle creation, capture start, scanning and stop, then
 * waits for the finished stage, so later steps find captured data on disk. Free exports are used
 * up by writing a device-exports record straight into the data store, and both licence tests build
 * on that.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using pelvatra.Core.DllImport;
using pelvatra.Core.ScanningApi;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.ViewModels;
using pelvatra.Core.ViewModels.DisplayItems;
using Xunit;

namespace pelvatra.Core.Tests
{
    // Core jobs that run on the scanning SDK stand-in (stubs/scanner_sdk): scanning, local calculation, licence and export check.
    public class SdkTests
    {
        /// <summary>
        /// Its initializer runs before the constructor body, so the file store, plugins,
        /// dispatchers and data store are in place before the registrations below.
        /// </summary>
        readonly TestPlatform platform = new TestPlatform();

        public SdkTests()
        {
            Mvx.RegisterSingleton<IFileHelperService>(new FileHelper(platform.Root));
            // These platform interfaces get Idle proxies, so any call on them returns an empty
            // value instead of failing to resolve.
            TestPlatform.Register<Graphics.IModelViewer>();
            TestPlatform.Register<Services.Application.ISystemUtilsService>();
            TestPlatform.Register<Services.Samples.ISampleService>();
            TestPlatform.Register<Services.Media.IImageLoaderService>();
            TestPlatform.Register<Services.Sharing.IFacebookService>();
            // BundleFileUtility keeps the first test's bundles folder in a static; empty it, as bundle ids restart.
            if (Directory.Exists(BundleFileUtility.GetBundlesDirectory()))
                Directory.Delete(BundleFileUtility.GetBundlesDirectory(), true);
            TestPlatform.RegisterCoreServices();
        }

        /// <summary>
        /// Keeps FileHelperService's behaviour except that both directories are the temp root,
        /// sending email does nothing and the EULA path is null.
        /// </summary>
        class FileHelper : FileHelperService
        {
            readonly string root;
            public FileHelper(string root) { this.root = root; }
            public override string GetInstallationDirectoryPath() { return root; }
            public override string BrowseDirectory() { return root; }
            public override void SendFileByEmail(string filePath, string toEmail, string subject, string message) { }
            public override string GetEULAFile() { return null; }
        }

        // A new bundle, once the start-up clean-up of bundles in state Capturing has run.
        static int NewBundle(ScanningMode mode)
        {
            var bundles = Mvx.Resolve<IBundleService>();
            // The fixed 200 ms pause is all this method does to let that clean-up come first.
            Thread.Sleep(200);
            return bundles.CreateNewBundle(mode).Id;
        }

        static int Scan(ScanningMode mode)
        {
            int id = NewBundle(mode);
            var scanning = new ScanningService();
            var p = new ScanningParamsExt();
            p.baseParams.outputDirectory = BundleFileUtility.GetDirectory(id, BundleDir.CAPTURED_DATA);
            Assert.Equal(ScanningSdkStatus.SCANNING_SDK_OK, scanning.StartCapturing(id, p, new DrawingParams(), false));
            Assert.True(scanning.BeginScanning());
            scanning.StopCapturing(true);
            // StopCapturing is followed by polling, up to Until's default 10 s, for the finished
            // stage before the id is handed back.
            TestPlatform.Until(() => scanning.Stage == ScanningStage.STAGE_FINISHED);
            return id;
        }

        [Fact]
        public void ScanningSessionLeavesMeshInBundle()
        {
            int id = Scan(ScanningMode.BUST);
            Assert.True(File.Exists(BundleFileUtility.GetFile(id, BundleFile.ONLINE_MESH)));
            Assert.Equal(BundleState.Idle, Mvx.Resolve<IBundleService>().GetBundleById(id).State);
        }

        [Fact]
        public async Task LocalCalculationFinishesCapturedBundleOnly()
        {
            int id = Scan(ScanningMode.OBJECT);
            var calculation = Mvx.Resolve<ILocalCalculationService>();
            // WaitAsync throws a TimeoutException if calculation takes over 10 s, failing the test
            // instead of hanging it.
            Assert.True(await calculation.CalculateAsync(id).WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.True(File.Exists(BundleFileUtility.GetFile(id, BundleFile.MODEL_MESH_PLY)));
            Assert.True(Mvx.Resolve<IBundleService>().GetBundleById(id).IsComputedLocally);

            int empty = NewBundle(ScanningMode.OBJECT);
            // A bundle that was never scanned has no captured data, and calculation reports false
            // for it.
            Assert.False(await calculation.CalculateAsync(empty).WaitAsync(TimeSpan.FromSeconds(10)));
        }

        static void UseUpFreeExports()
        {
            // The record is keyed to this machine's hardware fingerprint, and a count of 3 is
            // enough for the licence service to report NO_LICENSE, as the licence-status test
            // shows.
            Mvx.Resolve<IDataStore>().UpdateSingleItem(new DeviceExports { HardwareFingerPrint = SharedLibrary.LicenseMethods.GetHardwareFingerprint(), ExportsCount = 3 });
        }

        [Fact]
        public async Task LicenceStatusWithoutLicence()
        {
            var licence = Mvx.Resolve<ILicenseService>();
            Assert.Equal(LicenseStatus.HAS_FREE_EXPORTS, await licence.GetLicenseStatus());
            UseUpFreeExports();
            Assert.Equal(LicenseStatus.NO_LICENSE, await licence.GetLicenseStatus());
        }

        [Fact]
        public void ExportAsksForLicenceOnceFreeExportsAreUsedUp()
        {
            UseUpFreeExports();
            var viewer = Mvx.IocConstruct<ModelViewerViewModel>();
            viewer.Init(-1, "Sample", ModelViewerViewModel.MeshType.SampleModel);
            ProgressDialogDisplayItem dialog = null;
            // Keeps the context of each dialog shown, so the wait below sees the latest one.
            viewer.ShowDialog += (type, context) => dialog = (ProgressDialogDisplayItem)context;
            viewer.ShareMenuItem.SaveAsObjCommand.Execute(null);
            // Waits up to 10 s for the no-free-exports dialog to be shown by the export flow.
            TestPlatform.Until(() => dialog?.Title == Resources.Localization.DialogNoFreeModelExportsAreAvailable);
            dialog.NoButtonClickCommand.Execute(null);
        }
    }
}
