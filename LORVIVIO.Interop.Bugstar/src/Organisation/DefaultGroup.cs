using System;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Common;

namespace LORVIVIO.Interop.Bugstar.Organisation
{
    /// <summary>
    /// A project's default group: an actor bugs can be assigned to until a person takes them.
    /// </summary>
    public class DefaultGroup : Actor
    {
        #region Properties
        /// <summary>
        /// Bugstar REST query for this group: "&lt;project query&gt;/Defaults/&lt;id&gt;".
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                return new BugstarQueryBuilder(this.Project.Query)
                {
                    RelativeQuery = String.Format("{0}/{1}", Commands.BugstarDefaults, this.Id)
                }.ToQuery();
            }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; from a default group XML element.
        /// </summary>
        public DefaultGroup(Project project, XElement xmlElement)
            : base(project)
        {
            this.Deserialise(xmlElement);
        }
        #endregion // Constructor(s)

        #region Static Methods
        /// <summary>
        /// Returns the project's default group with the given id, or null when there is none.
        /// </summary>
        public static DefaultGroup GetDefaultById(Project project, uint id)
        {
            return (project.GetDefaultsGroupsList().FirstOrDefault(item => item.Id == id));
        }
        #endregion // Static Methods

        #region Methods
        protected override void Deserialise(XElement xmlElement)
        {
            base.Deserialise(xmlElement);

            XElement nameElem = xmlElement.Element("name");
            if (null != nameElem)
                this.Name = nameElem.Value;
        }
        #endregion // Methods
    }
} // LORVIVIO.Interop.Bugstar.Organisation namespace
