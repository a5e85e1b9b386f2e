using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Attributes;
using LORVIVIO.Interop.Bugstar.Common;
using LORVIVIO.Interop.Bugstar.Organisation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Interop.Bugstar
{

    /// <summary>
    /// Represents a build on the Bugstar system. A build can be associated with multiple tests.
    /// A build can also be associated with a particular project.
    /// </summary>
    public sealed class BugstarBuild : BugstarObject
    {
        #region Constructors

        /// <summary>
        /// Initialise a new Build instance with an associated connection.
        /// </summary>
        /// <param name="connection">
        /// Bugstar connection to associate the new Build instance with.
        /// </param>
        public BugstarBuild( BugstarConnection connection )
            : base( connection )
        {
        }

        /// <summary>
        /// Initialise a new Build instance with an associated connection and
        /// initial data provided in an XElement instance.
        /// </summary>
        /// <param name="connection">
        /// Bugstar connection to associate the new Build instance with.
        /// </param>
        /// <param name="buildElement">
        /// XML element retrieved from the Bugstar RESTful API containing a build.
        /// </param>
        public BugstarBuild( BugstarConnection connection, XElement buildElement )
            : base( connection )
        {
            this.Deserialise( buildElement );
        }

        /// <summary>
        /// Creates a build not yet read from the service, so Id is left at its base default. The
        /// connection comes from the project, so project must not be null.
        /// </summary>
        public BugstarBuild( Project project, string buildName, DateTime buildDate, string buildInfo, uint platformId )
            : base( project.Connection )
        {
            this.BuildName = buildName;
            this.BuildDate = buildDate;
            this.BuildInfo = buildInfo;
            this.PlatformId = platformId;
            this.Project = project;
        }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// Name of the build.
        /// </summary>
        public string BuildName
        {
            get;
            set;
        }

        public DateTime BuildDate
        {
            get;
            set;
        }

        public string BuildInfo
        {
            get;
            set;
        }

        public uint PlatformId
        {
            get;
            set;
        }

        public Project Project
        {
            get;
            private set;
        }

        /// <summary>
        /// The query is relative to the owning project, giving "Builds/{Id}" under it. This throws
        /// when Project is null, which happens for builds made by the XElement constructor.
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                BugstarQueryBuilder builder = new BugstarQueryBuilder(Project.Query);
                builder.RelativeQuery = String.Format("{0}/{1}", "Builds", Id);
                return builder.ToQuery();
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Returns an empty list when the response has no "builds" root, never null. Each item is
        /// read from a "builds" element nested inside that root.
        /// </summary>
        public static IEnumerable<BugstarBuild> GetBuilds(Project project)
        {
            BugstarQueryBuilder builder = new BugstarQueryBuilder(project.Query);
            builder.RelativeQuery = "Builds";
            XDocument xml = project.Connection.RunQueryWithXmlResult(builder.ToQuery());

            var builds = new List<BugstarBuild>();
            var xmlBuilds = xml.Element("builds")?.Elements("builds");
            if (xmlBuilds != null)
            {
                foreach (var xmlBuild in xmlBuilds)
                {
                    // These builds get the connection and the owning Project.
                    builds.Add(new BugstarBuild(project.Connection, xmlBuild) { Project = project });
                }
            }
            return builds;
        }

        public static BugstarBuild GetBuildByName(Project project, string name)
        {
            var builds = GetBuilds(project);
            // Name matching ignores case and the first match wins when names repeat. A build with
            // no buildId element has a null BuildName, which makes this comparison throw.
            return builds.FirstOrDefault(b => b.BuildName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Serialisation/Deserialisation
        /// <summary>
        /// Serialise the object into an XDocument.
        /// </summary>
        /// <returns>
        /// XDocument containing the Build instance.
        /// </returns>
        public XDocument Serialise()
        {
            XDocument doc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"), this.SerialiseIntoElement());
            return doc;
        }

        /// <summary>
        /// Serialise the Build instance into an XML element.
        /// </summary>
        public XElement SerialiseIntoElement()
        {
            // The build name is written under "buildId", matching what Deserialise reads.
            // BuildDate is written in the XElement default XML date format.
            return new XElement("build",
                new XElement("id", Id),
                new XElement("buildId", BuildName),
                new XElement("buildDate", BuildDate),
                new XElement("buildInfo", BuildInfo),
                new XElement("platformId", PlatformId)
                );
        }

        /// <summary>
        /// Only elements that are present overwrite properties, so values already set stay in place
        /// when the XML omits them.
        /// </summary>
        protected override void Deserialise( XElement xmlBuildElement )
        {
            // Shared.
            base.Deserialise(xmlBuildElement);

            // Build specific.
            XElement xmlBuild = xmlBuildElement.Element("buildId");
            if (null != xmlBuild)
            {
                this.BuildName = xmlBuild.Value;
            }
            XElement xmlBuildDate = xmlBuildElement.Element("buildDate");
            if (null != xmlBuildDate)
            {
                // Parsed using the current culture. A value in an unexpected format throws
                // FormatException.
                this.BuildDate = DateTime.Parse(xmlBuildDate.Value);
            }
            XElement xmlBuildInfo = xmlBuildElement.Element("buildInfo");
            if (null != xmlBuildInfo)
            {
                this.BuildInfo = xmlBuildInfo.Value;
            }
            XElement xmlBuildPlatform = xmlBuildElement.Element("platformId");
            if (null != xmlBuildPlatform)
            {
                // Throws on a negative, non-numeric or out-of-range value instead of defaulting to
                // zero.
                this.PlatformId = UInt32.Parse(xmlBuildPlatform.Value);
            }
        }

        #endregion Serialisation/Deserialisation
    }

} // namespace LORVIVIO.Interop.Bugstar
