/*
 * Renders model files off-screen into an image or video file. Each render call builds its own
 * short-lived setup: Initialize creates an invisible window, sets up OpenGL on it and creates a
 * native renderer sized from the last Resize values. The models are then added and rendered.
 * Deinitialize then destroys the native renderer and the window, so nothing carries over between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using pelvatra.Core.Graphics;
using static pelvatra.Core.SharedLibrary;

namespace pelvatra.OpenGL.Win
{
    public class ModelToFileRenderer : OpenGLRenderer, IModelToFileRenderer
    {
        /// <summary>
        /// Set only by Resize and read when Initialize creates the native renderer; both stay 0
        /// until Resize is called.
        /// </summary>
        private int imageWidth;
        private int imageHeight;

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hWnd);

        /// <summary>
        /// Render models to file
        /// </summary>
        /// <param name="models">3D models</param>
        public virtual bool RenderModelToFile(string outputFileName, List<ModelInfo> models)
        {
            // An empty list returns false before any window or context is created.
            if (models.Count <= 0) return false;

            this.Initialize();

            bool resultDone = false;
            // A zero handle means the native renderer was not created; the call then returns false
            // but still tears down the window.
            if (nativeRenderer != IntPtr.Zero)
            {
                // All models are queued on the one native renderer before a single render call
                // writes the output.
                for (int i = 0; i < models.Count; ++i)
                {
                    ModelToFileRendererMethods.AddModel(nativeRenderer, models[i].meshFile, models[i].textureFile, models[i].isEncrypted);
                }

                // Render image
                resultDone = ModelToFileRendererMethods.RenderModelToFile(nativeRenderer, outputFileName);
            }

            this.Deinitialize();

            return resultDone;
        }

        /// <summary>
        /// Render and save file directly
        /// </summary>
        /// <param name="outputFileName">Out file name</param>
        public virtual bool RenderModelToFile(string modelFileName, string textureFileName, string outputFileName, bool isEncrypted)
        {
            this.Initialize();

            bool resultDone = false;
            if (nativeRenderer != IntPtr.Zero)
            {
                // Single-model form of the list overload, with no count check.
                ModelToFileRendererMethods.AddModel(nativeRenderer, modelFileName, textureFileName, isEncrypted);
                resultDone = ModelToFileRendererMethods.RenderModelToFile(nativeRenderer, outputFileName);
            }

            this.Deinitialize();

            return resultDone;
        }

        /// <summary>
        /// Render models to a video file
        /// </summary>
        /// <param name="models">3D models</param>
        public virtual bool RenderModelVideo(List<ModelInfo> models, string outputFileName, IntPtr logoImagedata, int logoWidth, int logoHeight, IntPtr modelRenderer)
        {
            this.Initialize();

            bool resultDone = false;
            // Unlike the image overload, an empty list is not rejected here, so the video is
            // rendered with no models added.
            if (nativeRenderer != IntPtr.Zero)
            {
                for (int i = 0; i < models.Count; ++i)
                {
                    ModelToFileRendererMethods.AddModel(nativeRenderer, models[i].meshFile, models[i].textureFile, models[i].isEncrypted);
                }
                // The logo is supplied after the models and before rendering starts.
                ModelToFileRendererMethods.SetLogo(nativeRenderer, logoImagedata, logoWidth, logoHeight);

                // Render video
                resultDone = ModelToFileRendererMethods.RenderModelVideo(nativeRenderer, outputFileName, modelRenderer);
            }

            this.Deinitialize();

            return resultDone;
        }

        /// <summary>
        /// Render models to a gif
        /// </summary>
        /// <param name="models">3D models</param>
        public virtual bool RenderGif(List<ModelInfo> models, string fileName, IntPtr modelRenderer)
        {
            return false;
        }

        /// <summary>
        /// Set the size of the rendered image
        /// </summary>
        public override void Resize(int width, int height)
        {
            // Only records the size; it takes effect on the next Initialize.
            imageWidth = width;
            imageHeight = height;
        }

        private void Initialize()
        {
            m_hWnd = CreateInvisibleWindow();

            // OpenGL is set up on the new window before the native renderer is created.
            InitializeOpenGL(m_hWnd);

            nativeRenderer = ModelToFileRendererMethods.CreateModelToFileRenderer(imageWidth, imageHeight);
        }

        private void Deinitialize()
        {
            // Tears down in reverse order of Initialize, renderer first and then window; each
            // handle is zeroed, so a repeat call does nothing.
            if (nativeRenderer != IntPtr.Zero)
            {
                ModelToFileRendererMethods.DestroyModelToFileRenderer(nativeRenderer);
                nativeRenderer = IntPtr.Zero;
            }

            if (m_hWnd != IntPtr.Zero)
            {
                DestroyWindow(m_hWnd);
                m_hWnd = IntPtr.Zero;
            }
        }
    }
}
