using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace pelvatra.UserInteractionPlugin.Wpf
{
    // The Windows touch keyboard (TabTip), or the on-screen keyboard (osk) where TabTip is not installed.
    public static class VirtualKeyboard
    {
        const int WM_SYSCOMMAND = 0x0112;
        const int SC_CLOSE = 0xF060;
        const int WS_VISIBLE = 0x10000000;
        const int WS_DISABLED = 0x08000000;
        const int GWL_STYLE = -16;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll")]
        static extern IntPtr PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Searched in this order, so TabTip's window is found first when both keyboards are open.
        /// </summary>
        static readonly string[] keyboardWindowClasses = { "IPTip_Main_Window", "OSKMainClass" };

        public static bool IsVisible
        {
            get
            {
                var window = FindKeyboardWindow();
                var style = window != IntPtr.Zero ? GetWindowLong(window, GWL_STYLE) : 0;
                // No window gives style 0, so the keyboard counts as hidden; a window that exists
                // but lacks WS_VISIBLE or has WS_DISABLED counts as hidden too.
                return (style & WS_VISIBLE) != 0 && (style & WS_DISABLED) == 0;
            }
        }

        public static void Show()
        {
            // A shown keyboard is not started a second time.
            if (IsVisible)
                return;
            try
            {
                var tabTip = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "microsoft shared", "ink", "TabTip.exe");
                // Falls back to osk.exe when TabTip.exe is not at that path; any start failure is
                // swallowed, so Show never throws.
                Process.Start(File.Exists(tabTip) ? tabTip : "osk.exe");
            }
            catch (Exception)
            {
            }
        }

        public static void Hide()
        {
            var window = FindKeyboardWindow();
            if (window != IntPtr.Zero)
                PostMessage(window, WM_SYSCOMMAND, SC_CLOSE, 0);
        }

        static IntPtr FindKeyboardWindow()
        {
            foreach (var windowClass in keyboardWindowClasses)
            {
                var window = FindWindow(windowClass, null);
                if (window != IntPtr.Zero)
                    return window;
            }
            return IntPtr.Zero;
        }
    }
}
