using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Configuration;

namespace LORVIVIO.Statistics.Common.Config
{
    /// <summary>
    /// Statistics configuration, read from etc/statistics.xml under the tools root:
    /// <code>
    /// &lt;statistics&gt;
    ///   &lt;reports stylesheets_dir="..." cache_dir="..." /&gt;
    ///   &lt;vertica_servers&gt;
    ///     &lt;server name="..." address="..." port="..." service="..." db_location="..."
    ///             db_name="..." db_username="..." db_password="..." /&gt;
    ///   &lt;/vertica_servers&gt;
    ///   &lt;servers default="..."&gt;
    ///     &lt;server name="..." address="..." port="..." http_port="..." tcp_port="..."
    ///             iis="true|false" report_cache_dir="..." vertica="..." /&gt;
    ///   &lt;/servers&gt;
    /// &lt;/statistics&gt;
    /// </code>
    /// Values have the branch's environment variables substituted.
    /// </summary>
    public class StatisticsConfig : IStatisticsConfig
    {
        #region Constants
        /// <summary>
        /// Name of the configuration file in the tools root's etc directory.
        /// </summary>
        public const String Filename = "statistics.xml";
        #endregion // Constants

        #region Properties
        public IReports Reports { get; private set; }

        public IDictionary<String, IServer> Servers { get; private set; }

        public IServer DefaultServer { get; private set; }

        public IDictionary<String, IVerticaServer> VerticaServers { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Reads the configuration of the tools root, with the default branch's environment.
        /// </summary>
        public StatisticsConfig()
            : this(ConfigFactory.CreateConfig().Project.DefaultBranch)
        {
        }

        /// <summary>
        /// Reads the configuration of the tools root, with the given branch's environment.
        /// </summary>
        public StatisticsConfig(IBranch branch)
        {
            IConfig config = ConfigFactory.CreateConfig();
            Load(Path.Combine(config.ToolsRootDirectory, "etc", Filename), branch);
        }
        #endregion // Constructor(s)

        #region Private Methods
        /// <summary>
        /// Reads the file; a missing default server name picks the first server.
        /// </summary>
        private void Load(String filename, IBranch branch)
        {
            Func<String, String> subst = value =>
                (branch == null || value == null) ? value : branch.Environment.Subst(value.Trim());
            XElement root = XDocument.Load(filename).Root;

            XElement reportsElem = root.Element("reports");
            this.Reports = (reportsElem != null) ? new Reports(this, reportsElem) : new Reports(this);

            this.VerticaServers = new Dictionary<String, IVerticaServer>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement elem in Children(root, "vertica_servers"))
            {
                VerticaServer server = new VerticaServer(
                    (String)elem.Attribute("name"),
                    subst((String)elem.Attribute("address")),
                    (int?)elem.Attribute("port") ?? 80,
                    subst((String)elem.Attribute("service")),
                    subst((String)elem.Attribute("db_location")),
                    subst((String)elem.Attribute("db_name")),
                    subst((String)elem.Attribute("db_username")),
                    subst((String)elem.Attribute("db_password")));
                this.VerticaServers[server.Name] = server;
            }

            this.Servers = new Dictionary<String, IServer>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement elem in Children(root, "servers"))
            {
                uint port = (uint?)elem.Attribute("port") ?? 80;
                String verticaName = (String)elem.Attribute("vertica");
                Server server = new Server(this,
                    (String)elem.Attribute("name"),
                    subst((String)elem.Attribute("address")),
                    port,
                    (int?)elem.Attribute("http_port") ?? (int)port,
                    (int?)elem.Attribute("tcp_port") ?? 0,
                    (bool?)elem.Attribute("iis") ?? false,
                    subst((String)elem.Attribute("report_cache_dir")),
                    verticaName == null ? null : this.VerticaServers[verticaName]);
                server.ReadOnly = (bool?)elem.Attribute("read_only") ?? false;
                server.DatabaseLocation = subst((String)elem.Attribute("db_location"));
                server.DatabaseName = subst((String)elem.Attribute("db_name"));
                server.DatabaseUsername = subst((String)elem.Attribute("db_username"));
                server.DatabasePassword = subst((String)elem.Attribute("db_password"));
                this.Servers[server.Name] = server;
            }

            String defaultName = (String)root.Element("servers")?.Attribute("default");
            this.DefaultServer = (defaultName != null) ? this.Servers[defaultName] : this.Servers.Values.FirstOrDefault();
        }

        private static IEnumerable<XElement> Children(XElement root, String listName)
        {
            XElement list = root.Element(listName);
            return (list == null) ? Enumerable.Empty<XElement>() : list.Elements("server");
        }
        #endregion // Private Methods
    } // StatisticsConfig
} // LORVIVIO.Statistics.Common.Config namespace
