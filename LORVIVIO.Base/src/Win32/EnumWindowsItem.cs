using System;

namespace LORVIVIO.Base.Win32
{
    /// <summary>
    /// A window found by <see cref="EnumWindows"/>.
    /// </summary>
    public class EnumWindowsItem
    {
        /// <summary>
        /// Handle of the window.
        /// </summary>
        public IntPtr Handle
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public EnumWindowsItem(IntPtr hWnd)
        {
            this.Handle = hWnd;
        }
    }
}
