using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Common;
using LORVIVIO.Interop.Bugstar.Attributes;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Interop.Bugstar.Search
{
    /// <summary>
    /// A group of bugs that a user keeps on the Bugstar web service.
    /// </summary>
    public class Group : BugstarObject
    {
        #region Properties
        /// <summary>
        /// Bugstar REST query for this group: "&lt;user query&gt;/Bugs/Groups/&lt;id&gt;".
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                return new BugstarQueryBuilder(User.Query)
                {
                    RelativeQuery = String.Format("{0}/{1}/{2}", Commands.BugstarBugs, Commands.BugstarGroups, this.Id)
                }.ToQuery();
            }
        }

        /// <summary>
        /// Gets the user this group belongs to.
        /// </summary>
        public User User
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the group name.
        /// </summary>
        public String Name
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; from a group XML element.
        /// </summary>
        public Group(User user, XElement xmlElement)
            : base(user.Connection)
        {
            this.User = user;
            this.Deserialise(xmlElement);
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Returns the bugs in the group, with the given comma separated fields filled in.
        /// </summary>
        public IList<Bug> GetBugs(String fields)
        {
            return (this.User.Project.GetBugsByGroupId(this.Id, fields));
        }

        /// <summary>
        /// Returns the bugs in the group, with the given fields filled in.
        /// </summary>
        public IList<Bug> GetBugs(IEnumerable<BugField> fields)
        {
            return GetBugs(String.Join(",", fields.Select(item => item.GetBugstarData())));
        }

        protected override void Deserialise(XElement xmlElement)
        {
            base.Deserialise(xmlElement);

            XElement nameElem = xmlElement.Element("name");
            if (null != nameElem)
                this.Name = nameElem.Value;
        }
        #endregion // Methods
    }
} // LORVIVIO.Interop.Bugstar.Search namespace
