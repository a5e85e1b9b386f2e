using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Logs messages about XML data, pointing at the node they concern: the message is logged
    /// under the document's location as context and ends with the node's line and position when
    /// the data was loaded with line information.
    /// </summary>
    public static class LogXmlInfo
    {
        #region Reader Methods
        /// <summary>
        /// Logs an error about the node the reader is on.
        /// </summary>
        public static void Error(ILog log, XmlReader reader, String message, params object[] args)
        {
            log.ErrorCtx(reader.BaseURI, Compose(reader as IXmlLineInfo, message, args));
        }

        /// <summary>
        /// Logs a warning about the node the reader is on.
        /// </summary>
        public static void Warning(ILog log, XmlReader reader, String message, params object[] args)
        {
            log.WarningCtx(reader.BaseURI, Compose(reader as IXmlLineInfo, message, args));
        }
        #endregion // Reader Methods

        #region XObject Methods
        /// <summary>
        /// Logs an error about a node of an XML tree.
        /// </summary>
        public static void Error(ILog log, XObject node, String message, params object[] args)
        {
            log.ErrorCtx(node.BaseUri, Compose(node, message, args));
        }

        /// <summary>
        /// Logs a warning about a node of an XML tree.
        /// </summary>
        public static void Warning(ILog log, XObject node, String message, params object[] args)
        {
            log.WarningCtx(node.BaseUri, Compose(node, message, args));
        }

        /// <summary>
        /// Logs a debug message about a node of an XML tree.
        /// </summary>
        public static void Debug(ILog log, XObject node, String message, params object[] args)
        {
            log.DebugCtx(node.BaseUri, Compose(node, message, args));
        }
        #endregion // XObject Methods

        #region Private Methods
        /// <summary>
        /// The formatted message with the node's line and position, escaped so the log leaves it
        /// as it is.
        /// </summary>
        private static String Compose(IXmlLineInfo lineInfo, String message, object[] args)
        {
            String text = String.Format(message ?? String.Empty, args ?? new object[0]);
            if (lineInfo != null && lineInfo.HasLineInfo())
            {
                text = String.Format(CultureInfo.InvariantCulture, "{0} (line {1}, position {2})",
                    text, lineInfo.LineNumber, lineInfo.LinePosition);
            }
            return (Log.EscapeMessage(text));
        }
        #endregion // Private Methods
    } // LogXmlInfo
} // LORVIVIO.Base.Logging namespace
