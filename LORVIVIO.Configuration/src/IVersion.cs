namespace LORVIVIO.Configuration
{
    using System;

    /// <summary>
    /// Version interface to encapsulate versioning into number
    /// and a label.
    /// </summary>
    public interface IVersion : IComparable<IVersion>
    {
        #region Properties
        /// <summary>
        /// Version Number (Major).
        /// </summary>
        UInt32 Major { get; }

        /// <summary>
        /// Version Number (Minor).
        /// </summary>
        UInt32 Minor { get; }

        /// <summary>
        /// Label for this build if user installed.
        /// </summary>
        String Label { get; }
        #endregion // Properties
    } // IVersion
} // LORVIVIO.Configuration
