/*
 * Minimal contract for an object that draws its current image on request.
 */
namespace pelvatra.Core.Graphics
{
    public interface IScanRenderer
    {
        void DrawImage();
    }
}
