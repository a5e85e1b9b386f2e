/*
 * Bit flags for parsing; combine values with bitwise OR, None meaning no flag set.
 */
namespace LORVIVIO.Base.OS
{
    using System;

    [Flags]
    internal enum ParseFlags
    {
        None = 0x00,
        ThrowOnError = 0x01,
        FromResponseFile = 0x02
    }

} // LORVIVIO.Base.OS namespace
