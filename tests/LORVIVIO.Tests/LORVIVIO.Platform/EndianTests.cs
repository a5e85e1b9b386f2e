/*
 * Checks the platform byte-order helpers. Write runs an action against an EndianBinaryWriter over
 * a memory stream with a converter for the chosen byte order and returns the bytes it produced.
 * The tests also cover use after Dispose, a null converter, and the static swap functions.
 */
using System;
using System.IO;
using Xunit;

namespace LORVIVIO.Tests.PlatformFiles
{
    using LORVIVIO.Platform;
    using LORVIVIO.Platform.Conversion;
    using LORVIVIO.Platform.IO;

    public class EndianTests
    {
        private static byte[] Write(Endianness endianness, Action<EndianBinaryWriter> write)
        {
            // The writer wraps the stream, and ToArray is taken before the using blocks dispose
            // either of them.
            using (MemoryStream stream = new MemoryStream())
            using (EndianBinaryWriter writer = new EndianBinaryWriter(new EndianBitConverter(endianness), stream))
            {
                write(writer);
                return stream.ToArray();
            }
        }

        [Fact]
        public void WriterPutsBytesInTheConvertersOrder()
        {
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Write(Endianness.BigEndian, w => w.Write(0x01020304)));
            Assert.Equal(new byte[] { 4, 3, 2, 1 }, Write(Endianness.LittleEndian, w => w.Write(0x01020304)));
            Assert.Equal(new byte[] { 0xAB, 0xCD, 1 }, Write(Endianness.BigEndian, w => { w.Write((ushort)0xABCD); w.Write(true); }));
            // The double 1.5 has biased exponent 1023 and a mantissa whose top bit is set, giving
            // 0x3FF8 followed by six zero bytes in big-endian order.
            Assert.Equal(new byte[] { 0x3F, 0xF8, 0, 0, 0, 0, 0, 0 }, Write(Endianness.BigEndian, w => w.Write(1.5)));
        }

        [Fact]
        public void WriterRejectsUseAfterDisposeAndANullConverter()
        {
            MemoryStream stream = new MemoryStream();
            EndianBinaryWriter writer = new EndianBinaryWriter(new EndianBitConverter(Endianness.LittleEndian), stream);
            writer.Dispose();
            // Calling Write after Dispose must throw ObjectDisposedException rather than reaching
            // the stream.
            Assert.Throws<ObjectDisposedException>(() => writer.Write(1));
            Assert.Throws<ArgumentNullException>(() => new EndianBinaryWriter(null, new MemoryStream()));
        }

        [Fact]
        public void SwapsReverseBytesWithoutSpreadingTheSign()
        {
            Assert.Equal(0x78563412, EndianConverter.SwapInt32(0x12345678));
            Assert.Equal(unchecked((short)0xFF00), EndianConverter.SwapInt16(0x00FF));
            Assert.Equal(0x0807060504030201UL, EndianConverter.SwapUInt64(0x0102030405060708UL));
            // Swapping 0x80000000 gives 0x00000080, so the high byte is moved without spreading
            // its sign bit across the other bytes.
            Assert.Equal(0x00000080, EndianConverter.SwapInt32(unchecked((int)0x80000000)));
        }
    }
}
