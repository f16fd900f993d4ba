using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace pelvatra.Windows.Services.SystemServices
{
    public static class WindowUtility
    {
        const int WM_SYSCOMMAND = 0x0112;
        const int SC_MOVE = 0xF010;

        // Swallows the window's move command, so that an overlay window stays where its owner put it.
        public static void PreventMovingWindow(Window window)
        {
            var source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            if (source != null)
                source.AddHook(PreventMoveHook);
        }

        static IntPtr PreventMoveHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The low four bits of a WM_SYSCOMMAND wParam are used by the system and are masked
            // off. Marking the message handled stops the move; other commands pass through.
            if (msg == WM_SYSCOMMAND && (wParam.ToInt32() & 0xFFF0) == SC_MOVE)
                handled = true;
            return IntPtr.Zero;
        }
    }

    public static class Display
    {
        const uint ES_CONTINUOUS = 0x80000000;
        const uint ES_SYSTEM_REQUIRED = 0x00000001;
        const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll")]
        static extern uint SetThreadExecutionState(uint flags);

        // Keeps the display on (and the system awake) while keepOn is set, e.g. during scanning.
        public static void KeepDisplayInIdleState(bool keepOn)
        {
            // ES_CONTINUOUS alone clears the earlier flags and restores normal idle behaviour. The
            // state belongs to the calling thread, so both calls should come from the same thread.
            SetThreadExecutionState(keepOn ? ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED : ES_CONTINUOUS);
        }
    }
}
