/*
 * Creates a WGL context on a window through user32, gdi32 and opengl32. It gets the window's
 * device context, chooses a double-buffered pixel format with 32-bit colour, 24-bit depth and
 * 8-bit stencil, then creates the context and makes it current. DrawScene makes that context
 * current again before each frame and asks the native model renderer to update, Resize passes the
 * viewport size to it, and SwapBuffers presents the frame. The window, device context and context
 * handles are kept in fields that the rest of the class shares.
 */
using System;
using System.Runtime.InteropServices;
using static pelvatra.Core.SharedLibrary;

namespace pelvatra.OpenGL.Win
{
    // The OpenGL (WGL) context on a window handle, and the drawing entry points the renderers override.
    public partial class OpenGLRenderer
    {
        /// <summary>
        /// Sequential layout keeps the fields in the order and sizes that GDI expects, 40 bytes in
        /// all, and nSize has to hold that marshaled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PIXELFORMATDESCRIPTOR
        {
            public ushort nSize, nVersion;
            public uint dwFlags;
            public byte iPixelType, cColorBits, cRedBits, cRedShift, cGreenBits, cGreenShift, cBlueBits, cBlueShift, cAlphaBits, cAlphaShift;
            public byte cAccumBits, cAccumRedBits, cAccumGreenBits, cAccumBlueBits, cAccumAlphaBits, cDepthBits, cStencilBits, cAuxBuffers, iLayerType, bReserved;
            public uint dwLayerMask, dwVisibleMask, dwDamageMask;
        }

        /// <summary>
        /// These three flags are ORed into dwFlags: drawing to a window, OpenGL support and double
        /// buffering.
        /// </summary>
        private const uint PFD_DRAW_TO_WINDOW = 0x04, PFD_SUPPORT_OPENGL = 0x20, PFD_DOUBLEBUFFER = 0x01;

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(uint exStyle, string className, string windowName, uint style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("gdi32.dll")]
        private static extern int ChoosePixelFormat(IntPtr hdc, ref PIXELFORMATDESCRIPTOR pfd);

        [DllImport("gdi32.dll")]
        private static extern bool SetPixelFormat(IntPtr hdc, int format, ref PIXELFORMATDESCRIPTOR pfd);

        [DllImport("gdi32.dll", EntryPoint = "SwapBuffers")]
        private static extern bool GdiSwapBuffers(IntPtr hdc);

        [DllImport("opengl32.dll")]
        private static extern IntPtr wglCreateContext(IntPtr hdc);

        [DllImport("opengl32.dll")]
        private static extern bool wglMakeCurrent(IntPtr hdc, IntPtr hglrc);

        /// <summary>
        /// Create the OpenGL rendering context on the window and make it current
        /// </summary>
        public void InitializeOpenGL(IntPtr hWnd)
        {
            m_hWnd = hWnd;
            // The device context is kept for the life of the window and is used for every buffer
            // swap.
            m_hDC = GetDC(hWnd);
            var pfd = new PIXELFORMATDESCRIPTOR
            {
                nSize = (ushort)Marshal.SizeOf(typeof(PIXELFORMATDESCRIPTOR)),
                nVersion = 1,
                dwFlags = PFD_DRAW_TO_WINDOW | PFD_SUPPORT_OPENGL | PFD_DOUBLEBUFFER,
                cColorBits = 32,
                cDepthBits = 24,
                cStencilBits = 8
            };
            // ChoosePixelFormat picks the closest format the driver offers, which can differ from
            // the request. The format has to be set before wglCreateContext, because the context
            // takes on the window's pixel format.
            SetPixelFormat(m_hDC, ChoosePixelFormat(m_hDC, ref pfd), ref pfd);
            m_hRC = wglCreateContext(m_hDC);
            // A context is current only on the calling thread, so OpenGL calls made on other
            // threads have no context.
            wglMakeCurrent(m_hDC, m_hRC);
        }

        /// <summary>
        /// A hidden window to hold a context for off-screen rendering
        /// </summary>
        protected IntPtr CreateInvisibleWindow()
        {
            // A 1×1 window of the system STATIC class with no visible style, so it isn't shown; it
            // only supplies a device context.
            return CreateWindowEx(0, "STATIC", "pelvaTra offscreen", 0, 0, 0, 1, 1, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Draw the scene into the back buffer
        /// </summary>
        public virtual void DrawScene()
        {
            // The context is made current again for every frame, because another context may have
            // been made current on this thread in the meantime.
            wglMakeCurrent(m_hDC, m_hRC);
            // Until a native renderer exists, drawing here only makes the context current, and
            // resizing does nothing.
            if (nativeRenderer != IntPtr.Zero)
            {
                ModelRendererMethods.UpdateRenderer(nativeRenderer);
            }
        }

        /// <summary>
        /// Resize the viewport
        /// </summary>
        public virtual void Resize(int width, int height)
        {
            if (nativeRenderer != IntPtr.Zero)
            {
                ModelRendererMethods.ResizeModelViewerRenderer(nativeRenderer, width, height);
            }
        }

        /// <summary>
        /// Show the drawn back buffer
        /// </summary>
        public void SwapBuffers()
        {
            // Nothing drawn since the last swap can be seen until this call exchanges the front
            // and back buffers.
            GdiSwapBuffers(m_hDC);
        }
    }
}
