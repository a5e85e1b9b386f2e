using System;
using System.Globalization;

namespace LORVIVIO.Base
{
    /// <summary>
    /// An amount of data, held in bytes, that can be shown in any of the
    /// <see cref="DataSizeUnits"/>.
    /// </summary>
    public class DataSize
    {
        #region Constants
        /// <summary>
        /// The short names of the units, indexed by <see cref="DataSizeUnits"/>.
        /// </summary>
        private static readonly string[] UnitSuffixes = { "B", "KB", "MB", "GB", "TB" };
        #endregion // Constants

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="DataSize"/> class.
        /// </summary>
        /// <param name="bytes">
        /// The amount of data in bytes.
        /// </param>
        public DataSize(long bytes)
        {
            this.Bytes = bytes;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the amount of data in bytes.
        /// </summary>
        public long Bytes { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Formats the size in the specified unit with up to two decimals, for example
        /// 1536 bytes in kilobytes gives "1.5 KB".
        /// </summary>
        /// <param name="units">
        /// The unit to show the size in.
        /// </param>
        /// <returns>
        /// The formatted size.
        /// </returns>
        public string ToString(DataSizeUnits units)
        {
            int index = (int)units;
            if (index < 0 || index >= UnitSuffixes.Length)
            {
                throw new ArgumentOutOfRangeException("units");
            }

            double value = this.Bytes / System.Math.Pow(1024, index);
            return String.Format(CultureInfo.CurrentCulture, "{0:0.##} {1}", value, UnitSuffixes[index]);
        }

        /// <summary>
        /// Formats the size in bytes.
        /// </summary>
        /// <returns>
        /// The formatted size.
        /// </returns>
        public override string ToString()
        {
            return this.ToString(DataSizeUnits.Bytes);
        }
        #endregion // Methods
    } // LORVIVIO.Base.DataSize {Class}
} // LORVIVIO.Base {Namespace}
