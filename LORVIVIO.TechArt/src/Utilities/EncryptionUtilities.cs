/*
 * Encrypts and decrypts strings with the Rijndael algorithm, using a key and IV supplied by the
 * caller; decryption must be given the same pair. RijndaelManaged defaults to 128-bit blocks, CBC
 * mode and PKCS7 padding. The IV must therefore be 16 bytes and the key 16, 24 or 32 bytes, or
 * setting them throws CryptographicException. Text passes through StreamWriter and StreamReader,
 * which use UTF-8 by default.
 */
using System.IO;
using System.Security.Cryptography;

namespace LORVIVIO.TechArt.Utilities
{
    /// <summary>
    /// Methods for encrypting and decrypting strings
    /// </summary>
    public static class EncryptionUtilities
    {
        public static string DecryptStringFromBytes(byte[] encryptedBytes, byte[] key, byte[] initialVector)
        {
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = key;
                rijAlg.IV = initialVector;

                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);
                using (MemoryStream msDecrypt = new MemoryStream(encryptedBytes))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }

        public static byte[] EncryptStringToBytes(string stringToEncrypted, byte[] key, byte[] initialVector)
        {
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                // Set my key
                rijAlg.Key = key;
                rijAlg.IV = initialVector;

                ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        // The writer is disposed before ToArray. Closing it closes the
                        // CryptoStream, which writes the final padded block, so the array holds
                        // the complete ciphertext.
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(stringToEncrypted);
                        }
                        return (msEncrypt.ToArray());
                    }
                }
            }
        }
    }

} // LORVIVIO.TechArt namespace
