using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LORVIVIO.Base.Win32
{
    /// <summary>
    /// Windows API functions (user32 window enumeration, advapi32 registry) used by this namespace.
    /// </summary>
    internal static class API
    {
        #region Constants
        /// <summary>
        /// Predefined registry key HKEY_CURRENT_USER.
        /// </summary>
        internal static readonly UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);

        /// <summary>
        /// Predefined registry key HKEY_LOCAL_MACHINE.
        /// </summary>
        internal static readonly UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        #endregion // Constants

        #region Delegates
        /// <summary>
        /// Called for each window; return nonzero to continue the enumeration, zero to stop it.
        /// </summary>
        internal delegate int EnumWindowsProc(IntPtr hwnd, int lParam);
        #endregion // Delegates

        #region user32
        [DllImport("user32.dll")]
        internal static extern int EnumWindows(EnumWindowsProc lpEnumFunc, int lParam);

        [DllImport("user32.dll")]
        internal static extern int EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, int lParam);
        #endregion // user32

        #region advapi32
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegOpenKeyExW")]
        internal static extern uint RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out int phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegQueryValueExW")]
        internal static extern uint RegQueryValueEx(int hKey, string lpValueName, int lpReserved, ref uint lpType, StringBuilder lpData, ref uint lpcbData);

        [DllImport("advapi32.dll")]
        internal static extern int RegCloseKey(int hKey);
        #endregion // advapi32
    }
}
