/*
 * Contract for a scanning session tied to a bundle id. StartCapturing takes the extended scanning
 * and drawing structs and returns an SDK status. BeginScanning and StopCapturing take the session
 * further or end it, and StopCapturing decides whether data is kept. Read-only properties expose
 * sensor, hardware, face and stage state, and the events report grabbing failures, tracking,
 * motion, surface, face, keyframe and performance changes.
 */
namespace pelvatra.Core.ScanningApi
{
    using DllImport;

    /// <summary>
    /// Представляет сервис, непосредственно отвечающий за пересылку данных с потока камеры в сканер
    /// для процессинга, вызывает обновление сцен в UI.
    /// </summary>
    public interface IScanningService
    {
        string  GetLastError();
        /// <summary>
        /// Reports the outcome as a ScanningSdkStatus value, where SCANNING_SDK_OK is 0 and error
        /// groups start at 0x100, 0x200 and 0x300.
        /// </summary>
        ScanningSdkStatus   StartCapturing (int bundleId, ScanningParamsExt scanningParams, DrawingParams drawingParams, bool isDatasetCapturing);
        void    StopCapturing (bool saveData);
        bool    BeginScanning ();

        bool    IsSensorConnected { get; }
        bool    IsHardwareSupported { get; }
        FaceState FaceStatus { get; }
        bool    IsRunning { get; }
        int     CurrentBundleId { get; }
        ScanningStage Stage { get; }

        event   System.Action<bool>  GrabbingFailed;

        event   System.Action<bool>  TrackingLost;
        event   System.Action<bool>  MovingTooFast;
        event   System.Action<float, float>  ScannedSurfaceChanged;
        event   System.Action<float> PercentsChanged;
        event   System.Action<FaceState> FaceStatusChanged;
        event   System.Action<uint>  KeyFramesCountChanged;
        event   System.Action<double, double, int, int>  PerformanceMetersChanged;
    }
}
