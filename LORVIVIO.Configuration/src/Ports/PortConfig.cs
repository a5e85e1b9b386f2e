using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Configuration.Ports
{
    /// <summary>
    /// Named network ports of the tools, read from ports.meta in the tools config directory:
    /// /Ports/Item elements each with a Name and a Port.
    /// </summary>
    internal class PortConfig : IPortConfig
    {
        #region Properties
        /// <summary>
        /// Ports file.
        /// </summary>
        public String Filename { get; private set; }

        /// <summary>
        /// Port numbers keyed by name.
        /// </summary>
        public IDictionary<string, int> Ports { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; a missing file throws ConfigurationException, an item that is not a
        /// name and a number is logged and skipped.
        /// </summary>
        public PortConfig(ILog log, IProject project)
        {
            this.Filename = Path.Combine(project.Config.ToolsConfigDirectory, "ports.meta");
            if (!File.Exists(this.Filename))
                throw new ConfigurationException("Ports configuration file does not exist.") { Filename = this.Filename };

            this.Ports = new Dictionary<string, int>();
            foreach (XElement xmlItem in XDocument.Load(this.Filename).XPathSelectElements("/Ports/Item"))
            {
                String name = (String)xmlItem.Element("Name");
                int port;
                if (String.IsNullOrWhiteSpace(name) || !Int32.TryParse((String)xmlItem.Element("Port"), out port))
                {
                    log.Warning("Invalid port item in '{0}'.", this.Filename);
                    continue;
                }
                this.Ports[name.Trim()] = port;
            }
        }
        #endregion // Constructor(s)
    } // PortConfig
} // LORVIVIO.Configuration.Ports
