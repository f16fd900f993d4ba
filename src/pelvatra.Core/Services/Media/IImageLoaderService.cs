/*
 * Contract that loads an image file into an ImagePtr, with a matching call to release it.
 */
using pelvatra.Core.Resources;

namespace pelvatra.Core.Services.Media
{
    public interface IImageLoaderService
    {
        ImagePtr  LoadImage (string fileName);
        void      ReleaseImage(ImagePtr imagePtr);
    }
}
