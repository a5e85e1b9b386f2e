/*
 * Models one component of a Bugstar project: it reads a component from XML, either an XElement or
 * an XmlNode, and fetches one over REST by id. Deserialising keeps only the parent's id. Parent
 * resolves that id lazily through GetComponentById against the owning project and caches the
 * result, and FullName walks the chain of parents upward. Query and GetComponentById build the
 * same relative path, the components command followed by the id, on top of the project's query.
 * Both constructors set Project first, and Query and Parent depend on it.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using LORVIVIO.Base.Net;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Bugstar.Common;

///
/// REST API implementation for Bugstar.
/// 
namespace LORVIVIO.Interop.Bugstar.Organisation
{
    public class Component : BugstarObject
    {
        #region Members
        /// <summary>
        /// Log context passed with every exception GetComponentById logs.
        /// </summary>
        private static readonly string LOG_CTX = "Bugstar:Component";
        /// <summary>
        /// Cached parent, filled by the Parent getter or by the internal setter.
        /// </summary>
        private Component m_parent;
        /// <summary>
        /// Written only while deserialising; it stays 0 when the XML has no parentId element.
        /// </summary>
        private uint m_parentId;
        #endregion // Members

        #region Properties
        /// <summary>
        /// Bugstar REST query for this component.
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                // For id 42 the relative part is the components command, then "/42".
                return new BugstarQueryBuilder(this.Project.Query)
                {
                    RelativeQuery = String.Format("{0}/{1}", 
                    Common.Commands.BugstarComponents,
                    Id.ToString())
                }.ToQuery();
            }
        }

        public Project Project
        {
            get;
            protected set;
        }

        public string Name
        {
            get;
            protected set;
        }

        public string FullName
        {
            get
            {
                string returnName = Name;
                // Example: "Audio" under "Engine" under "Game" yields "Game : Engine : Audio";
                // each ancestor not yet cached costs one REST lookup.
                for (Component parent = Parent; null != parent; parent = parent.Parent)
                {
                    returnName = parent.Name + " : " + returnName;
                }
                return returnName;
            }
        }

        public string Description
        {
            get;
            protected set;
        }

        public Component Parent
        {
            get
            {
                // A failed lookup returns null, so m_parent stays null and the next read tries
                // again.
                if (null == m_parent && 0 != m_parentId)
                {
                    m_parent = GetComponentById(this.Project, m_parentId);
                }
                return m_parent;
            }
            // Assigning here does not change ParentId.
            internal set
            {
                // Lets the project link components it has already read, without a lookup.
                m_parent = value;
            }
        }

        /// <summary>
        /// Id of the parent component; 0 when the component has none.
        /// </summary>
        public uint ParentId
        {
            get { return m_parentId; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public Component(Project project):
        base(project.Connection)
        {
            // Set before any deserialising, because Query and Parent both go through the project.
            this.Project = project;
        }

        /// <summary>
        /// Constructor; from a component XML element.
        /// </summary>
        public Component(Project project, XElement xmlElement)
            : this(project)
        {
            // Runs after this(project), so Project is already available while parsing.
            this.Deserialise(xmlElement);
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Like the XmlNode overload, but a parentId that is not a number leaves no parent.
        /// </summary>
        protected override void Deserialise(XElement xmlElement)
        {
            // The base fields are read first, then the component's own elements.
            base.Deserialise(xmlElement);

            XElement nameElem = xmlElement.Element("name");
            // A missing element leaves the previous value, which is null for a new component.
            if (null != nameElem)
                this.Name = nameElem.Value;

            XElement descriptionElem = xmlElement.Element("description");
            if (null != descriptionElem)
                this.Description = descriptionElem.Value;

            XElement parentIdElem = xmlElement.Element("parentId");
            // TryParse writes 0 on failure, so "abc" gives ParentId 0.
            if (null != parentIdElem)
                uint.TryParse(parentIdElem.Value, out m_parentId);
        }

        /// <summary>
        /// GetComponentById uses this overload.
        /// </summary>
        public override void Deserialise(XmlNode node)
        {
            base.Deserialise(node);

            XmlNode nameNode = node.SelectSingleNode("name");
            if (null != nameNode)
            {
                this.Name = nameNode.InnerText;
            }

            XmlNode descriptionNode = node.SelectSingleNode("description");
            if (null != descriptionNode)
            {
                this.Description = descriptionNode.InnerText;
            }

            XmlNode parentNode = node.SelectSingleNode("parentId");
            if (null != parentNode)
            {
                // uint.Parse throws for text like "abc" or "-1"; inside GetComponentById that
                // exception is caught, logged, and null is returned.
                m_parentId = uint.Parse(parentNode.InnerText);
            }
        }
        #endregion // Methods

        #region Static methods
        /// <summary>
		/// Gets component using a id and project
		/// </summary>
		/// <param name="project">Project that the component is related to</param>
		/// <param name="id">Component id</param>
		/// <returns></returns>
        public static Component GetComponentById(Project project, uint id)
        {
            // Stays null if the stream is null, the root is not /component, or any step throws.
            Component returnComponent = null;
            try
            {
                // Build the query
                BugstarQueryBuilder bqb = new BugstarQueryBuilder(project.Query);
                bqb.RelativeQuery = String.Format("{0}/{1}", Common.Commands.BugstarComponents, id.ToString());
                BugstarQuery bq = bqb.ToQuery();

                // Run the query
                using (System.IO.Stream s = project.Connection.RunQuery(bq))
                {
                    if (null != s)
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(s);
                        // The response must have component as its root element.
                        XmlNode component = xmlDoc.SelectSingleNode("/component");
                        if (null != component)
                        {
                            returnComponent = new Component(project);
                            returnComponent.Deserialise(component);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than rethrown, so callers see only a null result.
                BugstarConnection.Log.ExceptionCtx(
                    LOG_CTX, ex, "Unhandled exception while getting information for team '{0}'.", id);
            }

            return returnComponent;
        }
		#endregion // Static methods
    }

} // LORVIVIO.Interop.Bugstar.Organisation namespace
