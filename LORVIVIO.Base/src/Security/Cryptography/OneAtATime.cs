using System;
using System.Text;

namespace LORVIVIO.Base.Security.Cryptography
{

    /// <summary>
    /// Bob Jenkins' one-at-a-time hash of a string's UTF-8 bytes.
    /// </summary>
    public static class OneAtATime
    {
        #region Static Methods
        /// <summary>
        /// 32-bit one-at-a-time hash of the string (case-sensitive).
        /// </summary>
        public static uint ComputeHash(String value)
        {
            if (null == value)
                throw (new ArgumentNullException("value"));

            uint hash = 0;
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                hash += b;
                hash += (hash << 10);
                hash ^= (hash >> 6);
            }
            hash += (hash << 3);
            hash ^= (hash >> 11);
            hash += (hash << 15);
            return (hash);
        }
        #endregion // Static Methods
    }

} // LORVIVIO.Base.Security.Cryptography namespace
