/*
 * Base for services that list sample models, each kept in its own folder under a samples
 * directory. Subclasses supply the sample names, the root directory and a load step. GetSamples
 * turns each name that loads into a Sample whose file paths use fixed file names inside that
 * folder.
 */
using System.Collections.Generic;
using System.IO;
using pelvatra.Core.Services.FileSystem;
using MvvmCross.Plugins.File;
using MvvmCross.Platform;

namespace pelvatra.Core.Services.Samples
{
    public abstract class SampleService : ISampleService
    {
        protected const string MESH_FILE = "model_mesh.ply";
        protected const string TEXTURE_FILE = "model_texture.jpg";
        protected const string DISPLAY_IMAGE_FILE = "model.png";
        protected const string SAMPLES_FOLDER = "SampleModels";
        protected List<string> sampleFiles = new List<string>() { MESH_FILE, TEXTURE_FILE, DISPLAY_IMAGE_FILE };

        protected IMvxFileStore fileStore;
        protected IFileHelperService fileHelperService;

        public SampleService(IMvxFileStore fileStore, IFileHelperService fileHelperService)
        {
            this.fileStore = fileStore;
            this.fileHelperService = fileHelperService;
        }

        protected abstract IEnumerable<string> GetSampleNames();
        protected abstract bool TryLoadSample(string sampleName);
        protected abstract string GetSamplesDirectory();

        /// <summary>
        /// This is an iterator, so the names are fetched and TryLoadSample runs lazily, item by
        /// item, on every enumeration rather than when this method is called.
        /// </summary>
        public IEnumerable<Sample> GetSamples()
        {
            var sampleNames = GetSampleNames();
            foreach (var sampleName in sampleNames)
            {
                var success = TryLoadSample(sampleName);
                // A sample that fails to load is skipped with a warning, and the sequence goes on
                // with the next name.
                if (!success)
                {
                    Mvx.Warning("Could not load sample: {0}", sampleName);
                    continue;
                }

                var sampleDir = GetSampleDirectory(sampleName);
                var sample = new Sample()
                {
                    Name = sampleName,
                    ModelFile = Path.Combine(sampleDir, MESH_FILE),
                    TextureFile = Path.Combine(sampleDir, TEXTURE_FILE),
                    DisplayImage = Path.Combine(sampleDir, DISPLAY_IMAGE_FILE)
                };

                yield return sample;
            }
        }

        public string GetSampleMeshFile(string modelName)
        {
            return Path.Combine(GetSampleDirectory(modelName), MESH_FILE);
        }

        public string GetSampleTextureFile(string modelName)
        {
            return Path.Combine(GetSampleDirectory(modelName), TEXTURE_FILE);
        }

        /// <summary>
        /// For example, root R and name "a" give R/a joined with the platform separator; none of
        /// the path helpers check that the folder or its files exist.
        /// </summary>
        public string GetSampleDirectory(string modelName)
        {
            return Path.Combine(GetSamplesDirectory(), modelName);
        }
    }
}
