/*
 * Disposable renderer contract that writes models to output files: a single mesh and texture pair
 * or a list of models, a video with a raw logo buffer, or a GIF. Each call reports success as a
 * bool.
 */
namespace pelvatra.Core.Graphics
{
    using System;
    using System.Collections.Generic;

    public interface IModelToFileRenderer : IDisposable
    {
        bool RenderModelToFile(string modelFileName, string textureFileName, string outputFileName, bool isEncrypted);

        bool RenderModelToFile(string outputFileName, List<ModelInfo> models);

        bool RenderModelVideo(List<ModelInfo> models, string outputFileName, IntPtr logoImagedata, int logoWidth, int logoHeight, IntPtr modelRenderer);

        bool RenderGif(List<ModelInfo> models, string fileName, IntPtr modelRenderer);
    }
}
