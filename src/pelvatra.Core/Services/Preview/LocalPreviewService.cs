/*
 * Runs a local preview for a bundle as a fixed pipeline. Captured data files are copied into the
 * bundle's preview directory and a subclass-provided process runs on that directory. Everything
 * but the mesh and texture is then deleted, a preview information file is written, and a thumbnail
 * image is rendered and recorded on the bundle. RunPreviewAsync is the entry point; it admits one
 * run at a time through IsInProgress and exposes the running bundle through CurrentBundleId. Each
 * step reports failure by returning false, which stops the pipeline without undoing earlier steps.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.IO;
using System.Diagnostics;

using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;

using pelvatra.Core.Utils;
using pelvatra.Core.Graphics;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.ZIP;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.Network;
using pelvatra.Core.Views.Editor;
using pelvatra.Core.Services.Preview;

using MvvmCross.Plugins.File; 

namespace pelvatra.Core.Services.Preview
{
    /// <summary>
    /// Subclasses supply only the preview process; the protected fields below also give them the
    /// file store, zip service, bundle service and progress value.
    /// </summary>
    public abstract class LocalPreviewService : ILocalPreviewService
    {
        public LocalPreviewService(IBundleService bundleService, IBundleFilesMutexService filesMutexService,
                                   IMvxFileStore fileStore, IZipService zipService, IMvxJsonConverter jsonConverter)
        {
            this.bundleService     = bundleService;
            this.filesMutexService = filesMutexService;
            this.fileStore         = fileStore;
            this.zipService        = zipService;
            this.jsonConverter     = jsonConverter;

            CurrentBundleId = 0;
        }

        public bool IsInProgress { get; protected set;}

        public async Task<bool> RunPreviewAsync(Int32 bundleId)
		{
            // A second call while a run is active returns false at once and leaves the running
            // bundle's state and progress untouched.
            if (IsInProgress)
            {
                return false;
            }

            IsInProgress = true;
            CurrentBundleId = bundleId;

            // Progress restarts at zero for every run and is written to the bundle record with the
            // preview progress flag set dirty.
            totalProgress = 0;
            bundleService.UpdateBundleFields(bundleId, progress: totalProgress, previewProgressDirty: true);

            try
            {
                return await TryRunPreviewAsync(bundleId);
            }
            finally
            {
                // Runs on success, on a false result and on an exception, so a failed run never
                // leaves the service blocked for later calls.
                IsInProgress = false;
                CurrentBundleId = 0;
            }
		}

        /// <summary>
        /// Zero means no bundle is being previewed; RunPreviewAsync returns to it when a run ends.
        /// </summary>
        public Int32 CurrentBundleId { get; protected set; }

        public virtual void CancelPreview()
        {
            // Before the first run the source is null and this does nothing. Only the copy step
            // checks the token, so a cancel that arrives later in the pipeline does not stop the
            // run.
            if (cancellationToken != null)
                cancellationToken.Cancel();
        }

        /// <summary>
        /// Receives the bundle's preview directory after the data copy and must leave the mesh and
        /// texture files there, because the later steps return false when either is missing.
        /// </summary>
        protected abstract Task<bool> TryStartPreviewProcessAsync(Int32 bundleId, String filesDirectory);

        /// <summary>
        /// Reads the flag back from the preview information file; a missing file, an unreadable
        /// file or a failed deserialization all yield false rather than an exception.
        /// </summary>
        public Boolean IsPreviewModelEncrypted(Int32 bundleId)
        {
            var result = false;
            var filePath = BundleFileUtility.GetFile(bundleId, BundleFile.PREVIEW_INFORMATION);

            if (!fileStore.Exists(filePath))
            {
                Mvx.Trace("LocalPreviewService.IsPreviewModelEncrypted - there is no preview information file: {0}", filePath);
                return result;
            }

            try
            {
                var fileContent = string.Empty;

                if (!fileStore.TryReadTextFile(filePath, out fileContent))
                {
                    Mvx.Error("Unable to read preview_information.json file: {0}", filePath);
                    return result;
                }

                var previewInformation = jsonConverter.DeserializeObject<PreviewInformation>(fileContent);
                return previewInformation.stierlitz;
            }
            catch (Exception ex)
            {
                Mvx.Error("Exception during getting preview information: {0}", ex);
                return result;
            }
        }

        private async Task<bool> TryRunPreviewAsync(Int32 bundleId)
        {
            // A new source is made for each run, so a cancel aimed at an earlier run does not
            // carry over; it is kept in the field so CancelPreview can reach it.
            cancellationToken = new CancellationTokenSource();
            var isDataPreparedForPreview = await TryCopyDataFilesToPreviewDirectoryAsync(bundleId, cancellationToken.Token);

            if (!isDataPreparedForPreview) 
                return false;

            var isPreviewProcessSucceeded = await TryStartPreviewProcessAsync(bundleId,
                                                                              BundleFileUtility.GetDirectory(bundleId, BundleDir.PREVIEW));

            if (!isPreviewProcessSucceeded) 
                return false;

            // Cleaning runs before the existence checks, so those checks confirm that the process
            // output survived the deletion.
            if (!TryCleanPreviewDirectory(bundleId)) 
                return false;

            var meshFile = BundleFileUtility.GetFile(bundleId, BundleFile.PREVIEW_MESH);
            if (!fileStore.Exists(meshFile)) 
            {
                Mvx.Error("Preview mesh file doesn't exist for bundle {0}", bundleId);
                return false;
            }

            var textureFile = BundleFileUtility.GetFile(bundleId, BundleFile.PREVIEW_TEXTURE);
            if (!fileStore.Exists(textureFile))
            {
                Mvx.Error("Preview texture file doesn't exist for bundle {0}", bundleId);
                return false;
            }

            // Written after cleaning, so the cleaning step does not remove it; a failed write is
            // only logged and the run goes on.
            this.MarkModelAsEncrypted(bundleId, true);

            var imageFile = BundleFileUtility.GetFile(bundleId, BundleFile.DISPLAY_IMAGEPREVIEW);
            if(!TryGenerateThumbnail(meshFile, textureFile, imageFile))
            {
                Mvx.Error("Thumbnail for preview wasn't generated. BundleId: {0}, Mesh: {1}, Texture: {2}, Image: {3}", 
                          bundleId, meshFile, textureFile, imageFile);
                
                return false;
            }

            // The image path is stored on the bundle only after the file is confirmed to exist.
            if (fileStore.Exists(imageFile))
                bundleService.UpdateBundleFields(bundleId, previewFile: imageFile, previewProgressDirty: true);
            else
            {
                Mvx.Error("Couldn't find display image file for preview: {0}", imageFile);
                return false;
            }

            return true;
        }
        
        private async Task<Boolean> TryCopyDataFilesToPreviewDirectoryAsync(Int32 bundleId, CancellationToken token)
        {
            // The copy runs on a thread-pool task. If the token is already cancelled before the
            // task starts, awaiting it throws a cancellation exception instead of returning false,
            // and that exception leaves RunPreviewAsync through its finally block.
            Boolean copyDataFileResult = await Task.Run(() =>
            {
                try
                {
                    // Holds the bundle's shared mutex for the whole copy, so other code locking
                    // the same object for this bundle waits until every file is copied.
                    lock(this.filesMutexService.GetMutex(bundleId))
                    {
                        var capturedFolder      = BundleFileUtility.GetDirectory(bundleId, BundleDir.CAPTURED_DATA);
                        var previewDataFolder   = BundleFileUtility.GetDirectory(bundleId, BundleDir.PREVIEW);

                        foreach(var file in this.fileStore.GetFilesIn(capturedFolder))
                        {
                            // Cancellation is checked once per file, so a file already being
                            // copied is finished before the loop stops.
                            if (token.IsCancellationRequested)
                            {
                                Mvx.Trace("Cancel copying files to preview directory");
                                return false;
                            }

                            var     fileName        = Path.GetFileName(file);
                            var     fullPathToFile  = Path.Combine(previewDataFolder, fileName);

                            // Zip files in the captured folder are skipped; every other file is
                            // copied under its own name into the preview directory.
                            if(fileName.EndsWith(".zip"))
                                continue;

                            Mvx.Trace("Copy file {0} for bundle {1} to preview directory", fileName, bundleId);

                            using(var readStream = fileStore.OpenRead(file))
                                this.fileStore.WriteFile(fullPathToFile, (Action<Stream>)(writeStream => readStream.CopyTo(writeStream)));
                        }
                    }
                }
                catch(Exception ex)
                {
                    Mvx.Error("Exception during copying data file to preview directory for bundle {0}: {1}", bundleId, ex.ToString());
                    return false;
                }

                return true;
            }, token);

            return copyDataFileResult;
        }

        Boolean TryCleanPreviewDirectory(int bundleId)
        {
            try 
            {
                Mvx.Trace("Cleaning preview directory for bundle {0}", bundleId);

                var meshFile    = BundleFileUtility.GetFile(bundleId, BundleFile.PREVIEW_MESH);
                var textureFile = BundleFileUtility.GetFile(bundleId, BundleFile.PREVIEW_TEXTURE);

                foreach(var file in this.fileStore.GetFilesIn(BundleFileUtility.GetDirectory(bundleId, BundleDir.PREVIEW)))
                {
                    // A file is kept only if its path string equals the mesh or texture path built
                    // by BundleFileUtility; every other file, including the copied data, is
                    // deleted.
                    if (string.Compare(meshFile, file) != 0 && string.Compare(textureFile, file) != 0)
                    {
                        fileStore.DeleteFile(file);
                    }
                }
            } 
            catch(Exception ex) 
            {
                Mvx.Error("Exception during cleaning preview directory: {0}", ex.ToString());
                return false;
            }

            return true;
        }

        Boolean TryGenerateThumbnail(string meshFile, string textureFile, string imageFile)
        {
            try 
            {
                Mvx.Trace("Start generating thumbnail for local preview. Mesh file: {0}, texture file: {1}, image file: {2}", meshFile, textureFile, imageFile);
                var result = false;
                // A renderer is resolved for each thumbnail and disposed as soon as rendering
                // ends.
                using (var renderer = Mvx.Resolve<IModelToFileRenderer>()) 
                {
                    result = renderer.RenderModelToFile(meshFile, textureFile, imageFile, requireFilledData:true);
                }

                if (!result) 
                    Mvx.Error("Couldn't generate thumbnail for preview");

                return result;
            } 
            catch(Exception ex) 
            {
                Mvx.Error("Exception during generating thumbnail for local preview: {0}", ex);
                return false;
            }
        }

        void MarkModelAsEncrypted (int bundleId, bool isEncrypted)
        {
            try 
            {
                // The flag is written as true here, and IsPreviewModelEncrypted reads it back.
                PreviewInformation previewInformation = new PreviewInformation () { stierlitz = true };
                var content = jsonConverter.SerializeObject (previewInformation);
                fileStore.WriteFile (BundleFileUtility.GetFile (bundleId, BundleFile.PREVIEW_INFORMATION), content);
            }
            catch (Exception ex) 
            {
                Mvx.Error ("Exception during writing preview information file: {0}", ex);
            }
        }

        protected IBundleFilesMutexService filesMutexService;
        protected IMvxFileStore            fileStore;
        protected IZipService              zipService;

        protected IBundleService        bundleService;
        protected IMvxJsonConverter     jsonConverter;

        /// <summary>
        /// Reset to zero at the start of each run and sent to the bundle service; it is protected
        /// so subclasses can also read and update it.
        /// </summary>
        protected Int32                 totalProgress = 0;

        /// <summary>
        /// Null until the first run, then replaced at the start of every run.
        /// </summary>
        protected CancellationTokenSource cancellationToken = null;
    }

    class PreviewInformation /* this structure is used while serializing/deserializing the information about the preview */
	{
		/// <summary>
		/// The single serialized field, whose JSON key is the property name as it stands.
		/// </summary>
		public Boolean stierlitz { get; set; }
    }

}
