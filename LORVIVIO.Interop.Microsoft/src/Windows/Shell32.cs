using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    public static class Shell32
    {
        #region DllImport
        /// <summary>
        /// The pointer returned must be released with LocalFree by the caller.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true)]
        private static extern IntPtr CommandLineToArgvW(
            [MarshalAs(UnmanagedType.LPWStr)] String cmdLine,
            out int numArgs
        );

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName(
            [In][MarshalAs(UnmanagedType.LPWStr)] String path,
            [In] IntPtr bindContext,
            [In][MarshalAs(UnmanagedType.LPStruct)] Guid shellItem,
            [Out][MarshalAs(UnmanagedType.Interface, 
                IidParameterIndex = 2)] out IShellItem item
        );

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern bool Shell_NotifyIcon(UInt32 dwMessage,
            [In] ref NOTIFYICONDATA pnid);

        /// <summary>
        /// Creates a standard OLE enumerator for an array of FORMATETC. The standard OLE enumerator is an object that implements the IEnumFORMATETC interface. 
        /// </summary>
        [DllImport("Shell32.dll")]
        public static extern int SHCreateStdEnumFmtEtc(uint cfmt,
                                                            FORMATETC[] afmt,
                                                            out IEnumFORMATETC ppenumFormatEtc);

        /// <summary>
        /// Locates a notification icon by window handle and icon ID, not by icon data.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.None, ExactSpelling = false, SetLastError = true)]
        private static extern int Shell_NotifyIconGetRect(
            [In] ref NOTIFYICONIDENTIFIER identifier, 
            out RECT iconLocation
        );

        /// <summary>
        /// Sends an appbar message to the system.
        /// </summary>
        /// <param name="dwMessage">Appbar message value to send.</param>
        /// <param name="data">Pointer to an APPBARDATA structure that
        /// contains appbar-specific information. The value of
        /// dwMessage determines the content of the APPBARDATA
        /// structure.</param>
        /// <returns>Varies on the message send to the system.</returns>
        [DllImport("shell32.dll")]
        public static extern UInt32 SHAppBarMessage(UInt32 dwMessage, ref APPBARDATA data);

        /// <summary>
        /// Imported by ordinal, so the entry point name is not used; the interface is returned
        /// through ppv for the IID in riid.
        /// </summary>
        [DllImport("shell32.dll", ExactSpelling = false, EntryPoint = "#727")]
        public static extern int SHGetImageList(int iImageList, ref Guid riid, ref IImageList ppv);
        #endregion // DllImport

        #region Public Methods
        /// <summary>
        /// Splits a command line (as retrieved from Environment.CommandLine) into
        /// a valid string array for use in the application entry point.
        /// </summary>
        public static String[] CommandLineToArgs(String cmdLine)
        {
            IntPtr ptrToSplitArgs = IntPtr.Zero;
            try
            {
                int numberOfArgs = 0;
                ptrToSplitArgs = CommandLineToArgvW(cmdLine, out numberOfArgs);
                // A null result means parsing failed; Win32Exception picks up the last error,
                // which SetLastError on the import preserves.
                if (ptrToSplitArgs == IntPtr.Zero)
                {
                    throw new ArgumentException("Unable to parse argument.",
                        new Win32Exception());
                }

                // Make sure the memory ptrToSplitArgs to is freed, even upon failure.
                String[] splitArgs = new String[numberOfArgs];

                // Walk the values in ptrToSplitArgs and copy their memory location into  
                // splitArgs.
                for (int i = 0; i < numberOfArgs; i++)
                {
                    // The native result is an array of pointers to Unicode strings, so entry i
                    // sits i pointer-widths in: on 64-bit, entry 2 is at byte offset 16.
                    int offset = i * Marshal.SizeOf(typeof(IntPtr));
                    IntPtr arg = Marshal.ReadIntPtr(ptrToSplitArgs, offset);

                    // Strings are copied into managed memory here, which is why freeing the native
                    // block in finally cannot leave dangling references.
                    splitArgs[i] = Marshal.PtrToStringUni(arg);
                }
                return splitArgs;
            }
            finally
            {
                // Runs on every exit path, including when CommandLineToArgvW returned null;
                // LocalFree on a zero pointer is a no-op that also returns zero, so the assert
                // holds there too.
                IntPtr freeResult = Kernel32.LocalFree(ptrToSplitArgs);
                Debug.Assert(freeResult.Equals(IntPtr.Zero),
                    "Failed to deallocate cmdLine string array.");
            }
        }

        /// <summary>
        /// Creates a new IShellItem instance from a specific folder.
        /// </summary>
        public static IShellItem CreateShellItemFolder(String path)
        {
            IShellItem item = null;
            // The IID is passed as IidParameterIndex 2, so the returned object is marshaled as
            // this interface.
            Guid iid = new Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE"); // IShellItem.
            // PreserveSig is false, so a failing HRESULT is thrown as an exception and item is
            // never returned as null from a failed call.
            SHCreateItemFromParsingName(path, IntPtr.Zero, iid, out item);
            return (item);
        }

        public static bool NotifyIcon(NotifyIconMessage message, ref NOTIFYICONDATA data)
        {
            return Shell_NotifyIcon((uint)message, ref data);
        }

        public static bool NotifyIcon_SetVersion(ref NOTIFYICONDATA data)
        {
            // Tries version 4 first, then 3, then 0, taking the first the shell accepts; the value
            // left in data tells the caller which one succeeded.
            data.VersionOrTimeout = 4;
            bool result = NotifyIcon(NotifyIconMessage.SetVersion, ref data);
            
            if (!result)
            {
                data.VersionOrTimeout = 3;
                result = NotifyIcon(NotifyIconMessage.SetVersion, ref data);
            }

            if (!result)
            {
                data.VersionOrTimeout = 0;
                result = NotifyIcon(NotifyIconMessage.SetVersion, ref data);
            }

            // Only reached when all three versions were refused, so a true return always means
            // some version was set.
            if (!result)
                throw new NotSupportedException("Failed to set notify icon version.");

            return (result);
        }

        /// <exception cref="Win32Exception">
        /// When the native method call fails with a Win32 error code.
        /// </exception>
        /// <remarks>
        /// SAL Requirements
        /// 1) Call the Shell_NotifyIcon function with NIM_ADD
        /// 2) Call the Shell_NotifyIcon function with NIM_SETVERSION
        /// 3) Server should use the system provided owner-drawn window instead of its own 
        /// popups. For more information, see KB Article: 2219096.
        /// 4) The owner needs to implement WM_MOUSEFIRST < WM_MOUSELAST message range mouse 
        /// interactions including mouse down and mouse move. As pen down is the default 
        /// mapping for left click. The Hypertension automation testing for SAL requires Pen 
        /// Move ME_PRIMARY_BUTTON to determine whether the position of taskbar icon is visible 
        /// or not.
        /// 5) The owner needs to implement WM_KEYFIRST < WM_KEYLAST keyboard interactions 
        /// including at least one key up, in particular VK_RETURN. It could be the default 
        /// no-op handling or a specific server implementation. This is used to trigger 
        /// keyboard double-click supporting.
        /// 
        /// 6) Call the Shell_NotifyIcon function with NIM_DELETE
        /// </remarks>
        public static RECT GetNotifyIconRect(IntPtr windowHandle, uint taskbarIconId)
        {
            RECT result = new RECT();
            NOTIFYICONIDENTIFIER locateIcon = new NOTIFYICONIDENTIFIER();
            // The shell checks cbSize, so it must be the marshaled size of the structure, not a
            // managed size.
            locateIcon.cbSize = (uint)Marshal.SizeOf(locateIcon.GetType());
            locateIcon.hWnd = windowHandle;
            locateIcon.uID = taskbarIconId;
            // Returns an HRESULT rather than throwing; zero is success and any other value is
            // turned into an exception below, so result is only returned when filled in.
            int retValue = Shell_NotifyIconGetRect(ref locateIcon, out result);

            // If the method fails it will return an error code.  E_FAIL will be returned if 
            // the notify icon is hidden.
            if (retValue == unchecked((int)0x80004005))
            {
                // Vista change the error return code when all the notification area icons are 
                // hidden to value E_FAIL.
                throw new Win32Exception(retValue,
                    @"Failed to get icon position.");
            }
            else if (retValue != 0)
            {
                // Win32 error code.
                throw new Win32Exception(retValue);
            }

            return (result);
        }
        #endregion // Public Methods
    } // LORVIVIO.Interop.Microsoft.Windows.Shell32 {Class}
} // LORVIVIO.Interop.Microsoft.Windows {Namespace}
