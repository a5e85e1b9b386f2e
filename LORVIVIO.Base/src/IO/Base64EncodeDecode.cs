using System;
using System.IO;
using System.Security.Cryptography;

namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// Base64 encoding of streams, read a buffer at a time.
    /// </summary>
    public static class Base64EncodeDecode
    {
        #region Static Methods
        /// <summary>
        /// Reads the stream from its current position to its end and returns its Base64 text as
        /// ASCII bytes.
        /// </summary>
        /// <param name="stream">Stream to encode.</param>
        /// <param name="bufferSize">Number of bytes read at a time.</param>
        public static byte[] Encode(Stream stream, int bufferSize)
        {
            if (null == stream)
                throw (new ArgumentNullException("stream"));
            if (bufferSize <= 0)
                throw (new ArgumentOutOfRangeException("bufferSize"));

            using (MemoryStream encoded = new MemoryStream())
            {
                using (ToBase64Transform transform = new ToBase64Transform())
                using (CryptoStream base64 = new CryptoStream(encoded, transform, CryptoStreamMode.Write))
                {
                    byte[] buffer = new byte[bufferSize];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        base64.Write(buffer, 0, read);
                    base64.FlushFinalBlock();
                    return (encoded.ToArray());
                }
            }
        }
        #endregion // Static Methods
    }

} // LORVIVIO.Base.IO namespace
