using System;
using pelvatra.Core.Graphics;
using static pelvatra.Core.SharedLibrary;

namespace pelvatra.OpenGL.Win
{
    /// <summary>
    /// The native viewer handle is created by whichever of InitializeRenderer or LoadModelData runs
    /// first, and is then reused until disposal.
    /// </summary>
    public class ModelRenderer : OpenGLRenderer, IModelViewer
    {
        /// <summary>
        /// Disposed only on the Dispose(true) path, after the native viewer and base resources.
        /// </summary>
        protected readonly msclr.interop.marshal_context context = new msclr.interop.marshal_context();

        /// <summary>
        /// The handle is reset even when it was already zero, so repeated calls are harmless and
        /// later checks see no viewer.
        /// </summary>
        private void DestroyNativeRenderer()
        {
            if (nativeRenderer != IntPtr.Zero)
            {
                ModelRendererMethods.DestroyModelViewerRenderer(nativeRenderer);
            }
            nativeRenderer = IntPtr.Zero;
        }

        /// <summary>
        /// Create the native viewer, if no model was loaded yet, and initialize it on the current context
        /// </summary>
        public override void InitializeRenderer()
        {
            // A model loaded before GL initialization has already created the viewer; reusing it
            // keeps that model.
            if (nativeRenderer == IntPtr.Zero)
            {
                nativeRenderer = ModelRendererMethods.CreateModelViewerRenderer();
            }
            base.InitializeRenderer();
        }

        /// <summary>
        /// Load model and texture
        /// </summary>
        /// <param name="model">3D model</param>
        /// <param name="texture">Texture image</param>
        /// <returns>Model Id</returns>
        public virtual int LoadModelData(string model, string texture, bool isEncrypted)
        {
            // Models may be loaded before the view is initialized, so the viewer is created here
            // as well.
            if (nativeRenderer == IntPtr.Zero)
            {
                nativeRenderer = ModelRendererMethods.CreateModelViewerRenderer();
            }
            return ModelRendererMethods.RendererLoadNewModel(nativeRenderer, model, texture, isEncrypted);
        }

        /// <summary>
        /// Reload model and texture
        /// </summary>
        /// <param name="modelId">Model Id</param>
        /// <param name="model">3D model</param>
        /// <param name="texture">Texture image</param>
        public virtual void ReloadModelData(int modelId, string model, string texture, bool isEncrypted)
        {
            // modelId comes from LoadModelData, which always leaves a viewer in place, so the
            // handle is passed on without a check.
            ModelRendererMethods.RendererReloadModel(modelId, nativeRenderer, model, texture, isEncrypted);
        }

        /// <summary>
        /// Remove 3D model
        /// </summary>
        /// <param name="modelId"></param>
        public virtual void RemoveModelData(int modelId)
        {
            ModelRendererMethods.RendererRemoveModel(modelId, nativeRenderer);
        }

        public virtual void ChangeModelTexture(int modelId, string textureFile)
        {
            ModelRendererMethods.ChangeTexture(modelId, nativeRenderer, textureFile);
        }

        /// <summary>
        ///Set background image
        /// </summary>
        /// <param name="imageData">Background Image</param>
        /// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
        /// <param name="channels">Image channels</param>       
        public virtual bool SetBackgroundImage(IntPtr imageData, int width, int height, int channels)
        {
            return ModelRendererMethods.RendererSetBackgroundImage(nativeRenderer, imageData, width, height, channels);
        }

        /// <summary>
        /// Change model mode
        /// </summary>
        /// <param name="mode">Mode with or without texture</param>
        public virtual void ChangeModelMode(ModelMode mode)
        {
            // The native flag is true only for Surface; every other mode passes false. The scene
            // is redrawn so the change shows immediately.
            ModelRendererMethods.ChangeRenderingMode(nativeRenderer, mode == ModelMode.Surface);
            DrawScene();
        }

        /// <summary>
        /// Returns native pointer of viewing instance.
        /// </summary>
        /// <returns></returns>
        public virtual IntPtr GetNativeRenderer()
        {
            return nativeRenderer;
        }

        /// <summary>
        /// Order on Dispose(true): native viewer, then base, then marshal context. The nested
        /// finally blocks make each later step run even if an earlier one throws. The finalizer
        /// path only calls base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DestroyNativeRenderer();
                }
                finally
                {
                    try
                    {
                        base.Dispose(disposing);
                    }
                    finally
                    {
                        context.Dispose();
                    }
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
    }
}
