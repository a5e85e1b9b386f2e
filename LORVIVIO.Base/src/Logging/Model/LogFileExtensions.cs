using System;
using System.IO;

namespace LORVIVIO.Base.Logging.Model
{
    /// <summary>
    /// Helper methods for dealing with log files and their extensions.
    /// </summary>
    public static class LogFileExtensions
    {
        #region Constants

        /// <summary>
        /// The extension used for files representing text log.
        /// </summary>
        public const String TextFileExtension = ".plog";

        /// <summary>
        /// The extension used for files representing xml logfiles 
        /// (using universal log format).
        /// </summary>
        public const String XmlFileExtension = ".ulog";

        /// <summary>
        /// The extension used for files representing compressed xml logfiles 
        /// (using universal log format).
        /// </summary>
        public const String ZipFileExtension = ".ulogzip";

        /// <summary>
        /// Wildcard to match all log files.
        /// </summary>
        public const String FileExtensionsWildcard = "?log*";

        /// <summary>
        /// Wildcard to match all log files containing . extension
        /// </summary>
        public const String AllFileExtensionsWildcard = "*.?log*";
        #endregion // Constants
        #region Public Methods

        /// <summary>
        /// Maps a format to its extension; any other format value throws.
        /// </summary>
        public static String GetExtensionForFileFormat(this LogFileFormat format)
        {
            switch (format)
            {
                case LogFileFormat.Xml:
                    return (XmlFileExtension);
                case LogFileFormat.Text:
                    return (TextFileExtension);
                case LogFileFormat.Zip:
                    return (ZipFileExtension);
                default:
                    throw new System.NotSupportedException("Unknown log file format encountered.");
            }
        }

        /// <summary>
        /// Unknown or missing extensions fall back to Xml rather than failing. The argument can be
        /// a full path, because only its extension is used.
        /// </summary>
        public static LogFileFormat GetFileFormatForExtension(String extension)
        {
            // Lowercases with the current culture before the case-sensitive switch, so ".PLOG"
            // maps to Text.
            String ext = Path.GetExtension(extension).ToLower();
            switch (ext)
            {
                case TextFileExtension:
                    return LogFileFormat.Text;
                case XmlFileExtension:
                    return LogFileFormat.Xml;
                case ZipFileExtension:
                    return LogFileFormat.Zip;
                default:
                    return (LogFileFormat.Xml);
            }
        }

        /// <summary>
        /// The comparison ignores case, so "a.PLOG" counts as a text log.
        /// </summary>
        public static Boolean HasTextFileExtension(String filePath)
        {
            return (String.Equals(
                Path.GetExtension(filePath), LogFileExtensions.TextFileExtension, 
                StringComparison.InvariantCultureIgnoreCase));
        }

        public static Boolean HasXmlFileExtension(String filePath)
        {
            return (String.Equals(
                Path.GetExtension(filePath), LogFileExtensions.XmlFileExtension,
                StringComparison.InvariantCultureIgnoreCase));
        }

        public static Boolean HasZipFileExtension(String filePath)
        {
            return (String.Equals(
                Path.GetExtension(filePath), LogFileExtensions.ZipFileExtension,
				StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// A new list is built on each call, so callers cannot change the shared set of extensions.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyCollection<String> GetAllLogFileExtensions()
        {
            return new System.Collections.Generic.List<string>()
            {
                TextFileExtension, XmlFileExtension, ZipFileExtension
            };
        }
        #endregion // Public Methods
    }
}
