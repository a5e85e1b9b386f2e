/*
 * Computes an MD5 digest of a file on disk, picking the method from its Perforce base file type.
 * Text, Unicode and UTF16 files are read in 4096-byte blocks, and each CR LF byte pair is reduced
 * to LF before hashing. All other types are hashed over their raw bytes. The one method keeps no
 * state and creates and disposes its own stream and hash object on each call.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Perforce.P4;

namespace LORVIVIO.Interop.Perforce.Commands
{
    public static class FileDigest
    {
        #region Static Members

        /// <summary>
        /// Get a digest value for a specific filename and its type on disk.
        /// </summary>
        public static byte[] GetFileHash(String file, BaseFileType fileType)
        {
            byte[] hash;
            // Both Unicode types go through the text path, with a leading byte order mark skipped.
            bool isU = fileType == BaseFileType.Unicode ||
                fileType == BaseFileType.UTF16;

            if (fileType == BaseFileType.Text || isU)
            {
                // For text-files we have to ensure that carriage returns are 
                // not counted, to match the stored depot digest value.
                byte[] crlf = Encoding.UTF8.GetBytes(new char[] { '\r', '\n' });

                // 2. Calculate digest manually on the local file.
                FileInfo fi = new FileInfo(file);
                using (MD5 md5 = MD5.Create())
                {
                    using (FileStream fs = fi.OpenRead())
                    {
                        // Holds the bytes that are actually hashed. Sizing it to the file length
                        // is enough because bytes are only ever dropped, never added.
                        byte[] inputBytes = new byte[fs.Length];
                        byte[] b = new byte[4096];

                        int inputBytesWritten = 0;
                        int read;

                        if (isU)
                        {
                            // For UTF16 two bytes are read and checked against FF FE or FE FF. For
                            // Unicode three bytes are read past without any check.
                            int n = fileType == BaseFileType.UTF16 ? 2 : 3;
                            fs.Read(b, 0, n);
                            if (n == 2 && !((b[0] == 0xFF && b[1] == 0xFE) || (b[0] == 0xFE && b[1] == 0xFF)))
                                fs.Seek(0, SeekOrigin.Begin);
                        }

                        while ((read = fs.Read(b, 0, b.Length)) > 0)
                        {
                            int j = 0;
                            for (int i = 0; i < read; ++i)
                            {
                                // A byte is copied unless it is CR followed by LF. In "a\r\nb" the
                                // CR is skipped and the LF is copied on the next pass, giving
                                // "a\nb".
                                if (b[i] != crlf[0] || (i + 1 < read && b[i + 1] != crlf[1]))
                                {
                                    inputBytes[inputBytesWritten + j++] = b[i];
                                    continue;
                                }

                                // A CR that ends the block cannot be checked against the next byte
                                // in the buffer, so one more byte is read from the stream to
                                // decide.
                                if (i + 1 >= read)
                                {
                                    byte[] r = new byte[1];
                                    if (fs.Read(r, 0, 1) > 0 && r[0] == crlf[1])
                                    {
                                        inputBytes[inputBytesWritten + j++] = r[0];
                                        continue;
                                    }

                                    inputBytes[inputBytesWritten + j++] = b[i];
                                }
                            }

                            // TransformBlock returns j, the number of bytes hashed from this
                            // block, so inputBytesWritten moves past exactly what was just
                            // written.
                            inputBytesWritten += md5.TransformBlock(inputBytes, inputBytesWritten, j, null, 0);
                            b = new byte[4096];
                        }

                        // A zero-length final block completes the digest; md5.Hash is only valid
                        // after this call.
                        md5.TransformFinalBlock(inputBytes, 0, 0);
                        hash = md5.Hash;
                    }
                }
            }
            else
            {
                // Read digest from file.
                using (MD5 md5 = MD5.Create())
                {
                    using (FileStream fs = File.OpenRead(file))
                    {
                        // Non-text types are hashed over the file's bytes as they are, line
                        // endings included.
                        hash = md5.ComputeHash(fs);
                    }
                }
            }

            return hash;
        }
        #endregion // Static Members
    }

} // LORVIVIO.Interop.Perforce.Commands namespace
