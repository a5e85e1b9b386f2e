/*
 * Saves one password per Windows user account to a file under local application data. The password
 * is encrypted with ProtectedData in CurrentUser scope plus a fixed entropy value, and it is read
 * back into a read-only SecureString. StorePassword overwrites the file, RetrievePassword returns
 * null when the file is missing or won't decrypt, and ClearPassword deletes the file. All three
 * rebuild the same path on each call.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace LORVIVIO.TechArt.Interop.Microsoft.Utilities
{
    /// <summary>
    /// Keeps the current user's password between sessions, encrypted for this user account only
    /// (data protection, current-user scope) in the user's local application data.
    /// </summary>
    public static class CurrentUserUtilities
    {
        /// <summary>
        /// Protect and Unprotect must both receive these same bytes. Data protected with other
        /// entropy fails to decrypt, and RetrievePassword then returns null.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("LORVIVIO.TechArt.CurrentUser");

        private static String PasswordFilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LORVIVIO", "TechArt", "user.dat");
            }
        }

        /// <summary>
        /// The stored password, or null when none is stored or it can't be decrypted.
        /// </summary>
        public static SecureString RetrievePassword()
        {
            if (!File.Exists(PasswordFilePath))
            {
                return null;
            }
            try
            {
                // Only decryption failures are caught below; errors while reading the file still
                // propagate to the caller.
                byte[] plain = ProtectedData.Unprotect(File.ReadAllBytes(PasswordFilePath), Entropy, DataProtectionScope.CurrentUser);
                SecureString password = new SecureString();
                foreach (char c in Encoding.UTF8.GetString(plain))
                {
                    password.AppendChar(c);
                }
                // Wipes the decrypted bytes once their characters have been copied into the
                // SecureString.
                Array.Clear(plain, 0, plain.Length);
                // Made read-only so that a caller can't append to the retrieved password.
                password.MakeReadOnly();
                return password;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        public static void StorePassword(SecureString password)
        {
            // Copies the password into an unmanaged UTF-16 buffer, which the finally block zeroes
            // and frees.
            IntPtr buffer = Marshal.SecureStringToGlobalAllocUnicode(password);
            byte[] plain = null;
            try
            {
                plain = Encoding.UTF8.GetBytes(Marshal.PtrToStringUni(buffer));
                byte[] encrypted = ProtectedData.Protect(plain, Entropy, DataProtectionScope.CurrentUser);
                // Creates the folder on first use; CreateDirectory does nothing when the folder
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(PasswordFilePath));
                // Replaces any password stored earlier.
                File.WriteAllBytes(PasswordFilePath, encrypted);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(buffer);
                if (plain != null)
                {
                    Array.Clear(plain, 0, plain.Length);
                }
            }
        }

        public static void ClearPassword()
        {
            if (File.Exists(PasswordFilePath))
            {
                File.Delete(PasswordFilePath);
            }
        }
    }
}
