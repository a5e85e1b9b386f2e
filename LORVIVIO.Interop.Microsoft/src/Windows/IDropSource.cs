/*
 * COM drag source interface, identified by its fixed IID. PreserveSig makes both methods return
 * the raw HRESULT instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    [ComImport, Guid("00000121-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDropSource
    {
        [PreserveSig]
        int QueryContinueDrag(int escapePressed, UInt32 keyState);

        [PreserveSig]
        int GiveFeedback(UInt32 effect);
    }
}
