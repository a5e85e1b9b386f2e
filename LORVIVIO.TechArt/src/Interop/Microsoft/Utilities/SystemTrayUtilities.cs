using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.TechArt.Interop.Microsoft.Utilities
{
    /// <summary>
    /// Windows API calls for the notification area of the taskbar.
    /// </summary>
    public static class SystemTrayUtilities
    {
        private const uint WM_MOUSEMOVE = 0x0200;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr window, out RECT rect);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Removes the icons of processes that have ended from the notification area: the shell
        /// only drops such an icon when the mouse passes over it, so a mouse move is sent over
        /// every point of the visible and the overflow icon areas.
        /// </summary>
        public static void RefreshIcons()
        {
            IntPtr tray = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Shell_TrayWnd", null);
            IntPtr notify = FindWindowEx(tray, IntPtr.Zero, "TrayNotifyWnd", null);
            IntPtr pager = FindWindowEx(notify, IntPtr.Zero, "SysPager", null);
            RefreshToolbar(FindWindowEx(pager, IntPtr.Zero, "ToolbarWindow32", null));

            IntPtr overflow = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "NotifyIconOverflowWindow", null);
            RefreshToolbar(FindWindowEx(overflow, IntPtr.Zero, "ToolbarWindow32", null));
        }

        private static void RefreshToolbar(IntPtr toolbar)
        {
            if (toolbar == IntPtr.Zero || !GetClientRect(toolbar, out RECT rect))
            {
                return;
            }

            for (int x = 0; x < rect.Right; x += 5)
            {
                for (int y = 0; y < rect.Bottom; y += 5)
                {
                    SendMessage(toolbar, WM_MOUSEMOVE, IntPtr.Zero, new IntPtr((y << 16) | (x & 0xFFFF)));
                }
            }
        }
    }
}
