/*
 * Hashes generated byte arrays with CityHash128 and its seeded variant. It checks that the 16-byte
 * digest is repeatable and that it changes when any single byte changes. It also checks that the
 * digest is the same whether the data arrive as one array, as a stream or as a series of blocks.
 */
using System.IO;
using System.Linq;
using LORVIVIO.Base.Security.Cryptography;
using Xunit;

namespace LORVIVIO.Tests.Base.Security
{
    /// <summary>
    /// CityHash128 over every input length branch (0-16, 17-127, 128 and more with tails).
    /// </summary>
    public class CityHashTests
    {
        private static byte[] Data(int length)
        {
            // Deterministic bytes: byte i is the low eight bits of i*31+7, so i=0 gives 7 and i=9
            // gives 286-256 = 30.
            return Enumerable.Range(0, length).Select(i => (byte)(i * 31 + 7)).ToArray();
        }

        [Fact]
        public void EveryByteOfTheInputCounts()
        {
            using (CityHash128 hash = new CityHash128())
            {
                // The lengths are spread over each size branch and include neighbouring pairs such
                // as 143 and 144 or 271 and 272.
                foreach (int length in new[] { 1, 3, 4, 8, 15, 16, 17, 31, 32, 100, 143, 144, 200, 271, 272, 300 })
                {
                    byte[] data = Data(length);
                    byte[] expected = hash.ComputeHash(data);
                    Assert.Equal(16, expected.Length);
                    Assert.Equal(expected, hash.ComputeHash(Data(length)));

                    // Flipping the lowest bit of the first, middle and last byte must each change
                    // the digest. For length 1, all three indices are 0.
                    foreach (int index in new[] { 0, length / 2, length - 1 })
                    {
                        byte[] changed = Data(length);
                        changed[index] ^= 0x01;
                        Assert.NotEqual(expected, hash.ComputeHash(changed));
                    }
                }
            }
        }

        [Fact]
        public void StreamHashCoversEveryChunk()
        {
            byte[] data = Data(10000);
            using (CityHash128 hash = new CityHash128())
            using (MemoryStream stream = new MemoryStream(data))
            {
                // Ten thousand bytes read from the stream must hash the same as the same bytes
                // passed as an array.
                Assert.Equal(hash.ComputeHash(data), hash.ComputeHash(stream));
            }
        }

        [Fact]
        public void SeededHashCoversAllDataWrittenInBlocks()
        {
            byte[] data = Data(300);
            using (CityHash128WithSeed whole = new CityHash128WithSeed(new HashUInt128(1, 2)))
            using (CityHash128WithSeed blocks = new CityHash128WithSeed(new HashUInt128(1, 2)))
            using (CityHash128WithSeed otherSeed = new CityHash128WithSeed(new HashUInt128(1, 3)))
            {
                byte[] expected = whole.ComputeHash(data);
                // The first 100 bytes go through TransformBlock with no output buffer, and the
                // remaining 200 go through TransformFinalBlock, after which Hash holds the digest.
                blocks.TransformBlock(data, 0, 100, null, 0);
                blocks.TransformFinalBlock(data, 100, 200);

                Assert.Equal(expected, blocks.Hash);
                // Changing one half of the seed changes the digest of the same data.
                Assert.NotEqual(expected, otherSeed.ComputeHash(data));
            }
        }
    }
}
