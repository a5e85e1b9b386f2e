using System.Security.Cryptography;

namespace LORVIVIO.TechArt.Interfaces
{
    /// <summary>
    /// Interface that adds a method for providing a 128-bit hash-code.
    /// </summary>
    public interface IHashable128Bit
    {
        /// <summary>
        /// Gets a 128-bit hash for this instance.
        /// </summary>
        /// <returns>Hash that identifies this instance.</returns>
        Hash128 GetHashCode128Bit(int blockSize = 1024*512);
    }
}
