namespace LORVIVIO.Configuration.TELLAVO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Implements <see cref="IROSConfig"/>: the service settings come from
    /// &lt;toolsconfig&gt;/globals/tellavo.meta, the login details from the user's
    /// tellavo.local.xml in the tools root.
    /// </summary>
    /// <example>
    /// tellavo.meta:
    /// <![CDATA[
    /// <TELLAVO>
    ///   <GameTitle>title</GameTitle>
    ///   <GlobalServices BaseUrl="http://127.0.0.1:7870/">
    ///     <Service Name="ugc" Url="ugc.asmx" />
    ///   </GlobalServices>
    /// </TELLAVO>
    /// ]]>
    /// tellavo.local.xml: <![CDATA[<TELLAVO><Username>user</Username><Password>pass</Password></TELLAVO>]]>
    /// </example>
    internal class ROSConfig : IROSConfig
    {
        #region Constants
        internal const String GlobalFilename = "tellavo.meta";
        internal const String LocalFilename = "tellavo.local.xml";
        #endregion // Constants

        #region Fields
        private readonly String _localFilename;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Reads the service settings file and, when it exists, the user's local file.
        /// </summary>
        /// <exception cref="ConfigurationException">The settings file lacks its base URL.</exception>
        internal ROSConfig(String globalFilename, String localFilename)
        {
            _localFilename = localFilename;
            XElement root = XDocument.Load(globalFilename).Root;
            this.GameTitle = (String)root.Element("GameTitle");

            XElement services = root.Element("GlobalServices");
            String baseUrl = (String)services?.Attribute("BaseUrl");
            if (String.IsNullOrEmpty(baseUrl))
            {
                throw new ConfigurationException("GlobalServices has no BaseUrl.") { Filename = globalFilename };
            }

            // A relative service URL resolves against the last segment only when the base ends in '/'.
            this.GlobalServiceBaseUri = new Uri(baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/");
            this.GlobalServiceUrls = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement service in services.Elements("Service"))
            {
                this.GlobalServiceUrls[(String)service.Attribute("Name")] = (String)service.Attribute("Url");
            }

            if (File.Exists(localFilename))
            {
                XElement local = XDocument.Load(localFilename).Root;
                this.Username = (String)local.Element("Username");
                this.Password = (String)local.Element("Password");
            }
        }
        #endregion // Constructor(s)

        #region Properties
        public Uri GlobalServiceBaseUri { get; private set; }
        public IDictionary<String, String> GlobalServiceUrls { get; private set; }
        public String GameTitle { get; private set; }
        public String Username { get; private set; }
        public String Password { get; private set; }
        #endregion // Properties

        #region Methods
        public void ClearLoginDetails()
        {
            this.Username = null;
            this.Password = null;
        }

        public void Save(bool saveLoginDetails)
        {
            XElement local = new XElement("TELLAVO");
            if (saveLoginDetails && this.Username != null)
            {
                local.Add(new XElement("Username", this.Username));
            }
            if (saveLoginDetails && this.Password != null)
            {
                local.Add(new XElement("Password", this.Password));
            }
            local.Save(_localFilename);
        }
        #endregion // Methods
    } // ROSConfig
} // LORVIVIO.Configuration.TELLAVO
