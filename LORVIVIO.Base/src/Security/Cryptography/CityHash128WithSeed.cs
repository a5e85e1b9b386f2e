using System.IO;
using System.Security.Cryptography;

namespace LORVIVIO.Base.Security.Cryptography
{
    /// <summary>
    /// 128-bit non-cryptographic CityHash (version 1.1) of all the data written, with a seed. The
    /// hash is the low half then the high half of the result, each little-endian.
    /// </summary>
    public class CityHash128WithSeed : HashAlgorithm
    {
        #region Private Data
        private readonly HashUInt128 _seed;

        private MemoryStream _data;
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Creates an instance with the given seed.
        /// </summary>
        public CityHash128WithSeed(HashUInt128 seed)
        {
            _seed = seed;
            _data = new MemoryStream();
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
        /// Starts a new hash computation.
        /// </summary>
        public override void Initialize()
        {
            _data = new MemoryStream();
        }

        /// <summary>
        /// Collects the data; the hash is computed over all of it in HashFinal.
        /// </summary>
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            _data.Write(array, ibStart, cbSize);
        }

        /// <summary>
        /// Computes the hash of the data collected and starts over.
        /// </summary>
        protected override byte[] HashFinal()
        {
            byte[] data = _data.ToArray();
            _data = new MemoryStream();
            return CityHash(data, 0, data.Length, _seed).ToByteArray();
        }

        #region Static Methods
        /// <summary>
        /// CityHash128WithSeed of len bytes of s from offset.
        /// </summary>
        internal static HashUInt128 CityHash(byte[] s, int offset, int len, HashUInt128 seed)
        {
            if (len < 128)
            {
                return CityMurmur(s, offset, len, seed);
            }

            // 56 bytes of state: v, w, x, y and z.
            ulong vFirst, vSecond, wFirst, wSecond;
            ulong x = seed.Low;
            ulong y = seed.High;
            ulong z = (ulong)len * CityHashConst.k1;
            vFirst = CityHashFunc.Rotate(y ^ CityHashConst.k1, 49) * CityHashConst.k1 + CityHashFunc.Fetch64(s, offset);
            vSecond = CityHashFunc.Rotate(vFirst, 42) * CityHashConst.k1 + CityHashFunc.Fetch64(s, offset + 8);
            wFirst = CityHashFunc.Rotate(y + z, 35) * CityHashConst.k1 + x;
            wSecond = CityHashFunc.Rotate(x + CityHashFunc.Fetch64(s, offset + 88), 53) * CityHashConst.k1;

            // Two 64-byte rounds per 128 bytes.
            do
            {
                for (int round = 0; round < 2; ++round)
                {
                    x = CityHashFunc.Rotate(x + y + vFirst + CityHashFunc.Fetch64(s, offset + 8), 37) * CityHashConst.k1;
                    y = CityHashFunc.Rotate(y + vSecond + CityHashFunc.Fetch64(s, offset + 48), 42) * CityHashConst.k1;
                    x ^= wSecond;
                    y += vFirst + CityHashFunc.Fetch64(s, offset + 40);
                    z = CityHashFunc.Rotate(z + wFirst, 33) * CityHashConst.k1;
                    CityHashFunc.WeakHashLen32WithSeeds(s, offset, vSecond * CityHashConst.k1, x + wFirst, out vFirst, out vSecond);
                    CityHashFunc.WeakHashLen32WithSeeds(s, offset + 32, z + wSecond, y + CityHashFunc.Fetch64(s, offset + 16), out wFirst, out wSecond);
                    ulong swap = z;
                    z = x;
                    x = swap;
                    offset += 64;
                }
                len -= 128;
            }
            while (len >= 128);

            x += CityHashFunc.Rotate(vFirst + z, 49) * CityHashConst.k0;
            y = y * CityHashConst.k0 + CityHashFunc.Rotate(wSecond, 37);
            z = z * CityHashConst.k0 + CityHashFunc.Rotate(wFirst, 27);
            wFirst *= 9;
            vFirst *= CityHashConst.k0;

            // Up to 4 chunks of 32 bytes from the end of the data.
            for (int tailDone = 0; tailDone < len; )
            {
                tailDone += 32;
                y = CityHashFunc.Rotate(x + y, 42) * CityHashConst.k0 + vSecond;
                wFirst += CityHashFunc.Fetch64(s, offset + len - tailDone + 16);
                x = x * CityHashConst.k0 + wFirst;
                z += wSecond + CityHashFunc.Fetch64(s, offset + len - tailDone);
                wSecond += vFirst;
                CityHashFunc.WeakHashLen32WithSeeds(s, offset + len - tailDone, vFirst + z, vSecond, out vFirst, out vSecond);
                vFirst *= CityHashConst.k0;
            }

            x = CityHashFunc.HashLen16(x, vFirst);
            y = CityHashFunc.HashLen16(y + z, wFirst);
            return new HashUInt128(CityHashFunc.HashLen16(x + vSecond, wSecond) + y,
                CityHashFunc.HashLen16(x + wSecond, y + vSecond));
        }

        /// <summary>
        /// CityMurmur: the hash of fewer than 128 bytes.
        /// </summary>
        private static HashUInt128 CityMurmur(byte[] s, int offset, int len, HashUInt128 seed)
        {
            ulong a = seed.Low;
            ulong b = seed.High;
            ulong c;
            ulong d;
            int l = len - 16;
            if (l <= 0)
            {
                a = CityHashFunc.ShiftMix(a * CityHashConst.k1) * CityHashConst.k1;
                c = b * CityHashConst.k1 + CityHashFunc.HashLen0to16(s, offset, len);
                d = CityHashFunc.ShiftMix(a + (len >= 8 ? CityHashFunc.Fetch64(s, offset) : c));
            }
            else
            {
                c = CityHashFunc.HashLen16(CityHashFunc.Fetch64(s, offset + len - 8) + CityHashConst.k1, a);
                d = CityHashFunc.HashLen16(b + (ulong)len, c + CityHashFunc.Fetch64(s, offset + len - 16));
                a += d;
                do
                {
                    a ^= CityHashFunc.ShiftMix(CityHashFunc.Fetch64(s, offset) * CityHashConst.k1) * CityHashConst.k1;
                    a *= CityHashConst.k1;
                    b ^= a;
                    c ^= CityHashFunc.ShiftMix(CityHashFunc.Fetch64(s, offset + 8) * CityHashConst.k1) * CityHashConst.k1;
                    c *= CityHashConst.k1;
                    d ^= c;
                    offset += 16;
                    l -= 16;
                }
                while (l > 0);
            }
            a = CityHashFunc.HashLen16(a, c);
            b = CityHashFunc.HashLen16(d, b);
            return new HashUInt128(a ^ b, CityHashFunc.HashLen16(b, a));
        }
        #endregion // Static Methods
    }
}
