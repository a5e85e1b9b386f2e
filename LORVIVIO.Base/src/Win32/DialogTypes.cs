/*
 * Sequential-layout structs and a hook delegate for Win32 interop; field order and types must keep
 * matching the native layouts they mirror.
 */
using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.Base.Win32
{
    /// <summary>
    /// Hook procedure.
    /// </summary>
    public delegate IntPtr CCHookProc(IntPtr hWnd, UInt16 msg, Int32 wParam, Int32 lParam);

    [StructLayout(LayoutKind.Sequential)]
    public struct ChooseColor
    {
        /// <summary>
        /// Win32 reads this as the struct's byte size, typically from Marshal.SizeOf.
        /// </summary>
        public int lStructSize;
        public IntPtr hwndOwner;
        public IntPtr hInstance;
        public int rgbResult;
        public IntPtr lpCustColors;
        public int Flags;
        public IntPtr lCustData;
        /// <summary>
        /// Marshaled as a function pointer, so keep the delegate referenced while native code may
        /// call it.
        /// </summary>
        public CCHookProc lpfnHook;
        public IntPtr lpTemplateName;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
