/*
 * Drawing settings passed to native code with byte packing: a one-byte window flag, a frame
 * callback marshaled as a function pointer, and an image fit mode.
 */
namespace pelvatra.Core.DllImport
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct DrawingParams
    {
        [MarshalAs(UnmanagedType.U1)]
        public bool drawInExternalWindow;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public DrawFrameHandler drawHandler;
        public ImageFitMode fitMode;
    };
}
