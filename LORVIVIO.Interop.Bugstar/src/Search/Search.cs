using System;
using System.Collections.Generic;
using System.Xml.Linq;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Common;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Interop.Bugstar.Search
{
    /// <summary>
    /// A saved bug search that a user has access to on the Bugstar web service.
    /// </summary>
    public class Search : BugstarObject
    {
        #region Properties
        /// <summary>
        /// Bugstar REST query for this search: "&lt;user query&gt;/Bugs/Searches/&lt;id&gt;".
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                return new BugstarQueryBuilder(User.Query)
                {
                    RelativeQuery = String.Format("{0}/{1}/{2}", Commands.BugstarBugs, Commands.BugstarSearches, this.Id)
                }.ToQuery();
            }
        }

        /// <summary>
        /// Gets the user this search belongs to.
        /// </summary>
        public User User
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the search name.
        /// </summary>
        public String Name
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the search description.
        /// </summary>
        public String Description
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; from a search XML element.
        /// </summary>
        public Search(User user, XElement xmlElement)
            : base(user.Connection)
        {
            this.User = user;
            this.Deserialise(xmlElement);
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Returns the bugs the search finds, with the given comma separated fields filled in.
        /// </summary>
        public IList<Bug> GetBugs(String fields)
        {
            return (this.User.Project.GetBugsBySearchId(this.Id, fields));
        }

        /// <summary>
        /// Returns the path, relative to a user's query, that lists the searches of a type.
        /// </summary>
        public static String GetSearchQueryString(SearchType type)
        {
            switch (type)
            {
                case SearchType.Graph:
                    return (Commands.BugstarGraphs);
                case SearchType.RestReportInstance:
                    return (Commands.BugstarReports);
                case SearchType.PublicSearch:
                    return (String.Format("{0}/{1}", Commands.BugstarBugs, Commands.BugstarSearches));
                default:
                    throw new ArgumentException(String.Format("Unsupported search type '{0}' encountered while attempting to perform search.", type));
            }
        }

        protected override void Deserialise(XElement xmlElement)
        {
            base.Deserialise(xmlElement);

            XElement nameElem = xmlElement.Element("name");
            if (null != nameElem)
                this.Name = nameElem.Value;

            XElement descriptionElem = xmlElement.Element("description");
            if (null != descriptionElem)
                this.Description = descriptionElem.Value;
        }
        #endregion // Methods
    }
} // LORVIVIO.Interop.Bugstar.Search namespace
