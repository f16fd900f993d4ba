/*
 * Declares the managed side of a native scanning SDK binding: status codes, modes, color-stream
 * choices, byte-packed parameter structs and the callback delegates that native code invokes.
 * ScanningParamsExt embeds ScanningParams as its first field. Both structs carry delegates
 * marshaled as function pointers, so events, stage changes and postprocessing progress come back
 * into managed code through them. Enum values and field order form the binary layout shared with
 * native code, so reordering or renumbering changes what the native side reads.
 */
namespace pelvatra.Core.DllImport
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Values 0 through 9 count up from SCANNING_SDK_OK, and later groups restart at the fixed
    /// bases 0x100, 0x200 and 0x300, so adding a member inside one group shifts only the members
    /// after it in that group.
    /// </summary>
    public enum ScanningSdkStatus
    {
        SCANNING_SDK_OK = 0x0,
        SCANNING_SDK_NO_CONTEXT,
        SCANNING_SDK_DUPLICATED,
        SCANNING_SDK_ERROR,
        SCANNING_SDK_CAMERA_ERROR,
        SCANNING_SDK_CALCULATION_ERROR,
        SCANNING_SDK_DEVICE_NOT_FOUND,
        SCANNING_SDK_FILE_NOT_FOUND,
        SCANNING_SDK_NOT_INITIALIZED,
        SCANNING_SDK_INVALID_DIRECTORY,

        // CalculateMesh-specific errors
        SCANNING_SDK_NO_DEPTH = 0x100,
        /// <summary>
        /// Implicitly 0x101, and SCANNING_SDK_TOO_FAR becomes 0x102, counting on from the explicit
        /// 0x100 above.
        /// </summary>
        SCANNING_SDK_NO_FACE,
        SCANNING_SDK_TOO_FAR,

        // GetFaceState/DrawingParams-setter-specific errors
        SCANNING_SDK_INVALID_DRAW_PARAMS = 0x200,

        SCANNING_SDK_LICENSE_ERROR = 0x300
    }

    /// <summary>
    /// Implicit values OBJECT 0, BUST 1 and FULL_BODY 2 are what ScanningParams.scanningMode
    /// carries as an int.
    /// </summary>
    public enum ScanningMode
    {
        OBJECT = 0x0,
        BUST,
        FULL_BODY
    }

    public enum ColorStreamType
    {
        COLOR_STREAM_INTEL_REALSENSE_1920x1080 = 0x0,
        COLOR_STREAM_LOGITECH_1920x1080 = 0x1,
        COLOR_STREAM_LOGITECH_4096x2160 = 0x2
    }

    // Parameters passed to the native scanner
    // the struct memory layout must match its native counterpart
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ScanningParams
    {
        /// <summary>
        /// Marshaled as a pointer to a null-terminated ANSI string, and a null string becomes a
        /// null pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string outputDirectory;
        public ScanningMode scanningMode;
        [MarshalAs(UnmanagedType.LPStr)]
        public string calibrationDataDirectory;
        /// <summary>
        /// Holds a bitwise OR of ScanningEvent values, for example EVENT_FACE_STATUS |
        /// EVENT_COVERAGE gives 0x0090.
        /// </summary>
        public ScanningEvent eventsMask;
        /// <summary>
        /// Marshaled as an unmanaged function pointer. The delegate instance must stay referenced
        /// from managed code for as long as native code may call it, because the pointer alone does
        /// not keep it from being garbage collected.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public ScanningEventHandler eventHandler;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public ScanningStageHandler stageHandler;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public PostprocessingProgressHandler postprocessingProgressHandler;
        /// <summary>
        /// U1 makes the bool a single byte. Without it, struct marshaling uses a four-byte BOOL and
        /// the struct size would no longer match.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool partialScan;
    };

    /// <summary>
    /// Because baseParams comes first and packing is 1, the native side sees the ScanningParams
    /// bytes followed directly by the extension fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct ScanningParamsExt
    {
        public ScanningParams baseParams;
        public ColorStreamType colorStream;
        [MarshalAs(UnmanagedType.LPStr)]
        public string imageDirectory;
        [MarshalAs(UnmanagedType.U1)]
        public bool superresMesh;
        public int grabbingFps;
        public int keyframesRate;
    }

    /// <summary>
    /// Implicit values run from 0 (STAGE_NONE) to 5 (STAGE_FINISHED) and reach managed code through
    /// ScanningStageHandler.
    /// </summary>
    public enum ScanningStage
    {
        STAGE_NONE,
        STAGE_INITIALIZING,
        STAGE_CAPTURING,
        STAGE_SCANNING,
        STAGE_MESH_POSTPROCESSING,
        STAGE_FINISHED,
    };

    /// <summary>
    /// Starting at -2 gives NO_DEPTH -2, NOT_FOUND -1, FOUND 0, FAKE 1 and FAR 2, so
    /// FACE_STATE_FOUND is the zero value.
    /// </summary>
    public enum FaceState
    {
        FACE_STATE_NO_DEPTH = -2,
        FACE_STATE_NOT_FOUND,
        FACE_STATE_FOUND,
        FACE_STATE_FAKE,
        FACE_STATE_FAR,
    }

    public enum ImageFitMode
    {
        FIT_MODE_CLIP, 
        FIT_MODE_CROP
    }

    /// <summary>
    /// With packing 1 this is 10 bytes: an 8-byte validUntil followed by two one-byte flags with no
    /// padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LicencseInfo
    {
        public long validUntil;
        [MarshalAs(UnmanagedType.U1)]
        public bool exists;
        [MarshalAs(UnmanagedType.U1)]
        public bool valid;
    }

    /// <summary>
    /// Every member except EVENT_NONE is a distinct power of two, so values can be combined with OR
    /// into ScanningParams.eventsMask.
    /// </summary>
    public enum ScanningEvent
    {
        EVENT_NONE               = 0x0000,
        EVENT_SENSOR_DISCONNECTED= 0x0001,
        EVENT_TRACKING_STABLE    = 0x0002,
        EVENT_FAST_MOVING        = 0x0004,
        EVENT_SURFACE_PERCENTS   = 0x0008,
        EVENT_FACE_STATUS        = 0x0010,
        EVENT_KEYFRAMES_COUNT    = 0x0020,
        EVENT_PERFORMANCE        = 0x0040,
        EVENT_COVERAGE           = 0x0080
    };

    public delegate void DrawFrameHandler();
    public delegate void ScanningStageHandler(ScanningStage stage);
    public delegate void PostprocessingProgressHandler(int progress);
    /// <summary>
    /// The second argument is an untyped unmanaged pointer passed alongside the event value, and
    /// this signature does not convert it into any managed type.
    /// </summary>
    public delegate void ScanningEventHandler(ScanningEvent e, IntPtr dataPtr);
    public delegate void CalculationProgressHandler(int bundleCode, int progress);
}
