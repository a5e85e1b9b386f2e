/*
 * Models a build configuration (a build, the projects it spans and the bugs attached to it) and
 * moves it to and from the REST service as XML. Every constructor takes its connection from the
 * first project, so at least one project is required. Save serialises the object, POSTs it to the
 * Bugs/buildConfiguration query and builds a new instance from the response through the stream
 * constructor. That constructor must set Build before Deserialise runs. Deserialise appends to
 * Projects and Bugs by casting them to List, so both collections are expected to be List
 * instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Common;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Defines a Bugstar Build with multiple projects and multiple bugs
    /// </summary>
    public sealed class BuildConfiguration : BugstarObject
    {
        /// <summary>
        /// Constructs a new build with a single project
        /// </summary>
        /// <param name="project"></param>
        /// <param name="build"></param>
        public BuildConfiguration(Project project, BugstarBuild build)
            : this(new List<Project> { project })
        {
            // Assigned after the chained constructor runs, because that constructor leaves Build
            // null.
            Build = build;
        }

        /// <summary>
        /// Constructs a new build with multiple projects
        /// </summary>
        /// <param name="projects"></param>
        public BuildConfiguration(IEnumerable<Project> projects)
            : base(projects.First().Connection)
        {
            this.Projects = projects;
            // Bugs starts as an empty List so that Deserialise can append to it.
            this.Bugs = new List<Bug>();
        }

        /// <summary>
        /// Constructs a new build from a stream
        /// </summary>
        /// <param name="stream"></param>
        public BuildConfiguration(Project project, Stream stream)
            : this(new List<Project> { project })
        {
            // Expects a buildConfiguration root element; without it, root is null and the next
            // lookup throws.
            XDocument doc = XDocument.Load(stream);
            XElement root = doc.Element("buildConfiguration");
            XElement buildRoot = root.Element("build");
            if (buildRoot != null)
            {
                // Build is set here, before Deserialise, because Deserialise does not read the
                // build element and only logs when Build is missing.
                this.Build = new BugstarBuild(this.Connection, buildRoot);
            }
            this.Deserialise(root);
        }

        /// <summary>
        /// Associated projects
        /// </summary>
        public IEnumerable<Project> Projects { get; private set; }

        /// <summary>
        /// Associated bugs
        /// </summary>
        public IEnumerable<Bug> Bugs { get; private set; }

        /// <summary>
        /// Associated build
        /// </summary>
        public BugstarBuild Build { get; private set; }

        /// <summary>
        /// Is the buildconfig searchable live
        /// </summary>
        public long Searchable { get; set; }

        /// <summary>
        /// Returns a query for this build configuration
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                BugstarQueryBuilder query = new BugstarQueryBuilder(this.Connection.RESTService);
                // The relative path resolves to Bugs/buildConfiguration on the connection's REST
                // service, and Save uses it as the POST target.
                query.RelativeQuery = String.Format("{0}/{1}"
                    , "Bugs", "buildConfiguration");
                return (query.ToQuery());
            }
        }

        /// <summary>
        /// Serialises a Build Configuration to xml
        /// </summary>
        /// <returns></returns>
        public XDocument Serialise()
        {
            // A zero Searchable becomes null content, which LINQ to XML drops, so the searchable
            // element is written only for non-zero values.
            XElement searchable = (this.Searchable == 0 ? null : new XElement("searchable", this.Searchable));

            // Build must be set, because its element is produced first. Projects and bugs are
            // written as their ids only, for example <project>12</project>.
            XDocument xml = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XElement("buildConfiguration",
                    this.Build.SerialiseIntoElement(),
                    new XElement("projects",
                        from p in this.Projects
                        select
                        new XElement("project", p.Id)
                        ),
                    new XElement("bugs",
                        from b in this.Bugs
                        select
                        new XElement("bug", b.Id)
                    ),
                    searchable
                ));
            return xml;
        }

        /// <summary>
        /// Saves this build configuration and reads back the saved configuration.
        /// </summary>
        /// <returns></returns>
        public bool Save(out BuildConfiguration savedConfig)
        {
            BugstarQueryBuilder query = new BugstarQueryBuilder(this.Query);
            XDocument xml = this.Serialise();

            using (MemoryStream stream = new MemoryStream())
            {
                xml.Save(stream);
                // The saved XML bytes are decoded as UTF-8 text because the query carries its body
                // as a string.
                string data = Encoding.UTF8.GetString(stream.ToArray());
                query.Data = data;
                query.Method = RequestMethod.POST;

                BugstarQuery requestQuery = query.ToQuery();
                savedConfig = null;
                try
                {
                    using (Stream responseStream = Connection.RunQuery(requestQuery))
                    {
                        using (MemoryStream memStream = new MemoryStream())
                        {
                            // The response is copied in 2048-byte chunks until Read returns 0. The
                            // copy is then rewound to position 0 so that XDocument.Load in the
                            // stream constructor reads from the start.
                            byte[] buffer = new byte[2048];
                            int len;
                            while ((len = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                memStream.Write(buffer, 0, len);
                            }

                            responseStream.Close();

                            memStream.Seek(0, SeekOrigin.Begin);

                            // The response is parsed against the first project, which supplies the
                            // new instance's connection.
                            savedConfig = new BuildConfiguration(this.Projects.First(), memStream);
                        }
                    }
                }
                catch (Exception ex)
                {

                    // Any failure in the request or the parsing is logged and leaves savedConfig
                    // null, so the method returns false instead of throwing.
                    BugstarConnection.Log.ToolException(ex, "Failed to read back build config data");
                }
            }

            return savedConfig != null;
        }

        /// <summary>
        /// Deserialises a BuildConfiguration from xml
        /// </summary>
        /// <param name="xmlBuildConfigElem"></param>
        protected override void Deserialise(XElement xmlBuildConfigElem)
        {
            if (this.Build == null)
            {
                BugstarConnection.Log.ToolException(new Exception("Deserialize does not set the build object.  It must be constructed with a valid build."), "Deserialize does not set the build object.  It must be constructed with a valid build.");
            }

            XElement projects = xmlBuildConfigElem.Element("projects");
            if (projects != null)
            {
                // uint.Parse throws on a non-numeric project id, and that exception is not caught
                // here.
                List<uint> projectIds = (from p in projects.Elements("project") select uint.Parse(p.Value)).ToList();
                foreach (uint id in projectIds)
                {
                    // The list of known ids is rebuilt on every pass. For example, ids 3 and 3
                    // against existing Projects {3} add nothing.
                    if (!(from p in this.Projects select p.Id).ToList().Contains(id))
                    {
                        ((List<Project>)this.Projects).Add(Project.GetProjectById(this.Connection, id));
                    }
                }
            }

            XElement bugs = xmlBuildConfigElem.Element("bugs");
            if (bugs != null)
            {
                List<string> bugIds = (from p in bugs.Elements("bug") select p.Value).ToList();
                // Every listed bug is appended with no duplicate check and is looked up through
                // the first project.
                bugIds.ForEach(id => ((List<Bug>)this.Bugs).Add(Bug.GetBugById(this.Projects.First(), uint.Parse(id))));
            }

            XElement searchable = xmlBuildConfigElem.Element("searchable");
            if (searchable != null)
            {
                // Int64.Parse throws if the searchable text is not a whole number.
                this.Searchable = Int64.Parse(searchable.Value);
            }
        }
    }
}
