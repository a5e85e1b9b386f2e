/*
 * Represents a mission record from the Bugstar service. It is built from a project and filled by
 * Deserialise from a "mission" XML element. Query places the mission at MissionsV2/{Id} under the
 * project's query, and the GetBugs and GetBugsAsync overloads append "Bugs" to that path, so the
 * inherited Id must be set before bugs are fetched. Deserialise reads optional text and number
 * fields and requires singleplayer, inactive and checkpoints elements. It also sorts the
 * checkpoints, checks that their orderings are consecutive, and derives any projected attempt
 * figure left at zero. GetMissionById wraps the fetch and logs failures instead of throwing them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Common;
using LORVIVIO.Interop.Bugstar.Organisation;
using LORVIVIO.Interop.Bugstar.Attributes;
using System.IO;

namespace LORVIVIO.Interop.Bugstar.Game
{

    /// <summary>
    /// Represents a Bugstar Game Design Mission
    /// </summary>
    public class Mission : BugstarObject, IComparable<Mission>, IEquatable<Mission>
    {
        #region Constants

        #region Log Context Constants
        /// <summary>
        /// Context tag passed to the logger when GetMissionById catches an exception.
        /// </summary>
        private const string LogCtx = "Bugstar:Mission";
        #endregion // Log Context Constants

        #endregion // Constants

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="Mission"/> class.
        /// </summary>
        /// <param name="project"></param>
        public Mission(Project project)
            : base(project.Connection)
        {
            this.Project = project;
            // Checkpoints starts as an empty array rather than null, so code that enumerates it
            // works on a mission that was never deserialised. Deserialise replaces the array.
            this.Checkpoints = new MissionCheckpoint[0];
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Mission"/> class from xml.
        /// </summary>
        /// <param name="xmlElement"></param>
        public Mission(Project project, XElement xmlElement)
            : this(project)
        {
            // Runs after this(project) has set Project and the empty Checkpoints. Any
            // InvalidDataException or parse exception from Deserialise leaves this constructor, so
            // no half-read mission is returned.
            this.Deserialise(xmlElement);
        }

        #endregion // Constructor(s)

        #region Properties

        /// <summary>
        /// </summary>
        public bool Active { get; protected set; }

        /// <summary>
        /// </summary>
        public MissionCheckpoint[] Checkpoints { get; protected set; }

        /// <summary>
        /// </summary>
        public String Description { get; protected set; }

        /// <summary>
        /// </summary>
        public String Issues { get; protected set; }

        /// <summary>
        /// </summary>
        public String MissionId { get; protected set; }

        /// <summary>
        /// </summary>
        public String Name { get; protected set; }

        /// <summary>
        /// </summary>
        public Project Project { get; protected set; }

        /// <summary>
        /// </summary>
        public float ProjectedAttempts { get; protected set; }

        /// <summary>
        /// </summary>
        public float ProjectedAttemptsMax { get; protected set; }

        /// <summary>
        /// </summary>
        public float ProjectedAttemptsMin { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                // The builder starts from the project's query, so the mission path nests under the
                // project.
                BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Project.Query);
                // For an Id of 42 the relative part becomes "MissionsV2/42". GetMissionById builds
                // the same path from its id argument.
                qb.RelativeQuery = String.Format("{0}/{1}", "MissionsV2", this.Id);
                return (qb.ToQuery());
            }
        }

        /// <summary>
        /// </summary>
        public String ScriptName { get; protected set; }

        /// <summary>
        /// </summary>
        public bool Singleplayer { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public String StoryDescription { get; protected set; }

        /// <summary>
        /// </summary>
        public UInt32 Variant { get; protected set; }

        #endregion

        #region Static Controller Methods

        /// <summary>
        /// Static controller method to retrieve a mission by its Bugstar Id (not the named mission id).
        /// </summary>
        /// <param name="project"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Mission GetMissionById(Project project, UInt32 id)
        {
            // Stays null when the response has no "mission" root element or when anything in the
            // try block throws.
            Mission mission = null;
            try
            {
                BugstarQueryBuilder qb = new BugstarQueryBuilder(project.Query);
                qb.RelativeQuery = String.Format("{0}/{1}", "MissionsV2", id);
                BugstarQuery query = qb.ToQuery();
                // Blocking call. Network errors and failures inside the Mission constructor are
                // caught below rather than passed to the caller.
                XDocument doc = project.Connection.RunQueryWithXmlResult(query);
                XElement missionElem = doc.Element("mission");
                if (null != missionElem)
                    mission = new Mission(project, missionElem);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so callers only see a null result and
                // must check for it.
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting information for team '{0}'.", id);
            }
            return (mission);
        }

        #endregion // Static Controller Methods

        #region Retrieveal Methods

        /// <summary>
        /// Retrieves a list of bugs that are identified as having something to do with this mission.
        /// The query is made so that things like pagination don't come into it to reduce the cost
        /// of the request of what could be 1000s of bugs. The only required field is the id but
        /// more fields may be requested depending on the use case with the default being an id.
        /// </summary>
        /// <returns>Collection of bugs relating to the entity</returns>
        public List<Bug> GetBugs()
        {
            // With no fields given, only "Id" is requested, which keeps the response small.
            return GetBugs("Id");
        }
        public List<Bug> GetBugs(string fields)
        {
            List<Bug> bugs = new List<Bug>();

            // Starting from this.Query makes the final path MissionsV2/{Id}/Bugs.
            BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Query);
            qb.RelativeQuery = "Bugs";
            // No page or pageSize parameters are sent, so a single request returns whatever the
            // server gives for the mission in one response.
            qb.Parameters.Add("fields", fields);

            BugstarQuery query = qb.ToQuery();
            XDocument doc = this.Connection.RunQueryWithXmlResult(query);
            foreach (XElement element in doc.XPathSelectElements("bugs/bug"))
            {
                // Each bugs/bug element becomes a Bug bound to this mission's project, not to the
                // mission itself.
                Bug bug = new Bug(this.Project, element);
                bugs.Add(bug);
            }

            return bugs;
        }
        public List<Bug> GetBugs(IEnumerable<BugField> fields)
        {
            // Each field maps to the string from its BugstarData attribute, and the strings are
            // joined with commas into the same fields parameter that the string overload sends.
            String fieldsString = String.Join(",", fields.Select(item => item.GetBugstarData()));
            return GetBugs(fieldsString);
        }

        /// <summary>
        /// Retrieves bugs which are found within the bounds of this gamespace asynchronously (See GetBugs above).
        /// This method hides all of the pagination logic which is against bugstars session because it
        /// returns a maximum of 2000 items per session.
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        public System.Threading.Tasks.Task<List<Bug>> GetBugsAsync(IEnumerable<BugField> fields)
        {
            // Same field-to-string joining as the synchronous overload, then hands off to the
            // paging version below.
            return GetBugsAsync(string.Join(",", fields.Select(item => item.GetBugstarData())));
        }
        public async System.Threading.Tasks.Task<List<Bug>> GetBugsAsync(string fields)
        {
            List<Bug> bugs = new List<Bug>();
            // Pages are zero-based here. The first request asks for page 0.
            int currentPage = 0;

            BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Query);
            qb.RelativeQuery = "Bugs";
            qb.Parameters.Add("fields", fields);
            qb.Parameters.Add("page", currentPage.ToString());
            // Each request asks for up to 1000 bugs. The loop keeps requesting pages until the
            // reported page count is reached.
            qb.Parameters.Add("pageSize", 1000.ToString());

            bool keepProcessing = true;
            while (keepProcessing)
            {
                BugstarQuery query = qb.ToQuery();
                // Reset on every pass and set true again only when another page remains. A
                // response without totalPages therefore ends the loop after one request.
                keepProcessing = false;

                // ConfigureAwait(false) means the code after the await may run on a thread-pool
                // thread rather than the caller's context. Nothing below depends on that context.
                XDocument doc = await this.Connection.RunQueryWithXmlResultAsync(query).ConfigureAwait(false);
                foreach (XElement element in doc.XPathSelectElements("bugs/bug"))
                {
                    Bug bug = new Bug(this.Project, element);
                    bugs.Add(bug);
                }

                XAttribute totalPagesAttr = doc.Element("bugs").Attribute("totalPages");
                if (totalPagesAttr != null)
                {
                    int totalPages = int.Parse(totalPagesAttr.Value);
                    // Worked example with totalPages 3: after page 0, 1 < 3 so page 1 is fetched;
                    // after page 1, 2 < 3 so page 2 is fetched; after page 2, 3 < 3 is false and
                    // the loop stops after three requests.
                    if ((currentPage + 1) < totalPages)
                    {
                        currentPage++;
                        // The indexer overwrites the existing "page" parameter instead of adding a
                        // second one. The same builder is then turned into the next query.
                        qb.Parameters["page"] = currentPage.ToString();
                        keepProcessing = true;
                    }
                }
            }
            return (bugs);
        }

        #endregion // Retrieveal Methods

        #region IComparable<Mission> Interface Methods

        /// <summary>
        /// Compare this <see cref="Mission"/> object with another.
        /// </summary>
        /// <param name="other">Other <see cref="Mission"/> object we compare against.</param>
        /// <returns>The comparison of the names; 1 if the other object is null.</returns>
        public int CompareTo(Mission other)
        {
            // String.Compare below uses the current culture's ordering, so the sort order of names
            // can differ between machines with different culture settings.
            if (null == other)
                return (1);
            // A null mission sorts before any mission; a null Name sorts before any non-null
            // Name.
            return (String.Compare(this.Name, other.Name));
        }
        #endregion // IComparable<Mission> Interface Methods

        #region IEquatable<Mission> Interface Methods

        /// <summary>
        /// See http://msdn.microsoft.com/en-gb/library/ms131187.aspx
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Mission other)
        {
            // Equality is whatever the base object decides and is not based on Name. Two missions
            // can compare as 0 in CompareTo and still not be Equal.
            return (base.Equals(other));
        }

        #endregion // IEquatable<Mission> Interface Methods

        #region BugstarObject Virtual Method Overrides


        /// <summary>
        /// Deserialises the <see cref="Mission"/> object from XML.
        /// </summary>
        /// <param name="node"></param>
        protected override void Deserialise(XElement node)
        {
            // The base object's fields are read first, before the mission-specific elements below.
            base.Deserialise(node);

            XElement nameElem = node.Element("name");
            // The optional elements below are only assigned when present. A missing one leaves the
            // property at its previous value, which is null for strings on a new mission.
            if (null != nameElem)
                this.Name = nameElem.Value;

            XElement descriptionElem = node.Element("description");
            if (null != descriptionElem)
                this.Description = descriptionElem.Value;

            XElement scriptNameElem = node.Element("scriptName");
            if (null != scriptNameElem)
                this.ScriptName = scriptNameElem.Value;

            XElement variantElem = node.Element("variantNumber");
            if (null != variantElem)
                this.Variant = UInt32.Parse(variantElem.Value);

            XElement issuesElem = node.Element("issues");
            if (null != issuesElem)
                this.Issues = issuesElem.Value;

            XElement storyDescriptionElem = node.Element("storyDescription");
            if (null != storyDescriptionElem)
                this.StoryDescription = storyDescriptionElem.Value;

            XElement missionIdElem = node.Element("missionId");
            if (null != missionIdElem)
                this.MissionId = missionIdElem.Value;

            // Zero here means either a missing element or an explicit 0. Both cases are replaced
            // by derived values once the checkpoints are read.
            XElement projectedAttemptsElem = node.Element("projectedAttempts");
            // The value is parsed as a float and keeps its fraction: "2.7" stays 2.7.
            if (null != projectedAttemptsElem)
                this.ProjectedAttempts = float.Parse(projectedAttemptsElem.Value, CultureInfo.InvariantCulture);

            XElement projectedAttemptsMinElem = node.Element("projectedAttemptsMin");
            if (null != projectedAttemptsMinElem)
                this.ProjectedAttemptsMin = float.Parse(projectedAttemptsMinElem.Value, CultureInfo.InvariantCulture);

            XElement projectedAttemptsMaxElem = node.Element("projectedAttemptsMax");
            if (null != projectedAttemptsMaxElem)
                this.ProjectedAttemptsMax = float.Parse(projectedAttemptsMaxElem.Value, CultureInfo.InvariantCulture);

            XElement singleplayerElem = node.Element("singleplayer");
            if (null == singleplayerElem)
            {
                // Debug.Fail only acts in DEBUG builds. The throw that follows happens in every
                // build.
                Debug.Fail("Bugstar mission data doesn't contain singleplayer node.");
                throw new InvalidDataException("Bugstar mission data doesn't contain singleplayer node.");
            }
            else
            {
                Boolean tempBool;
                // Boolean.TryParse accepts only "true" or "false", ignoring case and surrounding
                // whitespace, so a value such as "1" reaches the throw.
                if (Boolean.TryParse(singleplayerElem.Value, out tempBool))
                {
                    this.Singleplayer = tempBool;
                }
                else
                {
                    Debug.Fail("Bugstar mission data singleplayer node isn't a bool.");
                    throw new InvalidDataException("Bugstar mission data singleplayer node isn't a bool.");
                }
            }

            XElement isActiveElem = node.Element("inactive");
            if (null == isActiveElem)
            {
                Debug.Fail("Bugstar mission data doesn't contain inactive node.");
                throw new InvalidDataException("Bugstar mission data doesn't contain inactive node.");
            }
            else
            {
                Boolean tempInactive;
                if (Boolean.TryParse(isActiveElem.Value, out tempInactive))
                {
                    // The service sends an inactive flag, so it is inverted: "true" gives Active
                    // false.
                    this.Active = !tempInactive;
                }
                else
                {
                    Debug.Fail("Bugstar mission data inactive node isn't a bool.");
                    throw new InvalidDataException("Bugstar mission data inactive node isn't a bool.");
                }
            }

            // The element is required even when empty. An empty checkpoints element gives zero
            // checkpoints and uses the default attempt values further down.
            XElement checkpointsElem = node.Element("checkpoints");
            if (null == checkpointsElem)
            {
                Debug.Fail("Bugstar mission data doesn't contain checkpoints node.");
                throw new InvalidDataException("Bugstar mission data doesn't contain checkpoints node.");
            }
            else
            {
                List<MissionCheckpoint> loadedCheckpoints = new List<MissionCheckpoint>();
                foreach (XElement checkpointElem in checkpointsElem.Elements("checkpoint"))
                {
                    // Each checkpoint is built with this mission as its owner and reads its own
                    // Ordering and ProjectedAttempts from the element.
                    MissionCheckpoint checkpoint = new MissionCheckpoint(this, checkpointElem);
                    loadedCheckpoints.Add(checkpoint);
                }

                // Sorting first means the server may list checkpoints in any order. Only the set
                // of orderings is checked.
                this.Checkpoints = loadedCheckpoints.OrderBy(item => item.Ordering).ToArray();
                int? previousOrdering = null;
                foreach (MissionCheckpoint checkpoint in this.Checkpoints)
                {
                    if (previousOrdering.HasValue)
                    {
                        // After sorting, each ordering must be exactly one more than the previous
                        // one. Orderings 3,4,5 pass, while 0,2 or a duplicate pair 1,1 throws. The
                        // first value is not restricted.
                        long diff = Math.Abs(checkpoint.Ordering - previousOrdering.Value);
                        if (diff != 1)
                        {
                            Debug.Fail("Bugstar returned non-consecutive indices.");
                            throw new InvalidDataException("Bugstar returned non-consecutive indices.");
                        }
                    }
                    previousOrdering = (int)checkpoint.Ordering;
                }

                if (this.Checkpoints.Any())
                {
                    if (this.ProjectedAttempts == 0)
                    {
                        // Applies only when no positive figure was supplied. Example: checkpoint
                        // attempts 2, 1 and 3 give (6 - 3) + 1 = 4. Every checkpoint at 1 attempt
                        // gives 1.
                        this.ProjectedAttempts =
                            (this.Checkpoints.Sum(item => item.ProjectedAttempts) - this.Checkpoints.Count()) + 1;
                    }

                    if (this.ProjectedAttemptsMin == 0)
                    {
                        // Never below 1. With 4 attempts the minimum is 3, and with 1.5 it is
                        // Math.Max(1, 0.5) = 1.
                        this.ProjectedAttemptsMin = Math.Max(1, this.ProjectedAttempts - 1);
                    }

                    if (this.ProjectedAttemptsMax == 0)
                    {
                        // One attempt above the projection, for example 4 becomes 5.
                        this.ProjectedAttemptsMax = this.ProjectedAttempts + 1;
                    }
                }
                else
                {
                    if (this.ProjectedAttempts == 0)
                    {
                        // A mission without checkpoints defaults to one attempt, which gives a
                        // minimum of 1 and a maximum of 2 below unless those were supplied.
                        this.ProjectedAttempts = 1;
                    }

                    if (this.ProjectedAttemptsMin == 0)
                    {
                        this.ProjectedAttemptsMin = Math.Max(1, this.ProjectedAttempts - 1);
                    }

                    if (this.ProjectedAttemptsMax == 0)
                    {
                        this.ProjectedAttemptsMax = this.ProjectedAttempts + 1;
                    }
                }
            }
        }
        #endregion // BugstarObject Overrides
    } // Mission
} // LORVIVIO.Interop.Bugstar.Game namespace
