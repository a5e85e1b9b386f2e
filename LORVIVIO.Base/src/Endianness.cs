using System;

namespace LORVIVIO.Base
{

    /// <summary>
    /// Enum representing possible endiannesss.
    /// </summary>
    public enum Endianness
    {
        /// <summary>
        /// First member, so default(Endianness) is LittleEndian.
        /// </summary>
        LittleEndian,
        BigEndian
    }
    
} // LORVIVIO.Base namespace
