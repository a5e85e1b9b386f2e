/*
 * Holds a byte count and converts it to and from larger units using binary multiples, each unit
 * 1024 times the one before. The From methods scale a unit amount up to bytes and truncate toward
 * zero when casting to Int64. The unit properties divide the current Bytes back out as a Double on
 * every read.
 */
using System;

namespace LORVIVIO.TechArt
{

    public class DataSize
    {
        #region Static Constants

        /// <summary>
        /// Each constant is a power of 1024: kilobyte is 1024^1, megabyte 1024^2, and so on up to
        /// petabyte at 1024^5.
        /// </summary>
        private const Int64 BYTES_IN_A_KILOBYTE = 1024;
        private const Int64 BYTES_IN_A_MEGABYTE = 1048576;
        private const Int64 BYTES_IN_A_GIGABYTE = 1073741824;
        private const Int64 BYTES_IN_A_TERABYTE = 1099511627776;
        private const Int64 BYTES_IN_A_PETABYTE = 1125899906842624;

        #endregion // Static Constants

        #region Properties

        public Double GigaBytes
        {
            get { return Bytes / (Double)BYTES_IN_A_GIGABYTE; }
        }

        public Double KiloBytes
        {
            get { return Bytes / (Double)BYTES_IN_A_KILOBYTE; }
        }

        public Double MegaBytes
        {
            get { return Bytes / (Double)BYTES_IN_A_MEGABYTE; }
        }

        public Double PetaBytes
        {
            get { return Bytes / (Double)BYTES_IN_A_PETABYTE; }
        }

        public Double TeraBytes
        {
            get { return Bytes / (Double)BYTES_IN_A_TERABYTE; }
        }

        /// <summary>
        /// Settable, so the unit properties always reflect the latest value rather than a figure
        /// taken at construction.
        /// </summary>
        public Int64 Bytes { get; set; }

        #endregion // Properties

        #region Constructor(s)

        public DataSize(Int64 bytes)
        {
            Bytes = bytes;
        }

        public DataSize()
        {
        }

        #endregion // Constructor(s)

        #region Static Controller Methods

        public static DataSize FromBytes(Int64 bytes)
        {
            return (new DataSize(bytes));
        }

        public static DataSize FromGigaBytes(Double gigaBytes)
        {
            return (new DataSize((Int64)(gigaBytes * BYTES_IN_A_GIGABYTE)));
        }

        public static DataSize FromKiloBytes(Double kiloBytes)
        {
            // Fractions of a byte are dropped: 1.5 KB gives 1536 bytes, and 0.0009 KB (about 0.92
            // bytes) gives 0.
            return (new DataSize((Int64)(kiloBytes * BYTES_IN_A_KILOBYTE)));
        }

        public static DataSize FromMegaBytes(Double megaBytes)
        {
            return (new DataSize((Int64)(megaBytes * BYTES_IN_A_MEGABYTE)));
        }

        public static DataSize FromPetaBytes(Double petaBytes)
        {
            return (new DataSize((Int64)(petaBytes * BYTES_IN_A_PETABYTE)));
        }

        public static DataSize FromTeraBytes(Double teraBytes)
        {
            return (new DataSize((Int64)(teraBytes * BYTES_IN_A_TERABYTE)));
        }

        #endregion // Static Controller Methods
    }

} // LORVIVIO.TechArt namespace
