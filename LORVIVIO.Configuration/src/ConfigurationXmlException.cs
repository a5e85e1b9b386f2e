using System;
using System.Xml;

namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Exception thrown by the configuration system when a specific xml node is triggering the exception.
    /// Includes the line number of the xml node that triggered the exception.
    /// </summary>
    public class ConfigurationXmlException : ConfigurationException
    {
        #region Fields

        /// <summary>
        /// Line info from the offending XML node, kept so the error can be tied back to its place
        /// in the source file. Only stored here; this class adds no member that exposes it.
        /// </summary>
        private readonly IXmlLineInfo _xmlInfo;

        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigurationXmlException(IXmlLineInfo xmlInfo, String message)
            : base(message)
        {
            // May be null when the node carries no line information; nothing here checks it.
            _xmlInfo = xmlInfo;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigurationXmlException(IXmlLineInfo xmlInfo, String message, Exception inner)
            : base(message, inner)
        {
            _xmlInfo = xmlInfo;
        }
        #endregion // Constructors
    }
}
