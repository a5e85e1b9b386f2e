/*
 * Reports whether apps use the light theme by reading a registry DWORD under the Personalize key,
 * and raises ThemeChanged from a background thread whenever values under that key change.
 * StartWatching creates and starts the monitor thread, which opens the key and then loops on a
 * blocking change-notification call, firing the event after each successful return. StopWatching
 * clears the thread reference and closes the shared key handle. WaitForNextChange checks that
 * reference before and after blocking, so the loop ends at the next notification or failure once
 * watching has stopped.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    internal class WindowsTheme
    {
        #region Fields
        private const string KeyPath = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        private const string ValueName = @"AppsUseLightTheme";

        private Thread _monitorThread;
        private IntPtr _openedKey;
        #endregion // Fields

        #region Events
        public event EventHandler ThemeChanged;
        #endregion // Events

        #region Properties
        /// <summary>
        /// Reads the registry on every access; nothing is cached.
        /// </summary>
        public bool UsesLightTheme => GetUsesLightTheme();
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Calling this again while the thread is alive does nothing; the thread is created anew
        /// when none exists or the previous one has finished, and started only if not yet running.
        /// </summary>
        public void StartWatching()
        {
            lock (this)
            {
                // ThreadState is a flag set, so Stopped is tested with a mask. A finished thread
                // cannot be started again, so a new one replaces it.
                if (_monitorThread == null || (_monitorThread.ThreadState & ThreadState.Stopped) != 0)
                {
                    ThreadStart threadStart = MonitorThread;
                    // Background, so the watcher does not keep the process alive on its own.
                    _monitorThread = new Thread(threadStart) { IsBackground = true };
                }

                if (!_monitorThread.IsAlive)
                {
                    _monitorThread.Start();
                }
            }
        }

        public void StopWatching()
        {
            lock (this)
            {
                // Clearing the reference is the signal that WaitForNextChange checks to end the
                // monitor loop.
                _monitorThread = null;
                if (_openedKey != IntPtr.Zero)
                {
                    // The field is reset before the close, so later checks against IntPtr.Zero
                    // already see the key as gone.
                    IntPtr key = _openedKey;
                    _openedKey = IntPtr.Zero;
                    Advapi32.RegCloseKey(key);
                }
            }
        }

        private bool GetUsesLightTheme()
        {
            // RegGetValueAsUInt starts the value at 0 and ignores the call's status, so any
            // nonzero DWORD means light and 0 means not light.
            uint value = Advapi32.RegGetValueAsUInt(KeyPath, ValueName);
            return value != 0;
        }

        private void MonitorThread()
        {
            try
            {
                _openedKey = Advapi32.RegOpenKeyEx(KeyPath.ToUpper());
                // A zero handle means the key could not be opened, and the thread then exits
                // without raising the event.
                if (_openedKey != IntPtr.Zero)
                {
                    while (WaitForNextChange())
                    {
                        ThemeChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including one thrown by a ThemeChanged handler, tears the watch
                // down through the same path as an external stop.
                StopWatching();
            }
            finally
            {
                // StopWatching has already closed and reset the key, so it is closed here only
                // when the thread ended while still registered.
                if (_monitorThread != null)
                {
                    Advapi32.RegCloseKey(_openedKey);
                    _openedKey = IntPtr.Zero;
                }
            }
        }

        private bool WaitForNextChange()
        {
            if (_monitorThread == null)
            {
                return false;
            }

            // Blocks until a value under the key changes, because no event handle is given and the
            // call is synchronous.
            int errorCode = Advapi32.RegNotifyChangeKeyValue(_openedKey);
            // Checked again after blocking, because StopWatching may have run while the call
            // waited.
            return _monitorThread != null && errorCode == 0;
        }
        #endregion // Methods

        private static class Advapi32
        {
            public static void RegCloseKey(IntPtr hKey)
            {
                Native.RegCloseKey(hKey);
            }

            public static uint RegGetValueAsUInt(string lpSubKey, string lpValue)
            {
                UIntPtr key = new UIntPtr(0x80000001);
                uint value = 0, size = sizeof(uint);
                // The status code is discarded, and size gives the four-byte buffer length for the
                // DWORD.
                Native.RegGetValue(key, lpSubKey, lpValue, 0x00000010, out uint type, ref value, ref size);
                return value;
            }

            public static int RegNotifyChangeKeyValue(IntPtr hKey)
            {
                return Native.RegNotifyChangeKeyValue(hKey, false, 0x00000004, IntPtr.Zero, false);
            }

            public static IntPtr RegOpenKeyEx(string lpSubKey)
            {
                UIntPtr key = new UIntPtr(0x80000001);
                Native.RegOpenKeyEx(key, lpSubKey, 0, 0x0010, out IntPtr handle);
                return handle;
            }

            private static class Native
            {
                private const string DllName = "Advapi32.dll";

                [DllImport(DllName)]
                public static extern int RegCloseKey(IntPtr hKey);

                [DllImport(DllName, EntryPoint = "RegGetValueW", CharSet = CharSet.Unicode, SetLastError = true)]
                public static extern int RegGetValue(
                    UIntPtr hkey,
                    string lpSubKey,
                    string lpValue,
                    uint dwFlags,
                    out uint pdwType,
                    ref uint pvData,
                    ref uint pcbData);

                [DllImport(DllName)]
                public static extern int RegNotifyChangeKeyValue(
                    IntPtr hKey,
                    bool watchSubtree,
                    uint notifyFilter,
                    IntPtr hEvent,
                    bool asynchronous);

                [DllImport(DllName)]
                public static extern int RegOpenKeyEx(
                    UIntPtr hKey,
                    string lpSubKey,
                    uint ulOptions,
                    int samDesired,
                    out IntPtr phkResult);
            }
        }
    }
}
