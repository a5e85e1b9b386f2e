using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// kernel32.dll imports.
    /// </summary>
    public static class Kernel32
    {
        #region DllImport
        /// <summary>
        /// Frees memory the system allocated with LocalAlloc; returns zero on success.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// Opens a process with the access asked for; zero when it cannot be opened.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(
            ProcessAccessFlags processAccess, [MarshalAs(UnmanagedType.Bool)] bool inheritHandle, int processId);

        /// <summary>
        /// Gets the full path of a process's executable; size holds the buffer's capacity in and
        /// the path's length out. Flags 0 asks for a Win32 path.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool QueryFullProcessImageName(
            IntPtr process, int flags, StringBuilder exeName, ref int size);
        #endregion // DllImport
    } // LORVIVIO.Interop.Microsoft.Windows.Kernel32 {Class}
} // LORVIVIO.Interop.Microsoft.Windows {Namespace}
