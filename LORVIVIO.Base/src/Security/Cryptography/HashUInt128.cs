using System;

namespace LORVIVIO.Base.Security.Cryptography
{
    /// <summary>
    /// 128-bit value made of two 64-bit halves, used as CityHash seed and result.
    /// </summary>
    public struct HashUInt128
    {
        #region Properties
        /// <summary>
        /// Low 64 bits.
        /// </summary>
        public ulong Low { get; }

        /// <summary>
        /// High 64 bits.
        /// </summary>
        public ulong High { get; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public HashUInt128(ulong low, ulong high)
        {
            this.Low = low;
            this.High = high;
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// The 16 bytes of the value: the low half then the high half, each little-endian.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] bytes = new byte[16];
            BitConverter.GetBytes(this.Low).CopyTo(bytes, 0);
            BitConverter.GetBytes(this.High).CopyTo(bytes, 8);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes, 0, 8);
                Array.Reverse(bytes, 8, 8);
            }
            return bytes;
        }
        #endregion // Methods
    }

} // LORVIVIO.Base.Security.Cryptography namespace
