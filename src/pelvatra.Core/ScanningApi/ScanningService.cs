/*
 * Wraps a native scanning SDK and turns its callbacks into .NET events and bundle updates.
 * StartCapturing gives the SDK the capture parameters plus three delegates, and the SDK then
 * reports events, stage changes and postprocessing progress through them. Event payloads arrive as
 * raw pointers and are decoded into typed events. Stage callbacks decide whether the current
 * bundle is finalized, updated or deleted. currentStage, currentBundleId and isDataSaved are
 * shared by the public calls and the callbacks. The expected order is StartCapturing, then
 * BeginScanning once the stage is capturing, then StopCapturing, whose saveData flag the stage
 * handler reads later.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using MvvmCross.Platform;

using pelvatra.Core.DllImport;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.DataBundles;

namespace pelvatra.Core.ScanningApi
{
    public class ScanningService : IScanningService
    {
        private ICameraApi cameraApi = null;

        public bool IsSensorConnected { get; protected set; }

		private ScanningStage currentStage = ScanningStage.STAGE_NONE;
        private FaceState faceStatus = FaceState.FACE_STATE_NOT_FOUND;

		private IAccelerometerService accelerometerService = null;
        private IBundleService bundleService = null;
        private IAnalyticsService analyticsService = null;
        private bool isDataSaved = false;

        private int currentBundleId = -1;

		public event Action<bool> GrabbingFailed;
		public event Action<bool> TrackingLost;
		public event Action<bool> MovingTooFast;

		public event Action<float, float> ScannedSurfaceChanged;
		public event Action<float> PercentsChanged;

		public event Action<FaceState> FaceStatusChanged;
		public event Action<uint> KeyFramesCountChanged;

		public event Action<double, double, int, int> PerformanceMetersChanged;

        /// <summary>
        /// The native SDK calls back through these delegates, so they are kept in fields to stay
        /// reachable for as long as the service exists rather than being created fresh for each
        /// call.
        /// </summary>
        private ScanningEventHandler scanningEventHandler = null;
        private ScanningStageHandler scanningStageHandler = null;
        private PostprocessingProgressHandler postprocessingProgressHandler = null;

		public ScanningService()
		{
			IsSensorConnected = false;

			// The accelerometer is optional: TryResolve leaves the field null when none is
			// registered, and every use checks for null. The other services use Resolve and must
			// be registered.
			Mvx.TryResolve<IAccelerometerService>(out accelerometerService);
            cameraApi = Mvx.Resolve<ICameraApi>();
            bundleService = Mvx.Resolve<IBundleService>();
            analyticsService = Mvx.Resolve<IAnalyticsService>();
            
			scanningEventHandler = HandleScanningEvent;
			scanningStageHandler = OnScanningStageChanged;
            postprocessingProgressHandler = OnPostprocessingProgress;
		}

		/// <summary>
		/// Static so callers can query the camera without a service instance. Both outputs are set
		/// to empty strings first, so they are defined when resolution fails and false is returned.
		/// </summary>
		public static bool GetCameraNameAndFW(out string name, out string firmware)
		{
			ICameraApi api;
			firmware = string.Empty;
			name = string.Empty;
			if (Mvx.TryResolve<ICameraApi>(out api))
			{
				return api.GetNameAndFW(out name, out firmware);
			}
			else
			{
				Mvx.Warning("Unable resolve ICameraApi and get FW/Serial number");
				return false;
			}
		}

        public String GetLastError()
        {
            // The native call fills the pinned buffer and returns the message length, and only
            // that many bytes are decoded as UTF-8. For example, a return of 12 decodes bytes 0 to
            // 11.
            const int maxLength = 4048;
            byte[] errorBytes = new byte[maxLength];

            int actualLength = 0;
            unsafe
            {
                // Pinning keeps the array from being moved by the garbage collector while native
                // code writes through the pointer.
                fixed (byte* errorBytesPtr = &errorBytes[0])
                {
                    actualLength = SharedLibrary.ScanningSdkMethods.GetLastError(errorBytesPtr, errorBytes.Length);
                }
            }

            return Encoding.UTF8.GetString(errorBytes, 0, actualLength);
        }

        public ScanningSdkStatus StartCapturing(int bundleId, ScanningParamsExt scanningParams, DrawingParams drawingParams, bool isDatasetCapturing)
        {
            // A second start while the stage is neither NONE nor FINISHED returns OK without
            // touching the SDK, and the bundle id passed in is ignored.
            if (IsRunning)
            {
                Mvx.Trace("Scanning service already initialized!");
                return ScanningSdkStatus.SCANNING_SDK_OK;
            }

            // Stored before the SDK starts, because stage and progress callbacks use it to find
            // the bundle to update.
            currentBundleId = bundleId;
            IsSensorConnected = true;
            
            // Live readings are forwarded only when an accelerometer exists and is enabled. Each
            // one becomes the SDK gravity vector through UpdateAccelerometerData.
            if (accelerometerService != null && accelerometerService.IsEnabled)
            {
                accelerometerService.SubscribeToDataChangedEvent(UpdateAccelerometerData);
            }

            // The camera's key frame rate replaces any rate the caller set.
            scanningParams.keyframesRate = cameraApi.KeyFrameRate();
            
            // The events mask and all three handlers are overwritten here, whatever the caller put
            // in baseParams.
            scanningParams.baseParams.eventsMask = (ScanningEvent)0xFFFF;
            scanningParams.baseParams.eventHandler = scanningEventHandler;
            scanningParams.baseParams.stageHandler = scanningStageHandler;
            scanningParams.baseParams.postprocessingProgressHandler = postprocessingProgressHandler;

            ScanningSdkStatus result = SharedLibrary.ScanningSdkMethods.StartCameraCapturingExt(scanningParams, drawingParams, isDatasetCapturing);

            // With no usable accelerometer, a fixed gravity vector (0, -1, 0) is sent once, after
            // the start call.
            if (accelerometerService == null || !accelerometerService.IsEnabled)
            {
                UpdateAccelerometerData(0.0, -1.0, 0.0);
            }

            // Failures are logged with both the status and the SDK's last error text, and the
            // status is still returned to the caller.
            if (result != ScanningSdkStatus.SCANNING_SDK_OK)
            {
                Mvx.Error("Unable to start camera capturing: {0}", result);
                Mvx.Error("{0}", GetLastError());
            }

            return result;
        }

        public void StopCapturing(bool saveData)
        {
            Mvx.Trace("Stop capturing");

            // Unsubscribing runs whenever an accelerometer exists, including when StartCapturing
            // did not subscribe because it was disabled.
            if (accelerometerService != null)
                accelerometerService.UnsubscribeFromDataChangedEvent(UpdateAccelerometerData);

            try
            {
                // Set before the native stop call, so any stage callback that follows sees whether
                // to finalize or delete the bundle. True calls StopScanning and false calls
                // StopCameraCapturing.
                isDataSaved = saveData;
                if (saveData)
                    SharedLibrary.ScanningSdkMethods.StopScanning();
                else
                    SharedLibrary.ScanningSdkMethods.StopCameraCapturing();
            }
            catch (Exception e)
            {
                // Exceptions from the native stop are logged and swallowed, so StopCapturing never
                // throws from here.
                Mvx.Error ("Error during stopping capturing thread. {0}", e.ToString());
            }
        }

        /// <summary>
        /// Only valid in the capturing stage; in any other stage it returns false without calling
        /// the SDK.
        /// </summary>
        public bool BeginScanning()
        {
            bool result = false;
            if (currentStage == ScanningStage.STAGE_CAPTURING)
            {
                Mvx.Trace("Begin scanning requested");
                result = StartScanning();
            }
            return result;
        }

		public bool IsRunning
		{
			get 
            { 
                // Running covers every stage between the first callback and FINISHED, including
                // postprocessing.
                return (currentStage != ScanningStage.STAGE_NONE && currentStage != ScanningStage.STAGE_FINISHED);
            }
		}

        public int CurrentBundleId
        {
            get
            {
                return currentBundleId;
            }
        }

        /// <summary>
        /// In the scanning stage the payload is decoded according to the event type, and unlisted
        /// events are ignored. In every other stage only face status is handled. Most cases read
        /// the payload only when the event has subscribers.
        /// </summary>
        private void HandleScanningEvent(ScanningEvent e, IntPtr dataPtr)
        {
            if (currentStage == ScanningStage.STAGE_SCANNING)
            {
                switch (e)
                {
                    case ScanningEvent.EVENT_SENSOR_DISCONNECTED:
                    {
                        // The payload is one byte, where nonzero means the sensor was lost. It is
                        // inverted so UpdateSensorState receives whether the sensor is alive.
                        bool isLost = Convert.ToBoolean(Marshal.ReadByte(dataPtr));
                        UpdateSensorState(!isLost);
                        break;
                    }
                    case ScanningEvent.EVENT_TRACKING_STABLE:
                    {
                        if (TrackingLost != null)
                        {
                            // The SDK reports stability, but the event reports loss, so the byte
                            // is inverted. A byte of 1 raises TrackingLost(false).
                            bool isStable = System.Convert.ToBoolean(Marshal.ReadByte(dataPtr));
                            TrackingLost(!isStable);
                        }
                        break;
                    }
                    case ScanningEvent.EVENT_FAST_MOVING:
                    {
                        if (MovingTooFast != null)
                        {
                            bool isMovingFast = System.Convert.ToBoolean(Marshal.ReadByte(dataPtr));
                            MovingTooFast(isMovingFast);
                        }
                        break;
                    }
                    case ScanningEvent.EVENT_SURFACE_PERCENTS:
                    {
                        if (ScannedSurfaceChanged != null)
                        {
                            // The payload holds two consecutive floats, which are passed on in the
                            // same order.
                            float[] surfacePercents = new float[2];
                            Marshal.Copy(dataPtr, surfacePercents, 0, 2);
                            ScannedSurfaceChanged(surfacePercents[0], surfacePercents[1]);
                        }
                        break;
                    }
                    case ScanningEvent.EVENT_COVERAGE:
                    {
                        if (PercentsChanged != null)
                        {
                            float[] value = new float[1];
                            Marshal.Copy(dataPtr, value, 0, 1);
                            PercentsChanged(value[0]);
                        }
                        break;
                    }
                    case ScanningEvent.EVENT_KEYFRAMES_COUNT:
                    {
                        if (KeyFramesCountChanged != null)
                        {
                            // Read as a signed 32-bit int and cast to uint for the event.
                            int value = Marshal.ReadInt32(dataPtr);
                            KeyFramesCountChanged((uint)value);
                        }
                        break;
                    }
                }
            } else {
                if (e == ScanningEvent.EVENT_FACE_STATUS)
                {
                    // Stored even when no one subscribes, so the FaceStatus property always
                    // reflects the latest report.
                    faceStatus = (FaceState)Marshal.ReadInt32(dataPtr);
                    if (FaceStatusChanged != null)
                        FaceStatusChanged(faceStatus);
                }
            }
        }

        public FaceState FaceStatus
        {
            get
            {
                return faceStatus;
            }
        }

		public ScanningStage Stage
		{
			get { return currentStage; }
		}

        /// <summary>
        /// Each read calls into the native SDK; the result is not cached.
        /// </summary>
        public bool IsHardwareSupported { get { return SharedLibrary.ScanningSdkMethods.IsHardwareSupported(); } }

        /// <summary>
        /// currentStage is replaced only at the end, so the checks inside still see the previous
        /// stage.
        /// </summary>
        private void OnScanningStageChanged(ScanningStage stage)
        {
            Mvx.Trace("Scanning stage changed: {0}", stage);
            switch (stage) {
                case ScanningStage.STAGE_MESH_POSTPROCESSING:
                {
                    // When saved data enters mesh postprocessing, the bundle is finalized in the
                    // Postprocessing state at 0 percent, and later progress callbacks advance it.
                    if (isDataSaved) {
                        analyticsService.TrackEvent(AnalyticsCategory.Scanning, "Done");
                        bundleService.FinalizeNewBundle(currentBundleId, BundleState.Postprocessing, 0, BundleType.ScanBundle);
                    }
                    break;
                }
                case ScanningStage.STAGE_FINISHED:
                {
                    // The bundle is deleted when stopping discarded the data or when its
                    // captured-data folder is empty. Deletion is started but not awaited.
                    if (!isDataSaved || BundleFileUtility.GetFiles(currentBundleId, BundleDir.CAPTURED_DATA).Count == 0) {
                        Mvx.Trace("Should delete bundle {0}", currentBundleId);
                        bundleService.DeleteBundleAsync(currentBundleId, true);
                        analyticsService.TrackEvent(AnalyticsCategory.Scanning, "Bundle not created");
                    }
                    else {
                        if (isDataSaved) {
                            // Finishing straight from scanning finalizes the bundle as Idle at
                            // 100. Otherwise it is only moved to Idle at 100, for example after
                            // the postprocessing branch above already finalized it.
                            if (currentStage == ScanningStage.STAGE_SCANNING) {
                                analyticsService.TrackEvent(AnalyticsCategory.Scanning, "Done");
                                bundleService.FinalizeNewBundle(currentBundleId, BundleState.Idle, 100, BundleType.ScanBundle);
                            }
                            else {
                                bundleService.UpdateStateAndProgress(currentBundleId, BundleState.Idle, 100);
                            }
                        }
                    }
                    // Reset to -1 so progress callbacks arriving after FINISHED are ignored by the
                    // positive-id check.
                    currentBundleId = -1;
                    break;
                }
            }
            currentStage = stage;
        }

        private void OnPostprocessingProgress(int progress)
        {
            // Progress is forwarded only for a positive bundle id, so ids 0 and -1 drop it.
            if (currentBundleId > 0) {
                Mvx.Trace("Mesh calculation progress: {0}", progress);
                bundleService.UpdateStateAndProgress(currentBundleId, BundleState.Postprocessing, progress);
            }
        }

		/// <summary>
		/// The event carries the inverse of isAlive, and a lost sensor also logs the SDK's last
		/// error text.
		/// </summary>
		private void UpdateSensorState(bool isAlive)
		{
			IsSensorConnected = isAlive;
			if (GrabbingFailed != null)
                GrabbingFailed(!isAlive);
            if (!isAlive)
                Mvx.Error("Grabbing failed: {0}", GetLastError());
		}

		private void UpdateAccelerometerData(double x, double y, double z)
		{
            // Readings go straight to the SDK with no filtering or scaling.
            SharedLibrary.ScanningSdkMethods.SetGravityVector(x, y, z);
		}

		protected bool StartScanning()
		{
			// Failure is reported only as false plus a trace of the status, not as an error log.
			ScanningSdkStatus result = SharedLibrary.ScanningSdkMethods.StartScanning(false);
			if (result != ScanningSdkStatus.SCANNING_SDK_OK)
			{
				Mvx.Trace("Scanning not started: {0}", result);
				return false;
			}
			return true;
		}
    }
}
