/*
 * Packs a string into compact text and back. Encode takes the string's UTF-16 bytes
 * (Encoding.Unicode), compresses them with raw Deflate and writes Base64, and Decode reverses
 * those steps. Decode therefore accepts only text produced that way, and input that is not valid
 * Base64 throws FormatException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace LORVIVIO.TechArt.Utilities
{
    public static class Base64Utilities
    {
        public static String Decode(string compressedBase64String)
        {
            byte[] inputByteArray = Convert.FromBase64String(compressedBase64String);
            /// #note We use a list as we can't be sure of how many bytes will be returned
            ///     from the uncompressed stream.
            List<byte> outputByteArray = new List<byte>();
            using (var stream = new MemoryStream(inputByteArray))
            {
                using (var deflateStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    // Reads 100-byte chunks until Read returns 0, which marks the end of the
                    // decompressed data. Only the bytes actually read in each chunk are kept.
                    byte[] bytesRead = new byte[100];
                    while (true)
                    {
                        int streamReadCount = deflateStream.Read(bytesRead, 0, 100);
                        if (streamReadCount == 0)
                        {
                            break;
                        }

                        outputByteArray.AddRange(bytesRead.Take(streamReadCount).ToArray());
                    }
                }
            }

            return Encoding.Unicode.GetString(outputByteArray.ToArray());
        }

        public static string Encode(string stringToCompress)
        {
            byte[] rawString = Encoding.Unicode.GetBytes(stringToCompress.ToCharArray());
            using (var outputStream = new MemoryStream())
            {
                // The Deflate stream is closed before ToArray so that its final compressed block
                // is written. MemoryStream.ToArray still works after the stream is closed.
                using (var deflateStream = new DeflateStream(outputStream, CompressionMode.Compress))
                {
                    deflateStream.Write(rawString, 0, rawString.Length);
                }
                outputStream.Flush();
                return (Convert.ToBase64String(outputStream.ToArray(), Base64FormattingOptions.None));
            }
        }
    }
}
