using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// The shell's item interface (a file or folder), as made by SHCreateItemFromParsingName and
    /// handed to the file dialogs. The GUID must match the native interface.
    /// </summary>
    [ComImport, Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellItem
    {
    } // IShellItem

    /// <summary>
    /// The shell's image list interface, as returned by SHGetImageList. The GUID must match the
    /// native interface.
    /// </summary>
    [ComImport, Guid("46EB5926-582E-4017-9FDF-E8998DAA0950"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImageList
    {
    } // IImageList
} // LORVIVIO.Interop.Microsoft.Windows namespace
