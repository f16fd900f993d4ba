using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using pelvatra.Core.DllImport;
using pelvatra.Core.Graphics;
using pelvatra.Core.ScanningApi;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.ViewModels;
using pelvatra.UserInteractionPlugin;
using Xunit;

namespace pelvatra.Core.Tests
{
    // Jobs 6-8 from the gallery: the 3D viewer, editing a model's name and description, deleting models.
    public class JobTests1
    {
        readonly TestPlatform platform = new TestPlatform();
        static readonly List<string> viewerCalls = new List<string>();
        static string root;

        public JobTests1()
        {
            root = Directory.CreateDirectory(Path.Combine(platform.Root, "helper")).FullName;
            Mvx.RegisterSingleton<IFileHelperService>(DispatchProxy.Create<IFileHelperService, Folders>());
            Mvx.RegisterSingleton<IModelViewer>(DispatchProxy.Create<IModelViewer, Viewer>());
            Mvx.RegisterSingleton<IUserInteraction>(DispatchProxy.Create<IUserInteraction, Yes>());
            TestPlatform.Register<Services.Application.ISystemUtilsService>();
            TestPlatform.Register<Services.Samples.ISampleService>();
            TestPlatform.Register<Services.Media.IImageLoaderService>();
            TestPlatform.Register<Services.Sharing.IFacebookService>();
            TestPlatform.Register<Services.Application.IDebugService>();
            if (Directory.Exists(BundleFileUtility.GetBundlesDirectory()))
                Directory.Delete(BundleFileUtility.GetBundlesDirectory(), true);
            typeof(App).Assembly.CreatableTypes().EndingWith("Service").AsInterfaces().RegisterAsLazySingleton();
            Mvx.LazyConstructAndRegisterSingleton<ICameraApi, CameraApi>();
            viewerCalls.Clear();
        }

        // The platform's renderer: notes each call, every model loads.
        public class Viewer : TestPlatform.Idle
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                lock (viewerCalls) viewerCalls.Add(method.Name + " " + string.Join(" ", args));
                return method.Name == "LoadModelData" ? 1 : base.Invoke(method, args);
            }
        }

        // Every folder the file helper names is one folder of the test platform.
        public class Folders : TestPlatform.Idle
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                return method.ReturnType == typeof(string) ? root : base.Invoke(method, args);
            }
        }

        // The user says yes to every question.
        public class Yes : TestPlatform.Idle
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                return method.ReturnType == typeof(Task<bool>) ? Task.FromResult(true) : base.Invoke(method, args);
            }
        }

        static void Until(Func<bool> done)
        {
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(20);
            }
        }

        // Finished models in the store, then the gallery as the program opens it.
        static GalleryViewModel Gallery(int count)
        {
            var bundles = Mvx.Resolve<IBundleService>();
            Thread.Sleep(200); // the start-up clean-up of unfinished scans runs first
            for (int i = 0; i < count; i++)
            {
                int id = bundles.CreateNewBundle(ScanningMode.BUST).Id;
                File.WriteAllText(BundleFileUtility.GetFile(id, BundleFile.MODEL_MESH_PLY), "ply");
                bundles.FinalizeNewBundle(id, BundleState.Finished, 100, BundleType.ScanBundle);
            }
            var gallery = Mvx.IocConstruct<GalleryViewModel>();
            gallery.Init();
            return gallery;
        }

        static DataBundle Stored(int id)
        {
            return Mvx.Resolve<IBundleService>().GetBundleById(id);
        }

        [Fact]
        public void ViewerLoadsTheModelAndSwitchesTextureAndSurface()
        {
            var gallery = Gallery(1);
            int id = gallery.DataBundles[0].Bundle.Id;
            gallery.DataBundles[0].BundleClickCommand.Execute(null);
            var viewer = (ModelViewerViewModel)new MvxViewModelLoader().LoadViewModel(platform.Requests.Last());
            Until(() => !viewer.IsProgressRingVisible);
            Assert.Equal("LoadModelData " + BundleFileUtility.GetFile(id, BundleFile.MODEL_MESH_PLY) + " "
                + BundleFileUtility.GetFile(id, BundleFile.MODEL_TEXTURE) + " False", viewerCalls[0]);

            viewer.ShowModelPropertiesCommand.Execute(null);
            Assert.True(viewer.ModelPropertiesPanel.IsTextureModeEnabled);
            viewer.ModelPropertiesPanel.ModelDisplayMode = ModelMode.Surface;
            Assert.Equal("ChangeModelMode Surface", viewerCalls.Last());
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
            gallery.ModelInfoPanel.PropertyChanged += (o, e) => raised.Add(e.PropertyName);
            card.EditModelInfoCommand.Execute(null);
            Assert.Contains("IsEnabled", raised); // the panel's fields were bound disabled
            Assert.Equal("Bust", gallery.ModelInfoPanel.ModelName);
            gallery.ModelInfoPanel.ModelName = "Anna";
            gallery.ModelInfoPanel.ModelDescription = "first scan";
            gallery.ModelInfoPanel.SaveModelInfoCommand.Execute(null);
            Assert.Equal("first scan", Stored(card.Bundle.Id).Description);
            Until(() => card.Bundle.Name == "Anna");
            Assert.False(gallery.IsPanelOpen);

            card.BundleClickCommand.Execute(null);
            var viewer = (ModelViewerViewModel)new MvxViewModelLoader().LoadViewModel(platform.Requests.Last());
            viewer.ShowModelPropertiesCommand.Execute(null);
            Assert.Equal("Anna", viewer.ModelPropertiesPanel.ModelName);
            viewer.ModelPropertiesPanel.ModelName = "Anna B";
            viewer.ModelPropertiesPanel.ApplyButtonCommand.Execute(null);
            Assert.Equal("Anna B", Stored(card.Bundle.Id).Name);
            Until(() => viewer.ModelName == "Anna B");
        }

        [Fact]
        public void OneModelAndSelectedModelsAreDeleted()
        {
            var gallery = Gallery(4);
            var cards = gallery.DataBundles.ToList();
            cards[0].ContextMenu.Controls[1].Command.Execute(null);
            Until(() => Stored(cards[0].Bundle.Id) == null && gallery.DataBundles.Count == 3);

            gallery.SelectingModeClickCommand.Execute(null);
            cards[1].BundleClickCommand.Execute(null);
            cards[3].BundleClickCommand.Execute(null);
            gallery.DeleteSelectedBundlesCommand.Execute(null);
            Until(() => Stored(cards[1].Bundle.Id) == null && Stored(cards[3].Bundle.Id) == null);
            Assert.Equal(new[] { cards[2] }, gallery.DataBundles);
            Assert.NotNull(Stored(cards[2].Bundle.Id));
            Assert.Equal(new[] { cards[2].Bundle.Id.ToString() },
                Directory.GetDirectories(BundleFileUtility.GetBundlesDirectory()).Select(Path.GetFileName));
        }
    }
}
