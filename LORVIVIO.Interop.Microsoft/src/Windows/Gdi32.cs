/*
 * Declares gdi32.dll functions for making rectangular regions and solid brushes, freeing them, and
 * reading device capabilities such as logical DPI.
 */
using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// gdi32.dll imports.
    /// </summary>
    public static class Gdi32
    {
        #region DllImport
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateRectRgn(int left, int top, int right, int bottom);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateRectRgnIndirect([In] ref RECT rect);

        /// <summary>
        /// The colour is a COLORREF, laid out as 0x00BBGGRR.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateSolidBrush(int colour);

        /// <summary>
        /// Frees a region or brush that the create functions above return; each such handle needs
        /// one call unless ownership passes to the system.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr gdiObject);

        /// <summary>
        /// With LogicalPixelsX or LogicalPixelsY, returns the device context's dots per inch.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, DeviceCapability index);
        #endregion // DllImport
    } // LORVIVIO.Interop.Microsoft.Windows.Gdi32 {Class}
} // LORVIVIO.Interop.Microsoft.Windows {Namespace}
