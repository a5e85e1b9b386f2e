/*
 * Two byte-order values; LittleEndian is 0 and the default.
 */
using LORVIVIO.Platform.Attributes;

namespace LORVIVIO.Platform
{
    public enum Endianness
    {
        LittleEndian,
        BigEndian,
    } // Endianness
} // LORVIVIO.Platform namespace
