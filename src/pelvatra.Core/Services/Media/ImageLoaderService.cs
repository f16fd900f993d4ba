/*
 * Wraps a platform decoder, the abstract LoadImage overload that returns raw bytes plus size and
 * channel count, by copying the bytes into unmanaged memory held in an ImagePtr. The public
 * LoadImage never throws: on null data or an exception it returns an ImagePtr whose pointer and
 * sizes stay zero. Each successful load must be paired with ReleaseImage, which frees the memory
 * and resets the fields.
 */
using System;
using System.Runtime.InteropServices;
using MvvmCross.Platform;

namespace pelvatra.Core.Services.Media
{
    public abstract class ImageLoaderService: IImageLoaderService
    {
        // Loads a new image.
        public ImagePtr LoadImage(string fileName)
        {
            ImagePtr img = new ImagePtr();
            try
            {
                int width, height, channels;
                byte[] data = LoadImage(fileName, out width, out height, out channels);
                if (data != null)
                {
                    // Allocates exactly the decoder's byte count. The layout is whatever the
                    // decoder produced, described by width, height and channels.
                    img.Data = Marshal.AllocHGlobal(data.Length);
                    Marshal.Copy(data, 0, img.Data, data.Length);
                    img.Width = width;
                    img.Height = height;
                    img.Channels = channels;
                }
                else
                {
					Mvx.Trace("{0} image isn't loaded", fileName);
                }
            }
            catch (Exception e)
            {
				Mvx.Error ("Exception during loading image {0}: {1}", fileName, e);
            }

            return img;
        }

        public void ReleaseImage(ImagePtr imagePtr)
        {
            // FreeHGlobal with IntPtr.Zero does nothing, so releasing a failed load, or releasing
            // twice after the reset below, does no harm.
            Marshal.FreeHGlobal(imagePtr.Data);
            imagePtr.Data = System.IntPtr.Zero;
            imagePtr.Channels = 0;
            imagePtr.Width = 0;
            imagePtr.Height = 0;
        }

        protected abstract byte[] LoadImage(string fileName, out int width, out int height, out int channels);
    }
}
