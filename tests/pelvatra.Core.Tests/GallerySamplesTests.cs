/*
 * Checks that the desktop sample service, reading through the container's file store and a proxy
 * file helper, finds exactly one sample model next to the desktop program's source folder, and
 * that the model's mesh file is a PLY file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using pelvatra.Core.Services.FileSystem;
using pelvatra.UI.WinDesktop.Services;
using Xunit;

namespace pelvatra.Core.Tests
{
    public class GallerySamplesTests
    {
        // The desktop program's folder, where its sample models lie beside the executable.
        public class ProgramFolder : TestPlatform.Idle
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Only the installation-folder query gets an answer. Five levels up from the test
                // output folder is taken to be the folder that holds src. Every other call falls
                // back to TestPlatform.Idle.
                return method.Name == "GetInstallationDirectoryPath"
                    ? Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src/pelvatra.UI.WinDesktop"))
                    : base.Invoke(method, args);
            }
        }

        [Fact]
        public void SamplesTabListsTheShippedSampleModel()
        {
            new TestPlatform();
            var samples = new WinSampleService(Mvx.Resolve<IMvxFileStore>(), DispatchProxy.Create<IFileHelperService, ProgramFolder>()).GetSamples().ToList();

            var sample = Assert.Single(samples);
            Assert.Equal("Tetrahedron", sample.Name);
            // A PLY file opens with the text "ply", so this shows that ModelFile points at a real
            // mesh file.
            Assert.StartsWith("ply", File.ReadAllText(sample.ModelFile));
        }
    }
}
