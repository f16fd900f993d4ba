using pelvatra.Core.Graphics;
using static pelvatra.Core.SharedLibrary;

namespace pelvatra.OpenGL.Win
{
    public class ScanRenderer : OpenGLRenderer, IScanRenderer
    {
        /// <summary>
        /// Records whether the SDK rendering window has been created yet.
        /// </summary>
        private bool isOpenGLInitialized;

        /// <summary>
        /// Destroy scan renderer
        /// </summary>
        private void DestroyNativeRenderer()
        {
            ScanningSdkMethods.DeinitializeRenderingWindow();
        }

        /// <summary>
        /// Force repaint
        /// </summary>
        public virtual void DrawImage()
        {
            // control is null until SetControl is called. Invalidate queues a repaint, which
            // reaches DrawScene through OnPaint.
            control?.Invalidate();
        }

        /// <summary>
        /// Draw the scene
        /// </summary>
        public override void DrawScene()
        {
            // The base call makes this window's context current first, so the SDK frame lands in
            // its back buffer; OpenGLControl swaps afterwards.
            base.DrawScene();

            // Draw last frame
            ScanningSdkMethods.DrawLastFrame();
        }


        /// <summary>
        /// Resize the viewport
        /// </summary>
        /// <param name="width">Width of the viewport in pixels</param>
        /// <param name="height">Height of the viewport in pixels</param>
        public override void Resize(int width, int height)
        {
            // The SDK window is created on the first resize, which OpenGLControl sends only once a
            // handle exists and the size is non-zero. Later calls just resize it.
            if (!this.isOpenGLInitialized)
            {
                ScanningSdkMethods.InitializeRenderingWindow(width, height);
                this.isOpenGLInitialized = true;
            }
            else
            {
                ScanningSdkMethods.ResizeRenderingWindow(width, height);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ScanRenderer()
        {
            this.isOpenGLInitialized = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The SDK window is torn down before its GL context. finally makes sure the
                // context is still deleted if the teardown throws.
                try
                {
                    DestroyNativeRenderer();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
    }
}
