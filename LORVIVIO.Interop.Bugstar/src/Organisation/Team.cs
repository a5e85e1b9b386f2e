using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using System.IO;
using LORVIVIO.Base.Net;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Bugstar.Common;

namespace LORVIVIO.Interop.Bugstar.Organisation
{
    /// <summary>
    /// Bugstar team.
    /// </summary>
    public class Team : Actor
    {
        #region Members
        /// <summary>
        /// Context tag for this class's log entries.
        /// </summary>
        private static readonly string LOG_CTX = "Bugstar:Team";
        private Team m_parent;
        /// <summary>
        /// 0 means no parent: either this is the project's root team or parentId was absent.
        /// </summary>
        private uint m_parentId;
		#endregion // Members

		#region Properties
		/// <summary>
		/// Teams REST API command URI.
		/// </summary>
		public override IRestQuery Query
		{
			get
			{
				// Resolves the relative path against the project's query URI.
				return (new BugstarQueryBuilder(this.Project.Query) {
					RelativeQuery = Commands.BugstarTeams + "/" + Id.ToString() }.ToQuery());
			}
		}

		/// <summary>
        /// Gets the team that owns this team. If this is null then this team is the root team for the project
        /// </summary>
        public Team Parent
        {
            get
            {
                // The lookup is a network call. If it fails, m_parent stays null and the next
                // access tries again.
                if (null == m_parent && 0 != m_parentId)
                {
                    // Attempt to look up the parent
                    m_parent = GetTeamById(this.Project, m_parentId);
                }
                return m_parent;
            }
        }
        #endregion // Properties

        #region Constructors
        public Team(Project project)
            : base(project)
        {
        }
        /// <summary>
        /// Expects a document whose root element is "team".
        /// </summary>
        public Team(Project project, XDocument xmlTeamDocument)
            : base(project)
        {
            XElement teamNode = xmlTeamDocument.Element("team");
            this.Deserialise(teamNode);
        }

        /// <summary>
        /// Constructor; from a team XML element.
        /// </summary>
        public Team(Project project, XElement xmlTeamElem)
            : base(project)
        {
            this.Deserialise(xmlTeamElem);
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// A parentId that is not a number is ignored here, leaving no parent. The XmlNode overload
        /// throws instead.
        /// </summary>
        protected override void Deserialise(XElement xmlTeamElem)
        {
            // Parse the basic properties via the base class
            base.Deserialise(xmlTeamElem);

            // Now attempt to pull out the bits that are unique to the team class
            XElement nameElem = xmlTeamElem.Element("name");
            if (null != nameElem)
            {
                this.Name = nameElem.Value;
            }

            XElement parentIdElem = xmlTeamElem.Element("parentId");
            if (null != parentIdElem)
            {
                uint.TryParse(parentIdElem.Value, out m_parentId);
            }
        }

        public override void Deserialise(XmlNode node)
        {
            // Parse the basic properties via the base class
            base.Deserialise(node);

            XmlNode nameNode = node.SelectSingleNode("name");
            if (null == nameNode)
            {
                // In this overload a team without a name is rejected; the XElement overload allows
                // it.
                throw (new ArgumentException("Name node missing for team."));
            }
            Name = nameNode.InnerText;

            XmlNode parentNode = node.SelectSingleNode("parentId");
            if (null != parentNode)
            {
                // Throws on a non-numeric or negative value.
                m_parentId = uint.Parse(parentNode.InnerText);
            }
        }

        /// <summary>
        /// Gets team using a id and project
        /// </summary>
        /// <param name="id">Teams id</param>
        /// <param name="project">Project that the team is related to</param>
        /// <returns></returns>
        public static Team GetTeamById(Project project, uint id)
        {
            // Returns null when the reply is empty, has no "team" root, or any step throws; the
            // exception is logged rather than rethrown.
            Team returnTeam = null;
            try
            {
                // Build the query
                BugstarQueryBuilder bqb = new BugstarQueryBuilder(project.Query);
                // Gives "<project query>/Teams/<id>".
                bqb.RelativeQuery = String.Join("/", new string[] { Commands.BugstarTeams, id.ToString() });
                BugstarQuery bq = bqb.ToQuery();

                // Run the query
                using (System.IO.Stream s = project.Connection.RunQuery(bq))
                {
                    if (null != s)
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(s);
                        XmlNode team = xmlDoc.SelectSingleNode("/team");
                        if (null != team)
                        {
                            returnTeam = new Team(project);
                            returnTeam.Deserialise(team);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The shared static log is used here, since this method has no instance.
                BugstarConnection.Log.ExceptionCtx(
                    LOG_CTX, ex, "Unhandled exception while getting information for team '{0}'.", id);
            }

            return returnTeam;
        }
        #endregion // Methods
    }

} // LORVIVIO.Interop.Bugstar.Organisation namespace
