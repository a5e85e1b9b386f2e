/*
 * Pads the little-endian bytes from BigInteger.ToByteArray with trailing zero bytes up to a
 * minimum length; a longer result is returned as is.
 */
using System;
using System.Numerics;

namespace LORVIVIO.Base.Extensions
{
    public static class BigIntegerExtensions
    {
        public static byte[] ToByteArray(this System.Numerics.BigInteger bi, int minimumPadToBytes)
        {
            byte[] bytes = bi.ToByteArray();

            // Equal lengths also take this branch, so 2 bytes with a minimum of 2 come back as a
            // new 2-byte copy.
            if (minimumPadToBytes >= bytes.Length)
            {
                byte[] paddedBytes = new byte[minimumPadToBytes];                
                Array.Copy(bytes, 0, paddedBytes, 0, bytes.Length);                
                return paddedBytes;
            }
            else
            {
                return bytes;
            }
        }
    }
}
