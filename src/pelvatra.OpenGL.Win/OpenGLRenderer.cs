using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static pelvatra.Core.SharedLibrary;

namespace pelvatra.OpenGL.Win
{
    public partial class OpenGLRenderer : IDisposable
    {
        /// <summary>
        /// Set by InitializeOpenGL. m_hRC is zero before that and again after ReleaseResources.
        /// </summary>
        protected IntPtr m_hDC;
        protected IntPtr m_hWnd;
        protected IntPtr m_hRC;

        protected UserControl control;
        /// <summary>
        /// Zero means no native renderer is attached, and every method that forwards to it then
        /// does nothing.
        /// </summary>
        protected IntPtr nativeRenderer = IntPtr.Zero;

        [DllImport("opengl32.dll")]
        private static extern bool wglDeleteContext(IntPtr hglrc);

        /// <summary>
        /// Delete the OpenGL rendering context
        /// </summary>
        private void ReleaseResources()
        {
            // The check and the reset make a second release a no-op, so a deleted handle is never
            // passed in again.
            if (m_hRC != IntPtr.Zero)
            {
                wglDeleteContext(m_hRC);
                m_hRC = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Initialize rendering device.
        /// </summary>
        public virtual void InitializeRenderer()
        {
            // OpenGLControl calls this right after InitializeOpenGL, while the context is current.
            if (nativeRenderer != IntPtr.Zero)
            {
                ModelRendererMethods.InitializeModelViewerRenderer(nativeRenderer);
            }
        }

        /// <summary>
        /// Move 3D model
        /// </summary>
        /// <param name="dx">Delta angle X axis</param>
        /// <param name="dy">Delta angle Y axis</param>
        public void Move(float dx, float dy)
        {
            // OpenGLControl passes raw pixel deltas from a right-button drag here.
            if (nativeRenderer != IntPtr.Zero)
            {
                ModelRendererMethods.RendererMove(nativeRenderer, dx, dy);
            }
        }

        /// <summary>
        /// Zoom 3D model
        /// </summary>
        /// <param name="scale">Zoom in or zoom out</param>
        public void Zoom(float scale)
        {
            // scale is a multiplier; the control passes 1.1 or 1/1.1 for each wheel event.
            if (nativeRenderer != IntPtr.Zero)
            {
                ModelRendererMethods.RendererZoom(nativeRenderer, scale);
            }
        }

        /// <summary>
        /// Rotate 3D model
        /// </summary>
        /// <param name="xAngle">Angle X axis</param>
        /// <param name="yAngle">Angle Y axis</param>
        /// <param name="zAngle">Angle Z axis</param>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            if (nativeRenderer != IntPtr.Zero)
            {
                ModelRendererMethods.RendererRotate(nativeRenderer, xAngle, yAngle, zAngle);
            }
        }

        /// <summary>
        /// Holding ended
        /// </summary>
        public void HoldEnded()
        {
            if (nativeRenderer != IntPtr.Zero)
            {
                ModelRendererMethods.RendererHoldEnded(nativeRenderer);
            }
        }
        
        /// <summary>
        /// Set renderer control
        /// </summary>
        public void SetControl(UserControl control)
        {
            this.control = control;
        }

        /// <summary>
        /// Release resources
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The context is deleted only on explicit disposal, which OpenGLControl.Dispose
            // triggers.
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
