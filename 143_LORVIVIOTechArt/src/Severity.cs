using System;
using System.Collections.Concurrent;
using System.Management;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt
{
    #region Type Definitions

    /// <summary>
    /// Log message severity values.
    /// </summary>
    public enum Severity
    {
        /// <summary>
        /// Tag for success messages.
        /// </summary>
        Success = 1,

        /// <summary>
        /// Tag for debug messages.
        /// </summary>
        Debug,

        /// <summary>
        /// Tag for informational messages.
        /// </summary>
        Info,

        /// <summary>
        /// Tag for warning messages.
        /// </summary>
        Warning,

        /// <summary>
        /// Tag for error messages.
        /// </summary>
        Error,

        /// <summary>
        /// Tag for exception messages.
        /// </summary>
        Exception
    }

    #endregion
}
