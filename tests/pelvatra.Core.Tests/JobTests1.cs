/*
 * Drives the gallery and viewer view models through whole jobs and then checks the bundle store,
 * the files on disk and the recorded renderer calls. The jobs run against test servers on free
 * ports and against DispatchProxy platform services. The constructor rebuilds the container for
 * each test. It points every folder at one helper folder, registers a recording viewer and a user
 * whose yes/no answer is User.Answer, empties the bundles folder, and then registers the core
 * services. The helpers add finished bundles and open the gallery, load the viewer from the last
 * navigation request, and start a server. The static fields viewerCalls, root and User.Answer are
 * shared by every instance and reset in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using pelvatra.Core.DllImport;
using pelvatra.Core.Graphics;
using pelvatra.Core.ScanningApi;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Samples;
using pelvatra.Core.Services.UserSettings;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Services.Media;
using pelvatra.Core.Services.Sharing;
using pelvatra.Core.Utils;
using pelvatra.Core.ViewModels;
using pelvatra.Core.ViewModels.DisplayItems;
using pelvatra.UI.WinDesktop.Services;
using pelvatra.UserInteractionPlugin;
using pelvatra.Windows.Services;
using PelvatraCloud;
using Xunit;

namespace pelvatra.Core.Tests
{
    // Jobs from the gallery: processing without an account, the 3D viewer, editing a model's name and description,
    // deleting models, exporting a model to a file, sharing it to Sketchfab and to Facebook.
    public class JobTests1
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh platform with its
        /// own Root and Requests.
        /// </summary>
        readonly TestPlatform platform = new TestPlatform();
        /// <summary>
        /// This is static because DispatchProxy.Create builds Viewer through a parameterless
        /// constructor, so Viewer cannot reach the test instance. Viewer writes under a lock, and
        /// the constructor clears the list.
        /// </summary>
        static readonly List<string> viewerCalls = new List<string>();
        /// <summary>
        /// Folders' overrides read this field. It is set at the start of the constructor, before
        /// Folders is registered and can be asked for a path.
        /// </summary>
        static string root;

        public JobTests1()
        {
            // The folder is created under the platform Root, so installation, browse and export
            // paths all lead to one folder that already exists.
            root = Directory.CreateDirectory(Path.Combine(platform.Root, "helper")).FullName;
            // A real FileHelperService with four overrides, so anything else it does runs as in
            // the program.
            Mvx.RegisterSingleton<IFileHelperService>(new Folders());
            // Every IModelViewer call goes through Viewer.Invoke, which records it in viewerCalls.
            Mvx.RegisterSingleton<IModelViewer>(DispatchProxy.Create<IModelViewer, Viewer>());
            // Every IUserInteraction call goes through User.Invoke, so each yes/no question gets
            // User.Answer.
            Mvx.RegisterSingleton<IUserInteraction>(DispatchProxy.Create<IUserInteraction, User>());
            // The Facebook and export tests register their own IFacebookService,
            // IImageLoaderService or ISampleService later; the registration made last is the one
            // the container resolves.
            TestPlatform.Register<Services.Application.ISystemUtilsService>();
            TestPlatform.Register<Services.Samples.ISampleService>();
            TestPlatform.Register<Services.Media.IImageLoaderService>();
            TestPlatform.Register<Services.Sharing.IFacebookService>();
            TestPlatform.Register<Services.Application.IDebugService>();
            // Bundle folders stay on disk between tests. Without this step the gallery would list
            // earlier tests' models, and the delete test's one-folder check would fail.
            if (Directory.Exists(BundleFileUtility.GetBundlesDirectory()))
                Directory.Delete(BundleFileUtility.GetBundlesDirectory(), true);
            TestPlatform.RegisterCoreServices();
            // Earlier tests leave calls in this static list.
            viewerCalls.Clear();
            // True by default, so each question is accepted unless a test sets the answer to false
            // first.
            User.Answer = true;
        }

        // The platform's renderer: notes each call, every model loads.
        public class Viewer : TestPlatform.Idle
        {
            /// <summary>
            /// Each call is recorded as its name followed by its arguments joined with spaces, for
            /// example "ChangeModelMode Surface". LoadModelData returns 1, and every other method
            /// falls back to TestPlatform.Idle.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                lock (viewerCalls) viewerCalls.Add(method.Name + " " + string.Join(" ", args));
                return method.Name == "LoadModelData" ? 1 : base.Invoke(method, args);
            }
        }

        // The platform's file helper: every folder it names, and the folder the user browses to, is one test folder.
        class Folders : FileHelperService
        {
            public override string GetInstallationDirectoryPath() { return root; }
            public override string BrowseDirectory() { return root; }
            public override void SendFileByEmail(string filePath, string toEmail, string subject, string message) { }
            /// <summary>
            /// Returns no licence file.
            /// </summary>
            public override string GetEULAFile() { return null; }
        }

        // The user gives one answer to every question.
        public class User : TestPlatform.Idle
        {
            public static bool Answer;

            /// <summary>
            /// Each method that returns Task&lt;bool&gt; completes at once with Answer. This covers
            /// every question in these jobs. Other methods fall back to Idle.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                return method.ReturnType == typeof(Task<bool>) ? Task.FromResult(Answer) : base.Invoke(method, args);
            }
        }

        // A stand-in server on a free port.
        static T StandIn<T>() where T : StandInServer, new()
        {
            // Port 0 lets the operating system pick a free loopback port. The probe is stopped
            // again so that the server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new T();
            server.Start(port);
            return server;
        }

        // The cloud stand-in on a free port, with the program pointed at it and the device registered.
        static CloudServer Cloud()
        {
            // The crypto and application-info services are registered before the address is saved
            // and the device registration starts.
            var cloud = StandIn<CloudServer>();
            Mvx.RegisterType<ICrypto, WinCrypto>();
            Mvx.RegisterSingleton(DispatchProxy.Create<IApplicationInfoService, CloudTests.Platform>());
            // The address is saved before Init, so the device registers with this server.
            Mvx.Resolve<IAppParamsService>().SaveParameters(serverAddress: cloud.Address);
            Mvx.Resolve<IDeviceRegistrationService>().Init();
            // Tests start only once the store holds credentials for this server's address.
            TestPlatform.Until(() => Mvx.Resolve<IDataStore>().Find<DeviceCredentials>(d => d.Server == cloud.Address).Count > 0);
            return cloud;
        }

        // Finished models in the store, then the gallery as the program opens it.
        static GalleryViewModel Gallery(int count, BundleState state = BundleState.Finished)
        {
            // Resolving the bundle service starts it; the sleep keeps the new bundles from meeting
            // its clean-up.
            var bundles = Mvx.Resolve<IBundleService>();
            Thread.Sleep(200); // the start-up clean-up of unfinished scans runs first
            for (int i = 0; i < count; i++)
            {
                int id = bundles.CreateNewBundle(ScanningMode.BUST).Id;
                // The mesh file holds only the text "ply", a header with no mesh. The Sketchfab
                // failure test depends on this.
                File.WriteAllText(BundleFileUtility.GetFile(id, BundleFile.MODEL_MESH_PLY), "ply");
                // Finalized with the given state, 100 and the scan bundle type.
                bundles.FinalizeNewBundle(id, state, 100, BundleType.ScanBundle);
            }
            // Built through the container and initialised as the program does, so DataBundles is
            // filled from the store.
            var gallery = Mvx.IocConstruct<GalleryViewModel>();
            gallery.Init();
            return gallery;
        }

        // A finished model that holds the shipped sample mesh, open in the viewer.
        ModelViewerViewModel OpenFinishedModel(out int id)
        {
            // Reads the card's bundle id through the out parameter so that callers can check the
            // store afterwards.
            var card = Gallery(1).DataBundles[0];
            id = card.Bundle.Id;
            // GallerySamplesTests.ProgramFolder is used only to find the program folder and its
            // SampleModels/Tetrahedron files.
            var sample = Path.Combine(DispatchProxy.Create<IFileHelperService, GallerySamplesTests.ProgramFolder>().GetInstallationDirectoryPath(), "SampleModels", "Tetrahedron");
            // Overwrites the placeholder "ply" mesh and adds a texture, so conversion and
            // rendering have a real model to work on.
            File.Copy(Path.Combine(sample, "model_mesh.ply"), BundleFileUtility.GetFile(id, BundleFile.MODEL_MESH_PLY), true);
            File.Copy(Path.Combine(sample, "model_texture.jpg"), BundleFileUtility.GetFile(id, BundleFile.MODEL_TEXTURE), true);
            // Clicking the card adds a navigation request, and MvxViewModelLoader turns the newest
            // request into the viewer. The wait holds until loading ends.
            card.BundleClickCommand.Execute(null);
            var viewer = (ModelViewerViewModel)new MvxViewModelLoader().LoadViewModel(platform.Requests.Last());
            TestPlatform.Until(() => !viewer.IsProgressRingVisible);
            return viewer;
        }

        /// <summary>
        /// Reads the bundle from the service on each call, so a poll sees later saves. It returns
        /// null after a delete, which the delete tests wait for.
        /// </summary>
        static DataBundle Stored(int id)
        {
            return Mvx.Resolve<IBundleService>().GetBundleById(id);
        }

        [Fact]
        public void FullBodyScanIsSavedAndTheGalleryShowsMyModels()
        {
            Mvx.Resolve<IBundleService>();
            Thread.Sleep(200); // the start-up clean-up of unfinished scans runs first
            // Registered lazily, so the scanning API is built only when ScanningViewModel asks for
            // it.
            Mvx.LazyConstructAndRegisterSingleton<IScanningService, RealSenseScanningApi>();
            var scanning = Mvx.IocConstruct<ScanningViewModel>();
            scanning.Init(ScanningMode.FULL_BODY, false, false);
            Assert.Equal(4, scanning.DisplayedTips.Count); // first scan: every tip, the camera waits for "Got it"
            // Hiding the tips lets capture reach Starting. The first ScanningCommand starts the
            // scan. The second one, sent once the start button is enabled again, ends it.
            scanning.HideInitTipsCommand.Execute(null);
            TestPlatform.Until(() => scanning.CapturingState == CapturingState.Starting);
            scanning.ScanningCommand.Execute(null);
            TestPlatform.Until(() => scanning.CapturingState == CapturingState.Scanning && scanning.IsStartButtonEnabled);
            scanning.ScanningCommand.Execute(null);
            // Ending the scan makes one navigation request, whose displayMyModelTab parameter is
            // true.
            TestPlatform.Until(() => platform.Requests.Count == 1);
            Assert.Equal(true, platform.Requests[0].ParameterValues["displayMyModelTab"]);
            var bundle = Mvx.Resolve<IBundleService>().GetAllBundles().Single();
            // Processing leaves the bundle Idle; only then are the online mesh and the display
            // image checked.
            TestPlatform.Until(() => Stored(bundle.Id).State == BundleState.Idle);
            Assert.True(File.Exists(BundleFileUtility.GetFile(bundle.Id, BundleFile.ONLINE_MESH)));
            Assert.True(File.Exists(BundleFileUtility.GetFile(bundle.Id, BundleFile.DISPLAY_IMAGE))); // the card's picture of the scan
            // Saved by this scan. The four tips counted above depend on this flag being unset at
            // the start.
            Assert.True(Mvx.Resolve<IAppParamsService>().GetParameters().IsFirstScanDone);
        }

        [Fact]
        public void ScanIsSentToTheCloudWithoutAnAccount()
        {
            var cloud = Cloud();
            try
            {
                // Created in the Idle state, so the final-model command has a bundle to send.
                var card = Gallery(1, BundleState.Idle).DataBundles[0];
                User.Answer = false; // "Proceed" without registration
                card.FinalModelButtonCommand.Execute(null);
                // Depends on BundleState's numeric order: any state from Compressing up to, but
                // not including, Finished means the bundle is on its way to the cloud.
                TestPlatform.Until(() => Stored(card.Bundle.Id).State >= BundleState.Compressing && Stored(card.Bundle.Id).State < BundleState.Finished);
                var users = Mvx.Resolve<IUserService>();
                Assert.True(users.IsUserAnonymous);
                Assert.Equal(2, users.CountModelsForAnonymousAccount());
                Mvx.Resolve<IBundleService>().DeleteBundleAsync(card.Bundle.Id); // waits for the loader's step, then no work is left
                TestPlatform.Until(() => Stored(card.Bundle.Id) == null);
            }
            finally
            {
                // Stopped in finally, so a failed assertion does not leave the server holding its
                // port for later tests.
                cloud.Stop();
            }
        }

        [Fact]
        public void ViewerLoadsTheModelAndSwitchesTextureAndSurface()
        {
            var gallery = Gallery(1);
            int id = gallery.DataBundles[0].Bundle.Id;
            gallery.DataBundles[0].BundleClickCommand.Execute(null);
            var viewer = (ModelViewerViewModel)new MvxViewModelLoader().LoadViewModel(platform.Requests.Last());
            TestPlatform.Until(() => !viewer.IsProgressRingVisible);
            // The first recorded call is LoadModelData with the mesh path, the texture path and
            // False, joined by Viewer.Invoke.
            Assert.Equal("LoadModelData " + BundleFileUtility.GetFile(id, BundleFile.MODEL_MESH_PLY) + " "
                + BundleFileUtility.GetFile(id, BundleFile.MODEL_TEXTURE) + " False", viewerCalls[0]);

            viewer.ShowModelPropertiesCommand.Execute(null);
            Assert.True(viewer.ModelPropertiesPanel.IsTextureModeEnabled);
            // Setting the mode sends ChangeModelMode to the viewer at once.
            viewer.ModelPropertiesPanel.ModelDisplayMode = ModelMode.Surface;
            Assert.Equal("ChangeModelMode Surface", viewerCalls.Last());
            // Cancel sends Texture back to the renderer, since that mode was in force when the
            // panel opened, and then closes the panel.
            viewer.ModelPropertiesPanel.CancelButtonCommand.Execute(null);
            Assert.Equal("ChangeModelMode Texture", viewerCalls.Last());
            Assert.False(viewer.IsPanelOpen);
        }

        [Fact]
        public void ModelNameAndDescriptionAreStored()
        {
            var gallery = Gallery(1);
            var card = gallery.DataBundles[0];
            var raised = new List<string>();
            // Subscribed before the edit command, so the IsEnabled change raised while the panel
            // opens is caught.
            gallery.ModelInfoPanel.PropertyChanged += (o, e) => raised.Add(e.PropertyName);
            card.EditModelInfoCommand.Execute(null);
            Assert.Contains("IsEnabled", raised); // the panel's fields were bound disabled
            // The default name of a bundle created in BUST mode.
            Assert.Equal("Bust", gallery.ModelInfoPanel.ModelName);
            gallery.ModelInfoPanel.ModelName = "Anna";
            gallery.ModelInfoPanel.ModelDescription = "first scan";
            gallery.ModelInfoPanel.SaveModelInfoCommand.Execute(null);
            // The description is in the store as soon as the command returns, while the card's
            // name is polled because it updates later.
            Assert.Equal("first scan", Stored(card.Bundle.Id).Description);
            TestPlatform.Until(() => card.Bundle.Name == "Anna");
            Assert.False(gallery.IsPanelOpen);

            // The viewer reads the name just saved.
            card.BundleClickCommand.Execute(null);
            var viewer = (ModelViewerViewModel)new MvxViewModelLoader().LoadViewModel(platform.Requests.Last());
            viewer.ShowModelPropertiesCommand.Execute(null);
            Assert.Equal("Anna", viewer.ModelPropertiesPanel.ModelName);
            viewer.ModelPropertiesPanel.ModelName = "Anna B";
            // Apply stores the new name at once, and the viewer's title follows it.
            viewer.ModelPropertiesPanel.ApplyButtonCommand.Execute(null);
            Assert.Equal("Anna B", Stored(card.Bundle.Id).Name);
            TestPlatform.Until(() => viewer.ModelName == "Anna B");
        }

        [Fact]
        public void OneModelAndSelectedModelsAreDeleted()
        {
            var gallery = Gallery(4);
            var cards = gallery.DataBundles.ToList();
            // The context-menu control at index 1 is the one that deletes; the wait below checks
            // that both the stored bundle and the card are gone.
            cards[0].ContextMenu.Controls[1].Command.Execute(null);
            TestPlatform.Until(() => Stored(cards[0].Bundle.Id) == null && gallery.DataBundles.Count == 3);

            // In selecting mode a card click selects the card, so cards 1 and 3 are deleted
            // together by one command.
            gallery.SelectingModeClickCommand.Execute(null);
            cards[1].BundleClickCommand.Execute(null);
            cards[3].BundleClickCommand.Execute(null);
            gallery.DeleteSelectedBundlesCommand.Execute(null);
            TestPlatform.Until(() => Stored(cards[1].Bundle.Id) == null && Stored(cards[3].Bundle.Id) == null);
            // Only card 2 is left, in the gallery, in the store, and as the single id-named folder
            // in the bundles directory. This holds because the constructor emptied that directory.
            Assert.Equal(new[] { cards[2] }, gallery.DataBundles);
            Assert.NotNull(Stored(cards[2].Bundle.Id));
            Assert.Equal(new[] { cards[2].Bundle.Id.ToString() },
                Directory.GetDirectories(BundleFileUtility.GetBundlesDirectory()).Select(Path.GetFileName));
        }

        [Fact]
        public void SampleIsExportedWithAFreeExport()
        {
            var cloud = Cloud();
            try
            {
                // Replaces the sample service registered in the constructor, so the gallery lists
                // the shipped Tetrahedron sample.
                Mvx.RegisterSingleton<ISampleService>(new WinSampleService(Mvx.Resolve<MvvmCross.Plugins.File.IMvxFileStore>(),
                    DispatchProxy.Create<IFileHelperService, GallerySamplesTests.ProgramFolder>()));
                // No bundles are created here; the sample list fills asynchronously, so the test
                // waits for it.
                var gallery = Gallery(0);
                TestPlatform.Until(() => gallery.SampleModels.Count == 1);
                gallery.SampleModels[0].OpenSampleModelCommand.Execute(null);
                var viewer = (ModelViewerViewModel)new MvxViewModelLoader().LoadViewModel(platform.Requests.Last());
                var dialogs = new List<ProgressDialogDisplayItem>();
                // Collects every dialog the viewer shows, in order. The first asks whether to use
                // a free export, and the second reports the export.
                viewer.ShowDialog += (type, context) => dialogs.Add((ProgressDialogDisplayItem)context);
                viewer.ShareMenuItem.SaveAsObjCommand.Execute(null);
                TestPlatform.Until(() => dialogs.Count == 1 && dialogs[0].Title == Resources.Localization.DialogFreeExports);
                dialogs[0].YesButtonClickCommand.Execute(null);
                TestPlatform.Until(() => dialogs.Count == 2 && dialogs[1].Title == Resources.Localization.ShareModelSuccessfullyExported);
                // Browse returns root, so the export lands in a folder named after the sample with
                // "_obj" added. The first line of the file that starts with "v " is an OBJ vertex
                // line.
                Assert.StartsWith("v ", File.ReadAllLines(Path.Combine(root, "Tetrahedron_obj", "model_mesh.obj")).First(l => l.StartsWith("v ")));
                Assert.True(File.Exists(Path.Combine(root, "Tetrahedron_obj", "model_texture.jpg")));
                // The licence service reports two free exports after this one.
                Assert.Equal(2, Mvx.Resolve<ILicenseService>().FreeExportsLeft());
                // Closes the success dialog before the server stops.
                dialogs[1].YesButtonClickCommand.Execute(null);
            }
            finally
            {
                cloud.Stop();
            }
        }

        // Shares the viewer's model to Sketchfab with a free export; the progress dialog once it shows the title.
        static SketchfabProgressDialogDisplayItem ShareToSketchfab(ModelViewerViewModel viewer, string title)
        {
            // Subscribes before sharing. The first dialog asks whether to use a free export. Once
            // it is confirmed, that same dialog object changes its title as the upload goes on, so
            // the helper polls dialogs[0] until it shows the expected title, whether success or
            // failure.
            var dialogs = new List<ProgressDialogDisplayItem>();
            viewer.ShowDialog += (type, context) => dialogs.Add((ProgressDialogDisplayItem)context);
            viewer.ShareMenuItem.ShareToSketchfabCommand.Execute(null);
            viewer.SketchfabPanel.Token = "sketchfab-token";
            viewer.SketchfabPanel.ShareCommand.Execute(null);
            TestPlatform.Until(() => dialogs.Count == 1 && dialogs[0].Title == Resources.Localization.DialogFreeExports);
            dialogs[0].YesButtonClickCommand.Execute(null);
            var dialog = (SketchfabProgressDialogDisplayItem)dialogs[0];
            TestPlatform.Until(() => dialog.Title == title);
            return dialog;
        }

        [Fact]
        public void ModelIsSharedToSketchfabWithAFreeExport()
        {
            var cloud = Cloud();
            var sketchfab = StandIn<SketchfabServer>();
            // The program reads this variable for the Sketchfab address. It is cleared in finally,
            // so later tests are not pointed at a stopped server.
            Environment.SetEnvironmentVariable("PELVATRA_SKETCHFAB_SERVER", sketchfab.Address);
            try
            {
                var viewer = OpenFinishedModel(out int id);
                var dialog = ShareToSketchfab(viewer, Resources.Localization.SketchfabSharedSuccessfully);

                // The server holds exactly one upload. The link the dialog shows is built from
                // that upload's uid and saved on the bundle.
                var model = Assert.Single(sketchfab.Models.Values);
                Assert.Equal("https://sketchfab.com/models/" + model.Uid, dialog.ModelLink);
                Assert.Equal(dialog.ModelLink, Stored(id).SketchfabLink);
                // The upload carries the bundle's default name and the token typed into the panel.
                Assert.Equal(("Bust", "sketchfab-token"), (model.Name, model.Token));
                // The upload is a zip archive. Its model_mesh.obj has a vertex line, which shows
                // the PLY mesh was converted to OBJ.
                using (var zip = new ZipArchive(new MemoryStream(model.Zip)))
                    Assert.StartsWith("v ", new StreamReader(zip.GetEntry("model_mesh.obj").Open()).ReadToEnd().Split('\n').First(l => l.StartsWith("v ")));
                // Waits with a longer limit for the shading setting, which comes after the upload.
                TestPlatform.Until(() => model.Shading == "{\"type\":\"shadeless\"}", 15); // once Sketchfab has processed the model
                dialog.YesButtonClickCommand.Execute(null);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PELVATRA_SKETCHFAB_SERVER", null);
                sketchfab.Stop();
                cloud.Stop();
            }
        }

        [Fact]
        public void SketchfabShareOfAModelThatDoesNotConvertShowsTheFailure()
        {
            var cloud = Cloud();
            var sketchfab = StandIn<SketchfabServer>();
            Environment.SetEnvironmentVariable("PELVATRA_SKETCHFAB_SERVER", sketchfab.Address);
            try
            {
                // The bundle's mesh is the one-line "ply" file written by Gallery, so conversion
                // fails.
                var card = Gallery(1).DataBundles[0]; // its mesh file holds no mesh
                card.BundleClickCommand.Execute(null);
                var viewer = (ModelViewerViewModel)new MvxViewModelLoader().LoadViewModel(platform.Requests.Last());
                TestPlatform.Until(() => !viewer.IsProgressRingVisible);
                var dialog = ShareToSketchfab(viewer, Resources.Localization.SketchfabFailed);
                // Ends on the failure title, with no link and nothing stored on the server.
                Assert.False(dialog.IsModelLinkAvailable);
                Assert.Empty(sketchfab.Models);
                dialog.YesButtonClickCommand.Execute(null);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PELVATRA_SKETCHFAB_SERVER", null);
                sketchfab.Stop();
                cloud.Stop();
            }
        }

        // The desktop's Facebook login window hands the core this token.
        class LoginWindow : FacebookService
        {
            /// <summary>
            /// Only the token request is overridden; the rest of FacebookService runs as in the
            /// program.
            /// </summary>
            protected override Task<string> RequestAccessTokenAsync() { return Task.FromResult("facebook-token"); }
        }

        // The desktop's OpenGL file renderer draws the video through the scanning SDK as this does.
        public class VideoRenderer : TestPlatform.Idle
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Only RenderModelVideo is handled. Its arguments are read by position: 0 is the
                // model list, 1 the output path, 2 to 4 the logo data and two sizes, and 5 a
                // pointer passed on to the render call.
                if (method.Name != "RenderModelVideo")
                    return base.Invoke(method, args);
                var renderer = SharedLibrary.ModelToFileRendererMethods.CreateModelToFileRenderer(0, 0);
                foreach (var model in (List<ModelInfo>)args[0])
                    SharedLibrary.ModelToFileRendererMethods.AddModel(renderer, model.meshFile, model.textureFile, model.isEncrypted);
                SharedLibrary.ModelToFileRendererMethods.SetLogo(renderer, (IntPtr)args[2], (int)args[3], (int)args[4]);
                bool done = SharedLibrary.ModelToFileRendererMethods.RenderModelVideo(renderer, (string)args[1], (IntPtr)args[5]);
                // The renderer is destroyed after rendering, whatever the result, and that result
                // is returned.
                SharedLibrary.ModelToFileRendererMethods.DestroyModelToFileRenderer(renderer);
                return done;
            }
        }

        // No logo file here.
        class NoImages : ImageLoaderService
        {
            protected override byte[] LoadImage(string fileName, out int width, out int height, out int channels)
            {
                // Reports zero width, height and channels and no data for every image name.
                width = height = channels = 0;
                return null;
            }
        }

        [Fact]
        public void ModelIsSharedToFacebookAsAVideo()
        {
            var cloud = Cloud();
            var facebook = StandIn<FacebookServer>();
            Environment.SetEnvironmentVariable("PELVATRA_FACEBOOK_SERVER", facebook.Address);
            try
            {
                // These registrations take the place of the constructor's registrations: the fixed
                // login token, the empty image loader and the renderer backed by the scanning SDK.
                Mvx.RegisterSingleton<IFacebookService>(new LoginWindow());
                Mvx.RegisterSingleton<IImageLoaderService>(new NoImages());
                Mvx.RegisterSingleton(DispatchProxy.Create<IModelToFileRenderer, VideoRenderer>());
                var viewer = OpenFinishedModel(out int id);
                var dialogs = new List<ProgressDialogDisplayItem>();
                viewer.ShowDialog += (type, context) => dialogs.Add((ProgressDialogDisplayItem)context);
                viewer.ShareMenuItem.ShareToFacebookCommand.Execute(null);
                var panel = viewer.FacebookPanel;
                // Opening the share panel checks the stored user. With no login yet, the panel
                // settles on NotLoggedIn.
                TestPlatform.Until(() => panel.UserStatus == ViewModels.DisplayItems.Panels.FacebookDialogDisplayItem.UserStatuses.NotLoggedIn);
                panel.LogInCommand.Execute(null);
                TestPlatform.Until(() => panel.UserStatus == ViewModels.DisplayItems.Panels.FacebookDialogDisplayItem.UserStatuses.LoggedIn);
                Assert.StartsWith("Facebook User ", panel.UserName);
                panel.GenerateCommand.Execute(null);
                // The path is polled until it is no longer empty, which shows the video file has
                // been written.
                TestPlatform.Until(() => panel.VideoFilePath != string.Empty);
                // Read before the upload, so the bytes can be compared with what the server
                // received.
                var video = File.ReadAllBytes(panel.VideoFilePath);
                panel.UploadCommand.Execute(null);
                // The last dialog's description reaches the completion text when the upload is
                // done.
                TestPlatform.Until(() => dialogs.Last().Description == Resources.Localization.FacebookSharingComplete);

                var shared = Assert.Single(facebook.Videos);
                // The server got the same bytes under a title made from the model name.
                Assert.Equal(video, shared.Data);
                Assert.Equal("pelvaTra model: Bust", shared.Title);
                // The first four characters of the uploader's id appear in the user name that the
                // panel shows.
                Assert.Contains(shared.UserId.Substring(0, 4), panel.UserName);
                // Four ASCII bytes at the start of the file give the RIFF container signature.
                Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(video, 0, 4));
                dialogs.Last().YesButtonClickCommand.Execute(null);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PELVATRA_FACEBOOK_SERVER", null);
                facebook.Stop();
                cloud.Stop();
            }
        }

        [Fact]
        public void FacebookUserIsLoggedOutAfterLogOutOrWithoutThePublishPermission()
        {
            var facebook = StandIn<FacebookServer>();
            Environment.SetEnvironmentVariable("PELVATRA_FACEBOOK_SERVER", facebook.Address);
            try
            {
                Mvx.RegisterSingleton<IFacebookService>(new LoginWindow());
                var panel = OpenFinishedModel(out int id).FacebookPanel;
                panel.LogInCommand.Execute(null);
                TestPlatform.Until(() => panel.UserStatus == ViewModels.DisplayItems.Panels.FacebookDialogDisplayItem.UserStatuses.LoggedIn);
                panel.LogOutCommand.Execute(null);
                panel.CheckLoggedInUser(); // as the share menu does when it opens the panel
                // CheckLoggedInUser passes through Checking, so the test waits for it to leave
                // that state before it reads the result.
                TestPlatform.Until(() => panel.UserStatus != ViewModels.DisplayItems.Panels.FacebookDialogDisplayItem.UserStatuses.Checking);
                Assert.Equal(ViewModels.DisplayItems.Panels.FacebookDialogDisplayItem.UserStatuses.NotLoggedIn, panel.UserStatus);

                panel.LogInCommand.Execute(null);
                TestPlatform.Until(() => panel.UserStatus == ViewModels.DisplayItems.Panels.FacebookDialogDisplayItem.UserStatuses.LoggedIn);
                // Once the server reports that the publish permission was declined, the next check
                // treats the logged-in user as logged out.
                facebook.PublishDeclined = true;
                panel.CheckLoggedInUser();
                TestPlatform.Until(() => panel.UserStatus != ViewModels.DisplayItems.Panels.FacebookDialogDisplayItem.UserStatuses.Checking);
                Assert.Equal(ViewModels.DisplayItems.Panels.FacebookDialogDisplayItem.UserStatuses.NotLoggedIn, panel.UserStatus);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PELVATRA_FACEBOOK_SERVER", null);
                facebook.Stop();
            }
        }

        // Facebook is out of reach: logging in works, the GIF upload meets a network error.
        public class NetworkDown : TestPlatform.Idle
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == "LogInNewUserAsync")
                    return Task.FromResult(new FacebookUser { Token = "facebook-token" });
                if (method.Name == "UploadGifFileAsync")
                    return Task.FromException<string>(new System.Net.Http.HttpRequestException("Network is unreachable"));
                return base.Invoke(method, args);
            }
        }

        [Fact]
        public void FacebookGifShareShowsTheFailureOnANetworkError()
        {
            // Replaces the whole Facebook service, so this test needs no server.
            Mvx.RegisterSingleton(DispatchProxy.Create<IFacebookService, NetworkDown>());
            var viewer = OpenFinishedModel(out int id);
            var dialogs = new List<ProgressDialogDisplayItem>();
            viewer.ShowDialog += (type, context) => dialogs.Add((ProgressDialogDisplayItem)context);
            // Runs the panel's GIF share directly, without going through the share menu.
            viewer.FacebookPanel.ShareGifCommand.Execute(null);
            // The dialog's Yes button is enabled once the share has ended; only then is the
            // failure text checked.
            TestPlatform.Until(() => dialogs.Count == 1 && dialogs[0].YesButtonEnabled);
            Assert.Equal(Resources.Localization.FacebookSharingFailed, dialogs[0].Description);
            dialogs[0].YesButtonClickCommand.Execute(null);
        }
    }
}
