/*
 * Bit flags for file open and save dialog options. Each member sets a single bit, and members are
 * combined with bitwise OR into one unsigned value.
 */
using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    [Flags]
    public enum FileOpenDialogOptionFlags : uint
    {
        /// <summary>
        /// Asks before an existing file is overwritten on save.
        /// </summary>
        OVERWRITEPROMPT = 0x00000002,
        STRICTFILETYPES = 0x00000004,
        NOCHANGEDIR = 0x00000008,
        /// <summary>
        /// Lets the dialog pick folders instead of files.
        /// </summary>
        PICKFOLDERS = 0x00000020,
        /// <summary>
        /// Ensure that items returned are filesystem items.
        /// </summary>
        FORCEFILESYSTEM = 0x00000040,
        /// <summary>
        /// Allow choosing items that have no storage.
        /// </summary>
        ALLNONSTORAGEITEMS = 0x00000080,
        NOVALIDATE = 0x00000100,
        /// <summary>
        /// Lets several items be chosen at once.
        /// </summary>
        ALLOWMULTISELECT = 0x00000200,
        PATHMUSTEXIST = 0x00000800,
        FILEMUSTEXIST = 0x00001000,
        CREATEPROMPT = 0x00002000,
        SHAREAWARE = 0x00004000,
        NOREADONLYRETURN = 0x00008000,
        NOTESTFILECREATE = 0x00010000,
        HIDEMRUPLACES = 0x00020000,
        HIDEPINNEDPLACES = 0x00040000,
        NODEREFERENCELINKS = 0x00100000,
        DONTADDTORECENT = 0x02000000,
        FORCESHOWHIDDEN = 0x10000000,
        DEFAULTNOMINIMODE = 0x20000000,
        FORCEPREVIEWPANEON = 0x40000000
    }
}
