/*
 * Viewer contract in which LoadModelData returns an integer id that the reload, remove and
 * texture-change calls then take. The other members set the background image, size and display
 * mode, draw the scene, and expose the underlying renderer as a raw pointer.
 */
namespace pelvatra.Core.Graphics
{
    using System;

    public interface IModelViewer
    {
        int LoadModelData(string model, string texture, bool isEncrypted);
        void ReloadModelData(int modelId, string model, string texture, bool isEncrypted);
        void RemoveModelData(int modelId);
        void ChangeModelTexture(int modelId, string textureFile);
        bool SetBackgroundImage(IntPtr imageData, int width, int height, int channels);
        void Resize(int width, int height);
        void ChangeModelMode(ModelMode mode);
        void DrawScene();
        IntPtr GetNativeRenderer();
    }

    public enum ModelMode
    {
        Texture,
        Surface
    }
}
