using System;
using System.Globalization;

namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// A size in bytes that formats itself in the largest whole unit (B, KB, MB, GB, TB),
    /// counted in steps of 1024.
    /// </summary>
    public struct FileSize
    {
        #region Constants
        /// <summary>
        /// Unit suffixes, one per power of 1024.
        /// </summary>
        private static readonly String[] Units = { "B", "KB", "MB", "GB", "TB" };
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Size in bytes.
        /// </summary>
        private readonly UInt64 m_Bytes;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor; size in bytes.
        /// </summary>
        public FileSize(UInt64 bytes)
        {
            m_Bytes = bytes;
        }
        #endregion // Constructor(s)

        #region Operators
        /// <summary>
        /// A byte count as a file size.
        /// </summary>
        public static explicit operator FileSize(UInt64 bytes)
        {
            return new FileSize(bytes);
        }
        #endregion // Operators

        #region Object Overrides
        /// <summary>
        /// The size in its largest whole unit: bytes as a whole number, larger units to one decimal place.
        /// </summary>
        public override String ToString()
        {
            double value = m_Bytes;
            int unit = 0;
            while (value >= 1024.0 && unit < Units.Length - 1)
            {
                value /= 1024.0;
                ++unit;
            }
            return (unit == 0) ?
                String.Format(CultureInfo.InvariantCulture, "{0} {1}", m_Bytes, Units[0]) :
                String.Format(CultureInfo.InvariantCulture, "{0:0.0} {1}", value, Units[unit]);
        }
        #endregion // Object Overrides
    } // FileSize
} // LORVIVIO.Base.IO namespace
