/*
 * Runs a camera capture screen around one face bundle. The constructor registers the view model as
 * the camera's initialization listener, and the first successful initialization creates a bundle
 * whose id is kept in currentBundleId. Taking a picture writes to that bundle's face-image file.
 * Saving finalizes the bundle, merges camera data into its client-info JSON, writes a display
 * image and sends it to rendering. Going back, a failed capture, a failed save or a camera error
 * deletes the bundle, and each of these paths then opens the gallery.
 */
using System;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using Newtonsoft.Json;
using pelvatra.Core.ScanningApi;
using pelvatra.Core.Services.DataBundles;
using pelvatra.UserInteractionPlugin;
using pelvatra.Core.Services.Auth;
using Newtonsoft.Json.Linq;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Resources;

namespace pelvatra.Core.ViewModels
{
    public class PhotoViewModel : MvxViewModel, IPreviewCameraInitializationListener
    {
        private IPreviewCamera previewCamera;
        private IBundleService bundleService;
        private IMvxFileStore fileStore;
        private IBundleFilesMutexService filesMutexService;
        private IAnalyticsService analyticsService;
        private IUserInteraction userInteraction;
        private IUserService userService;

        /// <summary>
        /// -1 means no bundle exists yet. It is replaced once, on the first initialized callback,
        /// and checked before any deletion so that there is nothing to delete when the camera never
        /// started.
        /// </summary>
        private int currentBundleId = -1;

        public PhotoViewModel(IPreviewCamera previewCamera, IBundleService bundleService, IMvxFileStore fileStore, 
            IBundleFilesMutexService filesMutexService, IAnalyticsService analyticsService, IUserInteraction userInteraction,
            IUserService userService)
        {
            this.previewCamera = previewCamera;
            this.bundleService = bundleService;
            this.fileStore = fileStore;
            this.filesMutexService = filesMutexService;
            this.analyticsService = analyticsService;
            this.userInteraction = userInteraction;
            this.userService = userService;

            // This runs after every field is assigned, because the callback it enables reads
            // bundleService and userInteraction.
            previewCamera.SetInitializationListener(this);
        }

        public override void Start()
        {
            analyticsService.TrackScreenView("PhotoView");

            base.Start();
        }

        public ICommand TakePhotoCommand
        {
            get
            {
                // A new command object is built on each get. A successful capture only flips
                // IsPictureTaken and logs the camera facing. A failed capture discards the bundle
                // and leaves the screen only when a bundle exists; with no bundle, nothing else
                // happens.
                return new MvxCommand(async () =>
                {
                    string pictureFilePath = BundleFileUtility.GetFile(currentBundleId, BundleFile.FACE_IMAGE);
                    bool isPictureTaken = await previewCamera.TakePictureAsync(pictureFilePath);
                    if (isPictureTaken)
                    {
                        IsPictureTaken = true;
                        analyticsService.TrackEvent(AnalyticsCategory.Photo, "Photo done", previewCamera.GetCameraFacing().ToString());
                    }
                    else if (currentBundleId != -1)
                    {
                        await userInteraction.AlertAsync(Localization.UnableToSavePicture, Localization.ErrorOccured, "OK");
                        analyticsService.TrackEvent(AnalyticsCategory.Photo, "Unable to save picture", null);
                        // The deletion is not awaited, so navigation to the gallery starts before
                        // it completes.
                        bundleService.DeleteBundleAsync(currentBundleId, true);
                        ShowViewModel<GalleryViewModel>();
                    }
                });
            }
        }

