using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace LORVIVIO.TechArt.Interop.Microsoft.Utilities
{
    /// <summary>
    /// Windows API calls for files and windows.
    /// </summary>
    public static class Win32Utilities
    {
        /// <summary>
        /// Flags of MoveFileEx.
        /// </summary>
        [Flags]
        public enum MoveFileFlags : uint
        {
            ReplaceExisting = 0x1,
            CopyAllowed = 0x2,
            DelayUntilReboot = 0x4,
            WriteThrough = 0x8,
            CreateHardlink = 0x10,
            FailIfNotTrackable = 0x20,
        }

        /// <summary>
        /// Moves (or, with a null new name and DelayUntilReboot, deletes at the next restart) a
        /// file; false when Windows refuses.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "MoveFileExW")]
        public static extern bool MoveFileEx(String existingFileName, String newFileName, MoveFileFlags flags);

        [DllImport("user32.dll")]
        private static extern void SwitchToThisWindow(IntPtr windowHandle, bool altTab);

        /// <summary>
        /// Brings the window to the front; with altTab as if the user had switched to it.
        /// </summary>
        public static void SwitchToWindow(IntPtr windowHandle, bool altTab)
        {
            SwitchToThisWindow(windowHandle, altTab);
        }
    }
}
