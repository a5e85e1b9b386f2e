using System;

namespace LORVIVIO.Platform.Conversion
{
    /// <summary>
    /// Writes primitive values into byte arrays in a chosen byte order, whatever the byte order of
    /// the machine running the code. Used by <see cref="LORVIVIO.Platform.IO.EndianBinaryWriter"/>.
    /// </summary>
    public class EndianBitConverter
    {
        /// <summary>
        /// Creates a converter that writes in the given byte order.
        /// </summary>
        /// <param name="endianness">Byte order of the written data.</param>
        public EndianBitConverter(Endianness endianness)
        {
            this.Endianness = endianness;
        }

        /// <summary>
        /// Byte order of the written data.
        /// </summary>
        public Endianness Endianness { get; private set; }

        #region CopyBytes
        /// <summary>
        /// Copies a boolean as one byte (1 for true, 0 for false).
        /// </summary>
        public void CopyBytes(bool value, byte[] buffer, int index)
        {
            CopyBytesImpl(value ? 1 : 0, 1, buffer, index);
        }

        /// <summary>
        /// Copies a decimal as 16 bytes: the four 32-bit parts of <see cref="Decimal.GetBits"/>,
        /// each in this converter's byte order.
        /// </summary>
        public void CopyBytes(decimal value, byte[] buffer, int index)
        {
            int[] parts = Decimal.GetBits(value);
            for (int i = 0; i < 4; ++i)
            {
                CopyBytesImpl(parts[i], 4, buffer, index + (i * 4));
            }
        }

        /// <summary>
        /// Copies an eight-byte floating-point value.
        /// </summary>
        public void CopyBytes(double value, byte[] buffer, int index)
        {
            CopyBytesImpl(BitConverter.DoubleToInt64Bits(value), 8, buffer, index);
        }

        /// <summary>
        /// Copies a four-byte floating-point value.
        /// </summary>
        public void CopyBytes(float value, byte[] buffer, int index)
        {
            CopyBytesImpl(BitConverter.ToInt32(BitConverter.GetBytes(value), 0), 4, buffer, index);
        }

        /// <summary>
        /// Copies a four-byte signed integer.
        /// </summary>
        public void CopyBytes(int value, byte[] buffer, int index)
        {
            CopyBytesImpl(value, 4, buffer, index);
        }

        /// <summary>
        /// Copies an eight-byte signed integer.
        /// </summary>
        public void CopyBytes(long value, byte[] buffer, int index)
        {
            CopyBytesImpl(value, 8, buffer, index);
        }

        /// <summary>
        /// Copies a two-byte signed integer.
        /// </summary>
        public void CopyBytes(short value, byte[] buffer, int index)
        {
            CopyBytesImpl(value, 2, buffer, index);
        }

        /// <summary>
        /// Copies a four-byte unsigned integer.
        /// </summary>
        public void CopyBytes(uint value, byte[] buffer, int index)
        {
            CopyBytesImpl(value, 4, buffer, index);
        }

        /// <summary>
        /// Copies an eight-byte unsigned integer.
        /// </summary>
        public void CopyBytes(ulong value, byte[] buffer, int index)
        {
            CopyBytesImpl(unchecked((long)value), 8, buffer, index);
        }

        /// <summary>
        /// Copies a two-byte unsigned integer.
        /// </summary>
        public void CopyBytes(ushort value, byte[] buffer, int index)
        {
            CopyBytesImpl(value, 2, buffer, index);
        }
        #endregion // CopyBytes

        /// <summary>
        /// Copies the low <paramref name="bytes"/> bytes of value into the buffer at index, least
        /// significant byte first for little endian and last for big endian.
        /// </summary>
        private void CopyBytesImpl(long value, int bytes, byte[] buffer, int index)
        {
            for (int i = 0; i < bytes; ++i)
            {
                int position = (this.Endianness == Endianness.LittleEndian) ? index + i : index + bytes - 1 - i;
                buffer[position] = unchecked((byte)(value >> (i * 8)));
            }
        }
    } // LORVIVIO.Platform.Conversion.EndianBitConverter {Class}
} // LORVIVIO.Platform.Conversion {Namespace}
