using System.IO;
using System.Security.Cryptography;

namespace LORVIVIO.Base.Security.Cryptography
{
    /// <summary>
    /// 128-bit non-cryptographic hash built on CityHash128WithSeed; data from all HashCore calls is
    /// collected and hashed as a whole in HashFinal.
    /// </summary>
    public class CityHash128 : HashAlgorithm
    {
        #region Private Data

        private byte[] _hashValue;
        private MemoryStream _buffer;
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Creates an instance of the CityHash128 class.
        /// </summary>
        public CityHash128()
        {
            _hashValue = new byte[16];
            _buffer = new MemoryStream();
        }

        #endregion //Constructor(s)

        /// <summary>
        /// Gets the size, in bits, of the computed hash code.
        /// </summary>
        public override int HashSize
        {
            get { return 16 * 8; }
        }

        /// <summary>
        /// Initializes an implementation of the System::Security::Cryptography::HashAlgorithm class.
        /// </summary>
        public override void Initialize()
        {
            _hashValue = new byte[16];
            _buffer = new MemoryStream();
        }

        /// <summary>
        /// Routes data written to the object into the hash algorithm for computing the hash.
        /// </summary>
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            _buffer.Write(array, ibStart, cbSize);
        }

        /// <summary>
        /// Finalizes the hash computation after the last data is processed by the cryptographic stream object.
        /// </summary>
        protected override byte[] HashFinal()
        {
            byte[] array = _buffer.ToArray();
            int ibStart = 0;
            int cbSize = array.Length;
            // Inputs of 16 bytes or more use their first 16 bytes as the seed and hash only the
            // rest; shorter inputs are hashed whole with fixed seed constants.
            if (cbSize >= 16)
            {
                CityHash128WithSeed crcCalculator = new CityHash128WithSeed(new HashUInt128(CityHashFunc.Fetch64(array, ibStart),
                CityHashFunc.Fetch64(array, ibStart + 8) + 0xc3a5c85c97cb3127));
                _hashValue = crcCalculator.ComputeHash(array, ibStart + 16, cbSize - 16);
            }
            else
            {
                CityHash128WithSeed crcCalculator = new CityHash128WithSeed(new HashUInt128(0xc3a5c85c97cb3127, 0xb492b66fbe98f273));
                _hashValue = crcCalculator.ComputeHash(array, ibStart, cbSize);
            }
            return _hashValue;
        }
    }
}
