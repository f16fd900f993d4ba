using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using pelvatra.Core.Services.Media;

namespace pelvatra.Windows.Services
{
    // Decodes an image file (a relative name from the program's folder) with WPF into 32-bit BGRA pixels, rows top to bottom.
    public class WinImageLoaderService : ImageLoaderService
    {
        protected override byte[] LoadImage(string fileName, out int width, out int height, out int channels)
        {
            var decoder = BitmapDecoder.Create(new Uri(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName))), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            // Converting to Bgra32 fixes the layout at 4 bytes per pixel whatever the file holds.
            var bitmap = new FormatConvertedBitmap(decoder.Frames[0], PixelFormats.Bgra32, null, 0);
            width = bitmap.PixelWidth;
            height = bitmap.PixelHeight;
            channels = 4;
            // A 640×480 image gives 1,228,800 bytes and a stride of 2,560.
            var pixels = new byte[width * height * channels];
            bitmap.CopyPixels(pixels, width * channels, 0);
            return pixels;
        }
    }
}
