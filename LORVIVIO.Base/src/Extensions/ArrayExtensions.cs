using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace LORVIVIO.Base.Extensions
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Returns the hex representation of the byte array.
        /// </summary>
        /// <returns></returns>        
        public static string ToHex(this byte[] byteArray)
        {
            // A null array yields an empty string rather than throwing.
            if (byteArray == null)
            {
                return string.Empty;
            }
            // Two lowercase hex characters per byte, e.g. { 0x0A, 0xFF } gives "0aff".
            return string.Join(string.Empty, byteArray.Select(x => x.ToString("x2")));
        }

        public static bool FastEquals(this byte[] firstArray, byte[] secondArray)
        {
            // Two null arrays compare unequal here, and so does a null against a non-null array.
            return
                firstArray != null &&
                secondArray != null &&
                firstArray.Length == secondArray.Length &&
                memcmp(firstArray, secondArray, firstArray.Length) == 0;
        }

        /// <summary>
        /// Uses the native C runtime memcmp, so this only runs where msvcrt.dll can be loaded.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int memcmp(byte[] b1, byte[] b2, long count);

        /// <summary>
        /// Turns an ienumerable collection into chunks.  Returns chunks of chunkMaxSize.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="chunkMaxSize"></param>
        /// <returns></returns>
        public static IEnumerable<T[]> AsChunks<T>(this T[] source, int chunkMaxSize)
        {
            // A chunkMaxSize of zero throws DivideByZeroException.
            int numberOfChunks = source.Length / chunkMaxSize;
            int remainder = source.Length % chunkMaxSize;

            // One extra slot leaves room for the remainder chunk, e.g. 10 items in chunks of 4
            // gives 2 full chunks plus one chunk of 2.
            List<T[]> chunks = new List<T[]>(numberOfChunks+1);

            int arrayOffset = 0;
            // Fill the chunks up to their max size
            for (int i = 0; i < numberOfChunks; ++i)
            {
                chunks.Add(new ArraySegment<T>(source, arrayOffset, chunkMaxSize).ToArray());
                arrayOffset+= chunkMaxSize;
            }

            // If their was some remainder add an extra chunk for it
            if (remainder > 0)
            {
                // Every chunk is a copy, so changing a chunk does not change the source array.
                chunks.Add(new ArraySegment<T>(source, arrayOffset, remainder).ToArray());
            }

            // The chunks are built eagerly; an empty source gives an empty sequence.
            return chunks;
        }
    }
}
