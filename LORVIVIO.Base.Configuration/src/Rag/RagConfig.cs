/*
 * Reads an XML file at a fixed location under the project's tools config directory, collects named
 * IP addresses of connection sources, and then answers whether a given address is one of them. The
 * constructor throws a ConfigurationException when the file is absent. Otherwise it parses the
 * file at once, so a constructed instance always holds the full parsed set. Malformed items are
 * logged as warnings and skipped rather than stopping the load.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.IgnoredConnectionSources;

namespace LORVIVIO.Base.Configuration.Rag
{

    /// <summary>
    /// Class representing the rag configuration files.
    /// </summary>
    internal class RagConfig :
        IIgnoredConnectionSourcesConfig
    {
        #region Member Data
        /// <summary>
        /// Private reference to the configuration file.
        /// </summary>
        private readonly String _filename;

        /// <summary>
        /// Private dictionary containing the connection sources that should be ignored by the
        /// rag servers.
        /// </summary>
        private readonly IDictionary<String, IPAddress> _ignoredConnectionSources;
        #endregion // Member Data

        #region Constructor(s)
        public RagConfig(ILog log, IProject project)
        {
            this._filename = Path.Combine(project.Config.ToolsConfigDirectory, "globals", "rag.meta");
            // Created before the existence check and the parse so that Parse can add to it; it
            // stays empty if the file lists no usable items.
            this._ignoredConnectionSources = new Dictionary<String, IPAddress>();
            if (!File.Exists(this._filename))
            {
                // Debug.Fail only interrupts debug builds; the throw below is what stops
                // construction in every build.
                Debug.Fail(String.Format("Rag configuration file '{0}' does not exist.", this._filename));
                throw new ConfigurationException("Rag configuration file does not exist.")
                {
                    Filename = this._filename
                };
            }
            this.Parse(log, this._filename);
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Path to the rag configuration file.
        /// </summary>
        public String Filename
        {
            get { return this._filename; }
        }
        #endregion // Properties

        #region IIgnoredConnectionSourcesConfig Interface Methods
        public bool ShouldIgnoreConnectionsFrom(IPAddress address)
        {
            // Searches the values, not the keys, so the name is only a label. The scan is linear
            // in the number of items and uses IPAddress equality, so an address listed under two
            // names still matches.
            return (this._ignoredConnectionSources.Values.Contains(address));
        }
        #endregion // IIgnoredConnectionSourcesConfig Interface Methods
        #region Private Methods
        /// <summary>
        /// Parses the rag configuration file.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="filename"></param>
        private void Parse(ILog log, String filename)
        {
            XDocument document = XDocument.Load(filename);
            IEnumerable<XElement> ignoredConnectionSourceElems =
                document.XPathSelectElements("/RagConfiguration/IgnoredConnectionSources/Item");
            foreach (XElement ignoredTimeSourceElem in ignoredConnectionSourceElems)
            {
                XElement name = ignoredTimeSourceElem.Element("Name");
                if (name == null)
                {
                    log.Warning("IgnoredConnectionSource item is missing the name sub-element and will be ignored.");
                    continue;
                }
                XElement ipAddressValue = ignoredTimeSourceElem.Element("IPAddress");
                if (ipAddressValue == null)
                {
                    log.Warning("The '{0}' IgnoredConnectionSource item is missing the ip address sub-element and will be ignored.", name.Value);
                    continue;
                }
                IPAddress ipAddress;
                if (!IPAddress.TryParse(ipAddressValue.Value, out ipAddress))
                {
                    log.Warning("Unable to parse the ip address specified in the '{0}' IgnoredConnectionSource item.", name.Value);
                    continue;
                }
                // Dictionary.Add throws ArgumentException if two items share a name, which aborts
                // the parse and therefore the constructor.
                this._ignoredConnectionSources.Add(name.Value, ipAddress);
            }
        }
        #endregion // Private Methods

    } // RagConfig
}
