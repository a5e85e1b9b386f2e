using System;
using System.Runtime.InteropServices;
using System.Security;

namespace LORVIVIO.TechArt.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="SecureString"/>.
    /// </summary>
    public static class SecureStringExtensions
    {
        /// <summary>
        /// The plain text held by the secure string; null for a null string.
        /// </summary>
        public static String Extract(this SecureString secureString)
        {
            if (secureString == null)
            {
                return null;
            }

            IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
