/*
 * Forwards the control's lifetime, size, paint and mouse events to an OpenGLRenderer. The renderer
 * gets its context once the window handle exists, and after that it draws and swaps buffers on
 * every paint. A left-button drag calls Rotate, a right-button drag calls Move and the wheel calls
 * Zoom, and each is followed by a repaint. The control owns the renderer and disposes it along
 * with itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace pelvatra.OpenGL.Win
{
    // The WinForms surface (hosted in a WindowsFormsHost) that a renderer draws on with its OpenGL context.
    public class OpenGLControl : UserControl
    {
        private readonly OpenGLRenderer renderer;
        private Point lastMouse;

        public OpenGLControl(OpenGLRenderer renderer)
        {
            this.renderer = renderer;
            // Opaque together with AllPaintingInWmPaint stops WinForms from erasing the background
            // before OpenGL draws, which would make the view flicker.
            SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            renderer.SetControl(this);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The context comes first and the size last, because the renderer's Resize does
            // nothing until a native renderer exists.
            renderer.InitializeOpenGL(Handle);
            renderer.InitializeRenderer();
            ResizeRenderer();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ResizeRenderer();
            Invalidate();
        }

        /// <summary>
        /// base.OnPaint isn't called, so no Paint handlers run and the renderer alone draws the
        /// surface.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            renderer.DrawScene();
            renderer.SwapBuffers();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            lastMouse = e.Location;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The offset since the last point drives both actions. Rotate gets half of each
            // offset, vertical first: a drag of 10 px right and 4 px down gives Rotate(2, 5, 0).
            float dx = e.X - lastMouse.X, dy = e.Y - lastMouse.Y;
            // The last point is updated on every move, with or without a button, so a new drag
            // doesn't begin with a jump.
            lastMouse = e.Location;
            if (e.Button == MouseButtons.Left)
                renderer.Rotate(dy * 0.5f, dx * 0.5f, 0);
            else if (e.Button == MouseButtons.Right)
                renderer.Move(dx, dy);
            else
                return;
            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Each wheel event zooms by 1.1 in or out no matter how large Delta is: up gives 1.1,
            // down gives about 0.909, and a zero delta zooms out.
            renderer.Zoom(e.Delta > 0 ? 1.1f : 1 / 1.1f);
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                renderer.Dispose();
            base.Dispose(disposing);
        }

        private void ResizeRenderer()
        {
            // Skips calls made before the handle exists and a zero size, such as a minimized
            // window.
            if (IsHandleCreated && Width > 0 && Height > 0)
                renderer.Resize(Width, Height);
        }
    }
}
