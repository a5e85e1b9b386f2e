using System;

namespace LORVIVIO.Platform.Conversion
{

    /// <summary>
    /// Detects the byte order of the machine the code is running on and provides integer byte
    /// swaps. Each swap undoes itself when applied twice.
    /// </summary>
    public static class EndianConverter
    {
        /// <summary>
        /// Static constructor - determines the system endianness via the .NET run time environment
        /// </summary>
        /// <see cref="LORVIVIO.Platform.Endianness"/>
        static EndianConverter()
        {
            // Set once when the type is first used; after that the value cannot change.
            CurrentEndianness = BitConverter.IsLittleEndian ? Endianness.LittleEndian : Endianness.BigEndian;
        }


        /// <summary>
        /// Access to system CurrentEndianness for the current system
        /// </summary>
        public static Endianness CurrentEndianness
        {
            get;
            private set;
        }

        /// <summary>
        /// A property, which indicates whether the System is Little Endian or not.
        /// </summary>
        /// <seealso cref="System.BitConverter.IsLittleEndian"/>
        /// <seealso cref="LORVIVIO.Platform.Endianness"/>
        public static bool IsLittleEndian
        {
            get
            {
                return (CurrentEndianness == Endianness.LittleEndian);
            }
        }

        /// <summary>
        /// A property, which indicates whether the System is Big Endian or not.
        /// </summary>
        /// <seealso cref="LORVIVIO.Platform.Endianness"/>
        /// <seealso cref="System.BitConverter.IsLittleEndian"/>
        public static bool IsBigEndian
        {
            get
            {
                return (CurrentEndianness == Endianness.BigEndian);
            }
        }

        /// <summary>
        /// Method that swaps and returns the least and most significant parts of a 16-bit signed integer
        /// </summary>
        /// <param name="v">
        /// The value whose bytes are swapped.
        /// </param>
        /// <returns>The value with its byte order reversed.</returns>
        public static short SwapInt16(short v)
        {
            // The right shift keeps the sign, so the mask drops the copied sign bits. Example:
            // 0x1234 becomes 0x3412, and 0x00FF becomes 0xFF00, which the cast turns negative.
            return (short)(((v & 0x00FF) << 8) | ((v >> 8) & 0x00FF));
        }

        /// <summary>
        /// Method that swaps and returns the least and most significant parts of a 16-bit unsigned integer
        /// </summary>
        public static ushort SwapUInt16(ushort v)
        {
            // Shift binds tighter than &, which binds tighter than |, so this has the same
            // grouping as the signed version. Example: 0xABCD becomes 0xCDAB.
            return (ushort)((v & 0x00FF) << 8 | v >> 8 & 0x00FF);
        }

        /// <summary>
        /// Method that swaps and returns the least and most significant parts of a 32-bit signed integer
        /// </summary>
        public static int SwapInt32(int v)
        {
            // The low half, swapped, becomes the high half. The masks stop negative 16-bit results
            // from spreading sign bits. Example: 0x12345678 becomes 0x78563412.
            return ((SwapInt16((short)v) & 0xFFFF) << 16) | (SwapInt16((short)(v >> 16)) & 0xFFFF);
        }

        /// <summary>
        /// Method that swaps and returns the least and most significant parts of a 32-bit unsigned integer
        /// </summary>
        public static uint SwapUInt32(uint v)
        {
            // Built the same way as SwapInt32, from two 16-bit swaps.
            return (uint)((SwapUInt16((ushort)v) & 0xffff) << 16 | SwapUInt16((ushort)(v >> 16)) & 0xFFFF);
        }

        /// <summary>
        /// Method that swaps and returns the least and most significant parts of a 64-bit signed integer
        /// </summary>
        public static long SwapInt64(long v)
        {
            // Masks with a long literal, so the low half stays free of sign bits before the shift
            // by 32.
            return ((SwapInt32((int)v) & 0xFFFFFFFFL) << 32) | (SwapInt32((int)(v >> 32)) & 0xFFFFFFFFL);
        }

        /// <summary>
        /// Method that swaps and returns the least and most significant parts of a 64-bit unsigned integer
        /// </summary>
        public static ulong SwapUInt64(ulong v)
        {
            // Example: 0x0102030405060708 becomes 0x0807060504030201.
            return ((SwapUInt32((uint)v) & 0xFFFFFFFFUL) << 32) | (SwapUInt32((uint)(v >> 32)) & 0xFFFFFFFFUL);
        }
    }
}
