/*
 * Holds an unmanaged pixel buffer pointer with its width, height and channel count.
 */
using System;
namespace pelvatra.Core.Services.Media
{
    public class ImagePtr
    {
        public IntPtr Data { get; set; }
        public int Width {get; set; }
        public int Height {get; set; }
        public int Channels {get; set; }
    }
}