        public ICommand SwitchCameraCommand
        {
            get
            {
                return new MvxCommand(() => previewCamera.SwitchCamera());
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // The unsaved bundle is dropped on exit; the -1 check skips deletion when the
                    // camera never initialized.
                    if (currentBundleId != -1)
                        bundleService.DeleteBundleAsync(currentBundleId, true);
                    ShowViewModel<GalleryViewModel>();
                });
            }
        }

        public ICommand RetakePictureCommand
        {
            get 
            {
                return new MvxCommand(() => 
                { 
                    // The bundle is kept, so the next capture writes to the same face-image path
                    // and replaces the earlier picture.
                    IsPictureTaken = false;
                    previewCamera.RestartCapturing();
                    analyticsService.TrackEvent(AnalyticsCategory.Photo, "Retake", null);
                });
            }
        }

        public ICommand SavePictureCommand
        {
            get
            {
                return new MvxCommand(async () => 
                    {
                        // The flag becomes true only after every step up to the render request
                        // succeeds. Any exception, for example a null CurrentUser at the render
                        // call, leaves it false. The block below then alerts the user and deletes
                        // the bundle.
                        bool isPhotoBundleCreated = false;
                        string faceImagePath = null;
                        try
                        {
                            faceImagePath = BundleFileUtility.GetFile(currentBundleId, BundleFile.FACE_IMAGE);
                            bundleService.FinalizeNewBundle(currentBundleId, BundleState.Idle, 0, BundleType.PhotoBundle);
                            // Failures inside this call are logged and swallowed there, so a
                            // missing or malformed client-info file does not stop the save.
                            WriteSensorCharacteristicsIntoClientInfo(currentBundleId);

                            // The face image is resized into the bundle's display-image file, with
                            // 450 and 450 as the target size.
                            SharedLibrary.ImageUtilsMethods.ResizeImage(faceImagePath, BundleFileUtility.GetFile(currentBundleId, BundleFile.DISPLAY_IMAGE), 
                                450, 450); 

                            bundleService.SendToRender(currentBundleId, userService.CurrentUser.Email);
                            analyticsService.TrackEvent(AnalyticsCategory.CloudProcessing, "Send to render", null);
                            isPhotoBundleCreated = true;
                            faceImagePath = null;
                        }
                        catch (Exception ex)
                        {
                            Mvx.Error("Exception during finalizing photo bundle: {0}", ex);
                        }

                        // if photo bundle was not finalized
                        if (!isPhotoBundleCreated)
                        {
                            await userInteraction.AlertAsync(Localization.UnableToSavePicture, Localization.ErrorOccured, "OK");
                            analyticsService.TrackEvent(AnalyticsCategory.Photo, "Unable to save picture", null);
                            bundleService.DeleteBundleAsync(currentBundleId, true);
                        }

                        // The gallery is opened whether the save succeeded or not.
                        ShowViewModel<GalleryViewModel>();
                    }
                );
            }
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
            set {
                isInitialized = value;
                RaisePropertyChanged(() => IsInitialized);
            }
        }

        public bool IsPictureTaken
        {
            get { return isPictureTaken; }
            set {
                isPictureTaken = value;
                RaisePropertyChanged(() => IsPictureTaken);
            }
        }

        private bool isInitialized = false;
        private bool isPictureTaken = false;
        /// <summary>
        /// Called by the camera. The bundle is created only while currentBundleId is still -1, so
        /// later initializations reuse it. Losing initialization clears IsPictureTaken, which
        /// returns the view to preview. On an error the alert is awaited first. BackCommand then
        /// deletes any bundle already created and navigates away.
        /// </summary>
        public async void InitializationStatusChanged(bool isInitialized, bool isError)
        {
            IsInitialized = isInitialized;
            if (isInitialized && currentBundleId == -1)
                currentBundleId = this.bundleService.CreateNewFaceBundle().Id;
            
            if (!isInitialized)
                IsPictureTaken = false;

            // occured initialization error
            if (isError)
            {
                await userInteraction.AlertAsync(Localization.CameraInitializationError, Localization.ErrorOccured, "OK");
                BackCommand.Execute(null);
            }
        }

        public string TipLabel { get { return Localization.LookStraightIntoTheCamera; } }

        public string DoneButtonLabel { get { return Localization.Done; } }

        public string RetakeButtonLabel { get { return Localization.Retake; } }

        /// <summary>
        /// The client-info file is read and rewritten while holding this bundle's mutex from
        /// filesMutexService. The code parses the JSON and adds a CameraCharacteristics object
        /// holding focalLength, plus viewAngles and sensorSize when the camera returns them.
        /// JObject.Add throws if that key already exists. That exception, like a parse failure,
        /// only reaches the log.
        /// </summary>
        private void WriteSensorCharacteristicsIntoClientInfo(int bundleId)
        {
            try
            {
                lock (filesMutexService.GetMutex(bundleId))
                {
                    string clientInfoFile = BundleFileUtility.GetFile(bundleId, BundleFile.CLIENT_INFO);
                    if (fileStore.Exists(clientInfoFile))
                    {
                        string clientInfo = null;
                        if (fileStore.TryReadTextFile(clientInfoFile, out clientInfo))
                        {
                            JObject cameraCharacteristics = new JObject();
                            cameraCharacteristics.Add("focalLength", previewCamera.GetPhysicalFocalLength());

                            float[] viewAngles = previewCamera.GetViewAngles();
                            if (viewAngles != null)
                                cameraCharacteristics.Add("viewAngles", JToken.Parse(JsonConvert.SerializeObject(viewAngles)));

                            float[] sensorSize = previewCamera.GetSensorPhysicalSize();
                            if (sensorSize != null)
                                cameraCharacteristics.Add("sensorSize", JToken.Parse(JsonConvert.SerializeObject(sensorSize)));

                            JObject clientInfoModel = JObject.Parse(clientInfo);
                            clientInfoModel.Add("CameraCharacteristics", cameraCharacteristics);

                            fileStore.WriteFile(clientInfoFile, clientInfoModel.ToString());
                        }
                        else
                            Mvx.Error("Unable read client info file: {0}", clientInfoFile);
                    }
                    else
                        Mvx.Warning("There is no file to write sensor characteristics: {0}", clientInfoFile);
                }
            }
            catch (Exception exception)
            {
                Mvx.Error("Exception during writing camera characteristics into client_info.json: {0}", exception);
            }
        }
    }
}
