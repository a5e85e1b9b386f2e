namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Log file formats.
    /// </summary>
    public enum LogFileFormat
    {
        /// <summary>
        /// Universal log XML file (.ulog).
        /// </summary>
        Xml,

        /// <summary>
        /// Plain text file (.plog).
        /// </summary>
        Text,

        /// <summary>
        /// Zip archive of log files (.ulogzip).
        /// </summary>
        Zip
    } // LogFileFormat
} // LORVIVIO.Base.Logging namespace
