/*
 * Renders the display images for a data bundle from its 3D mesh and texture files and records them
 * through the inherited `bundleService`. The work runs in `ProcessBundleFuncAsync`, which the base
 * task-queue class drives when `GenerateThumbnailAsync` hands it a bundle id. Texture-only bundles
 * get a single 3D display image. Photo bundles also get an optional predicted-hair image and one
 * combined head-plus-hair image per cloud hair file, and one of those is copied as the "with hair"
 * display image. A fresh `IModelToFileRenderer` is resolved from the Mvx container and disposed
 * for every render.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using MvvmCross.Platform;
using MvvmCross.Plugins.File;

using pelvatra.Core.Graphics;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Services.Samples.Hair;

namespace pelvatra.Core.Services.DataBundles
{
    class ThumbnailGenerator : BundleTaskQueueManager
    {
        /// <summary>
        /// These three services are resolved once in the constructor, so they must already be
        /// registered with Mvx when the generator is built.
        /// </summary>
        private readonly IMvxFileStore fileStore;
        private readonly IFileHelperService fileHelperService;
        private readonly IDataStore dataStore;

        public ThumbnailGenerator() : base()
        {
            Mvx.Trace("Constructing ThumbnailGenerator...");
            fileStore = Mvx.Resolve<IMvxFileStore>();
            fileHelperService = Mvx.Resolve<IFileHelperService>();
            dataStore = Mvx.Resolve<IDataStore> ();
        }

        /// <summary>
        /// The result is whatever the base class's `ProcessBundleAsync` returns for this bundle id.
        /// </summary>
        public async Task<bool> GenerateThumbnailAsync(int bundleId)
        {
            return await ProcessBundleAsync(bundleId);
        }

        /// <summary>
        /// The work runs on a thread-pool task. It returns true once all images are made, but
        /// throws when a required mesh or texture file is missing. Missing hair files do not cause
        /// a failure.
        /// </summary>
        protected override async Task<bool> ProcessBundleFuncAsync(DataBundle bundle)
        {
            return await Task.Run(() =>
                {
                    Mvx.Trace("Creating display image from 3D model for bundle {0}", bundle.Id);
                    // generate main display images

                    if (bundle.BundleType == BundleType.PhotoBundle)
                    {
                        // model with basic hair
                        string meshFile = BundleFileUtility.GetFile(bundle.Id, BundleFile.MODEL_PLY);
                        // Photo bundles render from `MODEL_PLY`, while texture-only bundles use
                        // `MODEL_MESH_PLY`. Both kinds share `MODEL_TEXTURE`.
                        if (!fileStore.Exists(meshFile))
                            throw new Exception("Could not find mesh file!");
                        string textureFile = BundleFileUtility.GetFile(bundle.Id, BundleFile.MODEL_TEXTURE);
                        if (!fileStore.Exists(textureFile))
                            throw new Exception("Could not find texture file!");
                        
                        // `GenerateThumbnail` stores each image it renders as the bundle's display
                        // image. Because of that, a successful predicted-hair render below
                        // replaces this path in the database.
                        GenerateThumbnail(bundle, meshFile, textureFile, BundleFileUtility.GetFile(bundle.Id, BundleFile.DISPLAY_IMAGE3D));

                        // model with predicted hair
                        string meshWithHairFile = BundleFileUtility.GetFile(bundle.Id, BundleFile.MODEL_HEAD_PLY);
                        string textureWithHairFile = BundleFileUtility.GetFile(bundle.Id, BundleFile.MODEL_HEAD_TEXTURE);
                        // The predicted-hair image is optional. Both its mesh and its texture must
                        // exist, otherwise the step is only traced.
                        if (fileStore.Exists(meshWithHairFile) && fileStore.Exists(textureWithHairFile))
                        {
                            GenerateThumbnail(bundle, meshWithHairFile, textureWithHairFile, BundleFileUtility.GetFile(bundle.Id, BundleFile.DISPLAY_IMAGE_PREDICTED_HAIR));
                        }
                        else
                        {
                            Mvx.Trace("There is no files for model with predicted hair: {0}; {1}", meshWithHairFile, textureWithHairFile);
                        }

                        Mvx.Trace("Try to generate hair models for bundle {0}", bundle.Id);
                        // generate hair files
                        List<string> hairFiles = GenerateHairModels(bundle);

                        // A null result means the hair service was unavailable, and an empty list
                        // means no hair image was produced. In both cases no with-hair display
                        // image is copied.
                        if (hairFiles != null && hairFiles.Count>0)
                        {
                            // This takes the second-to-last rendered image. With three images the
                            // index is 1, and with a single image the index -1 is clamped to 0.
                            int index = hairFiles.Count - 2;
                            if (index<0) index = 0;
                            string imageWithHairFile = hairFiles[index];
                            fileHelperService.CopyFile(imageWithHairFile, BundleFileUtility.GetFile(bundle.Id, BundleFile.DISPLAY_IMAGE_WITH_HAIR));
                        } 
                    }
                    else // TextureOnly bundle
                    {
                        string meshFile = BundleFileUtility.GetFile(bundle.Id, BundleFile.MODEL_MESH_PLY);
                        if (!fileStore.Exists(meshFile))
                            throw new Exception("Could not find mesh file!");
                        string textureFile = BundleFileUtility.GetFile(bundle.Id, BundleFile.MODEL_TEXTURE);
                        if (!fileStore.Exists(textureFile))
                        {
                            throw new Exception("Could not find texture file!");
                        }

                        GenerateThumbnail(bundle, meshFile, textureFile, BundleFileUtility.GetFile(bundle.Id, BundleFile.DISPLAY_IMAGE3D));
                    }

                    return true;
                });
        }

        /// <summary>
        /// Rendering failure throws, but a missing output file after a reported success only logs a
        /// warning and leaves the database unchanged.
        /// </summary>
        private void GenerateThumbnail(DataBundle bundle, string meshFile, string textureFile, string outImageFile)
        {
            using (IModelToFileRenderer renderer = Mvx.Resolve<IModelToFileRenderer>())
            {
                if (renderer == null) throw new Exception("Could not create model to file renderer!");

                // The bundle's encryption flag is forwarded so the renderer handles the mesh and
                // texture files accordingly.
                bool isEncrypted = this.bundleService.IsBundleEncrypted(bundle.Id);
                if (!renderer.RenderModelToFile(meshFile, textureFile, outImageFile, isEncrypted))
                {
                    throw new Exception("Could not render thumbnail image!");
                }
            }

            // update screenshot file in the DB
            if (fileStore.Exists(outImageFile))
            {
                this.bundleService.UpdateBundleFields(bundle.Id, displayImage: outImageFile);
                Mvx.Trace("Display image is created for bundle #{0}", bundle.Id);
            }
            else
            {
                Mvx.Warning("Display image wasn't created: {0}", outImageFile);
            }
        }

        /// <summary>
        /// Returns the paths of the hair images that were actually rendered, in the order of the
        /// cloud hair files. Returns null without touching progress if no `ISampleHairService` is
        /// registered.
        /// </summary>
        private List<string> GenerateHairModels(DataBundle bundle)
        {
            // getting hair service
            ISampleHairService hairService;
            Mvx.TryResolve (out hairService);
            if (hairService == null)
            {
                Mvx.Error("Unable generate hairs models - hairService is null");
                return null;
            }

            // preparing variables
            List<string> images = new List<string>();

            try
            {
                // This describes the user's head model, which is rendered together with every hair
                // mesh.
                ModelInfo modelInfo = new ModelInfo() { 
                    meshFile = BundleFileUtility.GetFile(bundle.Id, BundleFile.MODEL_PLY),
                    textureFile = BundleFileUtility.GetFile(bundle.Id, BundleFile.MODEL_TEXTURE),
                    isEncrypted = this.bundleService.IsBundleEncrypted(bundle.Id)
                };
                List<string> cloudHairFiles = BundleFileUtility.GetBundleCloudHairFiles(bundle.Id);
                // Integer division leaves one share for the initial step, and each completed hair
                // adds one more share. With 3 hair files the delta is 25 and progress goes 25, 50,
                // 75, 100. With 6 hair files the delta is 14, so progress ends at 98. With no hair
                // files there is a single update to 100.
                int progressDelta = 100/(cloudHairFiles.Count+1);
                int progress = progressDelta;
                this.bundleService.UpdateStateAndProgress(bundle.Id, BundleState.Thumbnailing, progress);

                foreach (string cloudHairFile in cloudHairFiles)
                {
                    // The derived name selects both the sample hair data and this bundle's
                    // per-hair output paths.
                    string cloudHairName = BundleFileUtility.GetBundleCloudHairName(cloudHairFile);

                    // getting resources
                    HairData hairData = hairService.GetHairData(cloudHairName);

                    // getting local copies
                    string outMeshFile = BundleFileUtility.GetBundleHairFile(bundle.Id, cloudHairName, BundleHairFiles.MESH);
                    string outTextureFile = BundleFileUtility.GetBundleHairFile(bundle.Id, cloudHairName, BundleHairFiles.TEXTURE);
                    string outDisplayImage = BundleFileUtility.GetBundleHairFile(bundle.Id, cloudHairName, BundleHairFiles.DISPLAY_IMAGE);

                    // error check
                    if (!fileStore.Exists(hairData.MeshFile)) {
                        Mvx.Warning("There is no sample hair file: {0}", hairData.MeshFile);
                        continue;
                    }
                    else if (!fileStore.Exists(hairData.TextureFile)) {
                        Mvx.Warning("There is no sample texture file: {0}", hairData.TextureFile);
                        continue;
                    }

                    // The per-hair folder must exist before the mesh and texture are written into
                    // it.
                    fileStore.EnsureFolderExists(BundleFileUtility.GetBundleHairDirectory (bundle.Id, cloudHairName));

                    // 1. Scale mesh to the size of user's head
                    // 2. Copy vertices to its normals
                    SharedLibrary.ModelSavingMethods.ReplaceVerticesInModel(outMeshFile, hairData.MeshFile, cloudHairFile, true, true, modelInfo.isEncrypted);

                    // The sample texture is copied unchanged beside the fitted mesh.
                    fileHelperService.CopyFile(hairData.TextureFile, outTextureFile);

                    // Render images
                    using (IModelToFileRenderer renderer = Mvx.Resolve<IModelToFileRenderer>())
                    {
                        // The head model comes first, followed by the fitted hair, so both are
                        // rendered into one image. The hair entry is always marked as encrypted,
                        // whatever the bundle's own flag is.
                        List<ModelInfo> modelFiles = new List<ModelInfo>() 
                        {
                            modelInfo
                        };

                        modelFiles.Add(new ModelInfo() { 
                            meshFile = outMeshFile,
                            textureFile = outTextureFile,
                            isEncrypted = true
                        });

                        // Unlike `GenerateThumbnail`, a failed render here is only logged, and the
                        // loop continues with the next hair.
                        if (!renderer.RenderModelToFile(outDisplayImage, modelFiles))
                            Mvx.Error("Hair display image file wasn't generated: {0}", outDisplayImage);
                    }
                        
                    // Only images that exist on disk are returned, so the list can be shorter than
                    // the number of cloud hair files.
                    if (fileStore.Exists(outDisplayImage))
                        images.Add(outDisplayImage);

                    // updating progress
                    progress += progressDelta;
                    this.bundleService.UpdateStateAndProgress(bundle.Id, BundleState.Thumbnailing, progress);
                }

                Mvx.Trace("Hair models are generated.");
            }
            catch (Exception ex)
            {
                Mvx.Error("Exception during generating hair models for bundle {0} : {1}", bundle.Id, ex);
                // The exception is logged and then rethrown, so it leaves `ProcessBundleFuncAsync`
                // through its task, and the bundle gets no with-hair image.
                throw;
            }
            
            return images;
        }
    }
}
