using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Bits mark which descriptor fields are valid; a field whose bit is clear must be ignored.
    /// </summary>
    [Flags]
    public enum FileDescriptorFlags : uint
    {
        CLSID = 0x00000001,  // clsid Is Valid
        SIZEPOINT = 0x00000002,  // sizel And pointl Are Valid
        ATTRIBUTES = 0x00000004,  // dwFileAttributes Is Valid
        CREATETIME = 0x00000008,  // ftCreationTime Is Valid
        ACCESSTIME = 0x00000010,  // ftLastAccessTime Is Valid
        WRITESTIME = 0x00000020,  // ftLastWriteTime Is Valid
        FILESIZE = 0x00000040,  // nFileSizeHigh And nFileSizeLow Are Valid
        PROGRESSUI = 0x00004000,  // Show Progress UI w/Drag Drop
        LINKUI = 0x00008000,  // Show "Make Link" UI w/Drag Drop
        /// <summary>
        /// Top bit; the enum is uint so this value fits without overflow.
        /// </summary>
        UNICODE = 0x80000000

    }
}
