using System;
using System.Linq;
using System.IO;
using LORVIVIO.ManagedRage;
using LORVIVIO.Platform;

namespace LORVIVIO.Rage.Data
{
    /// <summary>
    /// 
    /// </summary>
    public class ResourceReader7 : IResourceReader
    {
        #region Member Data
        private byte[] _chunkedBuffer;
        private Resource7InfoSizes _virtual;
        private Resource7InfoSizes _physical;
        #endregion Member Data

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public byte[] Magic { get; private set; }
        
        /// <summary>
        /// 
        /// </summary>
        public Platform.Platform Platform { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public Int32 Version { get; private set; }

        /// <summary>
        /// Size in bytes of the virtual data, from the header's virtual size word and the
        /// platform's virtual leaf size.
        /// </summary>
        public Int64 VirtualSize
        {
            get { return _virtual.GetSize((uint)RSC7.RscLeafSizes[this.Platform].Virtual); }
        }

        /// <summary>
        /// Size in bytes of the physical data, from the header's physical size word and the
        /// platform's physical leaf size.
        /// </summary>
        public Int64 PhysicalSize
        {
            get { return _physical.GetSize((uint)RSC7.RscLeafSizes[this.Platform].Physical); }
        }
        #endregion Properties

        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="input"></param>
        /// <param name="platform"></param>
        public ResourceReader7(System.IO.Stream input, Platform.Platform platform)
        {
            // The stream is checked before Init reads from it; the platform is not checked.
            if (null == input)
                throw new ArgumentNullException("input");
            // Platform must be set before Init, because the header check reads its endianness.
            this.Platform = platform;
            Init(input);
        }
        #endregion Constructor(s)

        #region Static Controller Methods
        /// <summary>
        /// 
        /// </summary>
        public static IResourceReader Load(String filename, Platform.Platform platform)
        {
            // The stream is disposed as soon as the constructor returns, so all reading has to
            // finish inside it.
            using (FileStream f = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                return (new ResourceReader7(f, platform));
            }
        }
        #endregion Static Controller Methods

        #region Controller Method(s)
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public byte[] GetResourceData()
        {
            // This returns the reader's own array, not a copy, and it is empty until chunks are
            // read.
            return _chunkedBuffer;
        }
        #endregion Controller Method(s)

        #region Private Method(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="input"></param>
        private void Init(System.IO.Stream input)
        {
            // Clear our buffer; and read in the resource data.
            _chunkedBuffer = new byte[0];

            // (1) Read resource header; which contains the following:
            //      - Magic header bytes ('RSC7')
            //      - Version
            //      - Virtual and physical sizes
            ReadResourceHeader(input);

            // (2) Read resource chunks.
            ReadResourceChunks(input);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="input"></param>
        private void ReadResourceHeader(System.IO.Stream input)
        {
            // Magic length comes from the big-endian array; both magic arrays are four bytes.
            Int32 magicByteLength = LORVIVIO.Rage.Data.RSC7.MagicBigEndian.Length;
            Byte[] magicBytes = new Byte[magicByteLength];
            Int32 numBytesRead = input.Read(magicBytes, 0, magicByteLength);
            // A short read, including end of stream, fails here before any magic comparison.
            if (magicByteLength != numBytesRead)
                throw (new ResourceReadException("Failed to read magic header bytes!"));

            // A magic that matches the platform's byte order falls through both checks below.
            Endianness platformEndian = PlatformUtils.Endianness(this.Platform);
            // Big-endian magic on a non-big-endian platform is rejected.
            if (Enumerable.SequenceEqual(LORVIVIO.Rage.Data.RSC7.MagicBigEndian, magicBytes) &&
                (Endianness.BigEndian != platformEndian))
                throw new ResourceReadException("Invalid platform specified; Big-Endian platform but Little-Endian resource.");
            // Little-endian magic on a non-little-endian platform is rejected.
            if (Enumerable.SequenceEqual(LORVIVIO.Rage.Data.RSC7.MagicLittleEndian, magicBytes) &&
                (Endianness.LittleEndian != platformEndian))
                throw new ResourceReadException("Invalid platform specified; Little-Endian platform but Big-Endian resource.");

            // Neither magic: not an RSC7 resource.
            if (!Enumerable.SequenceEqual(LORVIVIO.Rage.Data.RSC7.MagicBigEndian, magicBytes) &&
                !Enumerable.SequenceEqual(LORVIVIO.Rage.Data.RSC7.MagicLittleEndian, magicBytes))
                throw (new ResourceReadException(String.Format("Invalid magic header bytes ({0}).  Not RSC7.",
                        BitConverter.ToString(magicBytes))));
            this.Magic = magicBytes;

            // Version, then the virtual and physical size words; each 32 bits in the platform's
            // byte order.
            this.Version = (Int32)ReadUInt32(input, platformEndian);
            _virtual = new Resource7InfoSizes(ReadUInt32(input, platformEndian));
            _physical = new Resource7InfoSizes(ReadUInt32(input, platformEndian));
        }

        /// <summary>
        /// Reads one 32-bit header word in the given byte order.
        /// </summary>
        private static UInt32 ReadUInt32(System.IO.Stream input, Endianness endian)
        {
            Byte[] bytes = new Byte[4];
            if (bytes.Length != input.Read(bytes, 0, bytes.Length))
                throw (new ResourceReadException("Failed to read resource header!"));
            if ((Endianness.BigEndian == endian) == BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return (BitConverter.ToUInt32(bytes, 0));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="input"></param>
        private void ReadResourceChunks(System.IO.Stream input)
        {
        }
        #endregion Private Method(s)
    }
}
