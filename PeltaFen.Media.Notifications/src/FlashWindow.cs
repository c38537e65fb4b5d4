/*
 * Flashes a window's caption and taskbar button through user32's FlashWindowEx until it is
 * stopped or the window comes to the foreground, and stops that flashing.
 */
namespace PeltaFen.Media.Notifications {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Flashes a window.
    /// </summary>
    public static class FlashWindow {
        [StructLayout(LayoutKind.Sequential)]
        struct FLASHWINFO {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        const uint FLASHW_STOP = 0;
        const uint FLASHW_ALL = 3;
        const uint FLASHW_TIMERNOFG = 12;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        public static void Flash(IntPtr hwnd) {
            Flash(hwnd, FLASHW_ALL | FLASHW_TIMERNOFG);
        }

        public static void StopFlash(IntPtr hwnd) {
            Flash(hwnd, FLASHW_STOP);
        }

        static void Flash(IntPtr hwnd, uint flags) {
            FLASHWINFO info = new FLASHWINFO();
            info.cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO));
            info.hwnd = hwnd;
            info.dwFlags = flags;
            FlashWindowEx(ref info);
        }
    }
}
