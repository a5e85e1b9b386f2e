/*
 * Describes a per-platform conversion executable and its arguments for a branch, built either
 * directly from values or by parsing an XML element. Parsing requires a non-empty platform
 * attribute and non-empty Executable and Arguments child elements, and throws if any of them is
 * absent or empty. The executable path is stored raw and resolved on every read: it is substituted
 * through the branch environment and then made absolute.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Platform;

namespace LORVIVIO.Configuration.Implementation
{
    internal class RageConversionTool : IPlatformConversionTool
    {

        #region Xml Elements/Attributes
        private const string XmlAttrPlatform = "platform";
        private const string XmlAttrExecutable = "Executable";
        private const string XmlAttrArguments = "Arguments";
        #endregion // Xml Elements/Attributes

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public RageConversionTool(IBranch branch, Platform.Platform platform, String exe, String args)
        {
            this.Branch = branch;
            this.Platform = platform;
            this.ExecutablePath = exe;
            this.Arguments = args;
        }

        /// <summary>
        /// Constructor; from parsing 
        /// </summary>
        internal RageConversionTool(ILog log, IBranch branch, XElement xmlElem)
        {
            this.Branch = branch;
            this.ParseRagebuilder(log, xmlElem);
        }
        #endregion // Constructor

        #region IPlatformConversionTool Interface Properties

        /// <summary>
        /// Target platform for executable/arguments.
        /// </summary>
        public Platform.Platform Platform
        {
            get;
            private set;
        }

        public IBranch Branch
        {
            get;
            private set;
        }

        private String _executablePath;
        /// <summary>
        /// Executable path.
        /// </summary>
        public String ExecutablePath
        {
            get
            {
                // Path.GetFullPath makes a relative result absolute against the process's current
                // directory, so the same raw value can resolve differently if that directory
                // changes.
                return Path.GetFullPath(this.Branch.Environment.Subst(this._executablePath));
            }
            private set
            {
                _executablePath = value;
            }
        }

        /// <summary>
        /// Arguments to pass to Executable path.
        /// </summary>
        public String Arguments
        {
            get;
            private set;
        }
        #endregion // IPlatformConversionTool Interface Properties

        #region Private Methods

        private void ParseRagebuilder(ILog log, XElement xmlElem)
        {
            XAttribute xmlAttrPlatform = xmlElem.Attribute(XmlAttrPlatform);
            // A missing attribute and an empty one both throw ConfigurationFormatException, before
            // any platform conversion is attempted.
            if (null == xmlAttrPlatform || String.IsNullOrEmpty(xmlAttrPlatform.Value))
                throw (new ConfigurationFormatException("Ragebuilder Platform not found or not defined."));

            // The raw text is kept only for use in the error messages below.
            String platform = xmlAttrPlatform.Value;
            this.Platform = LORVIVIO.Platform.PlatformUtils.PlatformFromString(xmlAttrPlatform.Value);

            // Executable and Arguments are read as child elements, while platform is an attribute.
            // An element that is present but empty fails the same way as a missing one.
            XElement xmlExecutableElem = xmlElem.Element(XmlAttrExecutable);
            if (null == xmlExecutableElem || String.IsNullOrEmpty(xmlExecutableElem.Value))
                throw (new ConfigurationException(String.Format(
                    "Ragebuilder Arguments: Executable path not found for platform {0}.", platform)));
            this.ExecutablePath = xmlExecutableElem.Value;

            XElement xmlArgumentsElem = xmlElem.Element(XmlAttrArguments);
            if (null == xmlArgumentsElem || String.IsNullOrEmpty(xmlArgumentsElem.Value))
                throw (new ConfigurationException(String.Format(
                    "Ragebuilder Arguments: Arguments not found for platform {0}.", platform)));
            // Arguments are stored exactly as read, with no substitution, unlike ExecutablePath.
            this.Arguments = xmlArgumentsElem.Value;

        }
        #endregion // Private Methods
    }
}
