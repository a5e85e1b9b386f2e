using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LORVIVIO.TechArt.Utilities;

namespace LORVIVIO.TechArt
{
    /// <summary>
    /// Wraps exactly 16 bytes and compares by content, so it can act as a dictionary key.
    /// </summary>
    public sealed class Hash128
    {
        public byte[] Bytes { get; }

        public Hash128(byte[] bytes)
        {
            if (bytes.Length != 16)
                throw new NotSupportedException("128 Bit hash can only take 16 bytes.");

            // The array is kept by reference; changing it afterwards changes equality and the hash
            // code.
            Bytes = bytes;
        }

        /// <summary>
        /// Checks if the hash is the same as another object.
        /// </summary>
        /// <param name="obj">The hash to compare too.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (!(obj is Hash128 other))
                return false;
            return Equals(other);
        }

        /// <summary>
        /// Override GetHashCode to allow for quick comparison.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Joining the byte values as text gives a content-based hash, so equal bytes give
            // equal codes.
            return Bytes == null
                ? 0
                : String.Join("-", Bytes).GetHashCode();
        }

        public static Hash128 Compute(String input, Encoding encoding = null)
        {
            if (encoding == null)
                encoding = Encoding.UTF32;

            return Compute(encoding.GetBytes(input));
        }

        public static Hash128 Compute(byte[] input)
        {
            return (new Hash128(MD5HashController.Hash(input)));
        }

        public Guid ToGuid()
        {
            // Guid takes 16 bytes, which the constructor guarantees.
            return (new Guid(Bytes));
        }

        /// <summary>
        /// Protected function that will allow us to check if the hash is the same as another.
        /// </summary>
        /// <param name="other">The other hash to compare too.</param>
        protected bool Equals(Hash128 other)
        {
            if (ReferenceEquals(this, other))
                return true;

            if (other == null)
                return false;

            return Bytes
                .SequenceEqual(other.Bytes);
        }

        public static bool operator ==(Hash128 left, Hash128 right)
        {
            // Object.Equals handles nulls and then calls the overridden Equals, so two nulls
            // compare equal.
            return Equals(left, right);
        }

        public static bool operator !=(Hash128 left, Hash128 right)
        {
            return !Equals(left, right);
        }

        #region Private Members

        private static HashController MD5HashController { get; } = new HashController(MD5.Create);

        #endregion
    }
}
