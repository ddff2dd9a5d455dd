using System;
using System.Runtime.InteropServices;

namespace DorroVik
{
    /// <summary>
    /// Flashes the program's taskbar button (user32 FlashWindowEx) until it is stopped, to tell that a file was
    /// opened while the window was in the background.
    /// </summary>
    public static class WinEffects
    {
        private const uint FLASHW_STOP = 0, FLASHW_ALL = 3, FLASHW_TIMERNOFG = 12;

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        public static bool isBlinking { get; private set; }

        public static void FlashWindowStart(IntPtr hwnd)
        {
            Flash(hwnd, FLASHW_ALL | FLASHW_TIMERNOFG);
            isBlinking = true;
        }

        public static void FlashWindowStop(IntPtr hwnd)
        {
            Flash(hwnd, FLASHW_STOP);
            isBlinking = false;
        }

        private static void Flash(IntPtr hwnd, uint flags)
        {
            FLASHWINFO info = new FLASHWINFO { hwnd = hwnd, dwFlags = flags, uCount = uint.MaxValue };
            info.cbSize = (uint)Marshal.SizeOf(info);
            FlashWindowEx(ref info);
        }
    }
}
