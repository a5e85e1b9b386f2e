/*
 * Computes MD5 digests of files or streams, compares digests and formats them as hex. The file
 * overload opens the file read-only and hands its stream to the stream overload, which hashes from
 * the current position to the end and then seeks back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LORVIVIO.Base.IO
{
    public static class FileMD5
    {
        #region Constants
        public static byte[] Empty = new byte[16];
        #endregion

        #region Methods
        public static byte[] ComputeMD5(String filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                return ComputeMD5(fs);
            }
        }

        public static byte[] ComputeMD5(Stream stream)
        {
            // The position is saved so the caller's stream is left where it started; Position and
            // Seek need a seekable stream.
            long oldPosition = stream.Position;

            MD5Cng provider = new MD5Cng();
            byte[] md5 = provider.ComputeHash(stream);
            stream.Seek(oldPosition, SeekOrigin.Begin);
            return md5;
        }

        public static bool Equal(byte[] a, byte[] b)
        {
            // Equal only if lengths match and every byte matches in order.
            return ((IEnumerable<byte>)a).SequenceEqual((IEnumerable<byte>)b);
        }

        public static String Format(byte[] md5)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < md5.Length; i++)
            {
                // "x2" gives two lowercase hex digits per byte, e.g. 0x0A becomes "0a", so a
                // 16-byte digest yields 32 characters.
                sb.Append(md5[i].ToString("x2"));
            }
            return sb.ToString();
        }
        #endregion
    }
} // LORVIVIO.Base.IO namespace
