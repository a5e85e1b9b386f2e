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
        /// No particular severity; the plain status.
        /// </summary>
        Default = 0,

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
        Exception,

        /// <summary>
        /// Tag for failures that stop the work.
        /// </summary>
        Critical
    }

    #endregion
}
