namespace LORVIVIO.Configuration.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Job database service configuration, read from etc/services/JobDatabase.xml in the tools
    /// root: one Server element a server (name, address, httpPort, connectionString).
    /// </summary>
    public class JobConfig : IJobConfig
    {
        #region Constants
        /// <summary>
        /// Configuration filename, relative to the tools root.
        /// </summary>
        private static readonly String ConfigFilename = Path.Combine("etc", "services", "JobDatabase.xml");
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Job database servers, keyed by name.
        /// </summary>
        public IDictionary<String, IServer> Servers { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; from the installed tools configuration.
        /// </summary>
        public JobConfig()
            : this(Path.Combine(new ToolsConfig().ToolsRootDirectory, ConfigFilename))
        {
        }

        /// <summary>
        /// Constructor; from a branch (its $(toolsroot)).
        /// </summary>
        public JobConfig(IBranch branch)
            : this(branch.Environment.Subst(Path.Combine("$(toolsroot)", ConfigFilename)))
        {
        }

        /// <summary>
        /// Constructor; from a configuration file.
        /// </summary>
        public JobConfig(String filename)
        {
            this.Servers = new Dictionary<String, IServer>();
            XDocument document = XDocument.Load(filename);
            foreach (XElement serverElement in document.Root.Elements("Server"))
            {
                Server server = new Server(serverElement);
                this.Servers.Add(server.Name, server);
            }
        }
        #endregion // Constructor(s)

        #region Private Classes
        /// <summary>
        /// A server element.
        /// </summary>
        private class Server : IServer
        {
            public String Name { get; private set; }

            public String Address { get; private set; }

            public int HttpPort { get; private set; }

            public String ConnectionString { get; private set; }

            public Server(XElement serverElement)
            {
                this.Name = (String)serverElement.Attribute("name");
                this.Address = (String)serverElement.Attribute("address");
                this.HttpPort = (int)serverElement.Attribute("httpPort");
                this.ConnectionString = (String)serverElement.Attribute("connectionString");
            }
        }
        #endregion // Private Classes
    } // JobConfig
} // LORVIVIO.Configuration.Services
