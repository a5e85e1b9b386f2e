/*
 * Represents one project on a Bugstar REST service and turns its server resources into objects.
 * Each instance builds a base query for Projects/{Id} through the Query property. Nearly every
 * method seeds a new BugstarQueryBuilder with that query, sets a relative path beneath it, runs it
 * on the shared BugstarConnection, and wraps the returned XML elements as Bug, User, Component,
 * Map, Team, Mission or Search objects, each given this project or the current user as owner. Most
 * operations come as a blocking and an async twin that share private query-building and
 * XML-parsing helpers. Most methods catch any exception, log it through the connection's logger
 * and return an empty list, null or false instead of throwing. The authenticated user is cached in
 * a field after the first successful lookup, and the async lookup lets concurrent callers share
 * one pending task.
 */
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Common;
using LORVIVIO.Interop.Bugstar.Game;
using LORVIVIO.Interop.Bugstar.Search;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace LORVIVIO.Interop.Bugstar.Organisation
{

    /// <summary>
    /// Class representing a Bugstar project.
    /// </summary>
    public class Project : BugstarObject
    {
        #region Constants
        /// <summary>
        /// Log context.
        /// </summary>
        private const String LogCtx = "Bugstar:Project";
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Cache of the current user, filled lazily by GetCurrentUserFast and
        /// GetCurrentUserFastAsync. It stays null while no lookup has succeeded, so a lookup that
        /// yields null is simply attempted again on the next call.
        /// </summary>
        private User _currentUser;
        /// <summary>
        /// The current-user lookup still in flight, if any. Async callers that arrive while it runs
        /// await this same task instead of starting another CurrentUser request. The awaiting
        /// caller sets it back to null when it finishes, whatever the outcome.
        /// </summary>
        private Task<User> _runningGetCurrentUserTask = null;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Project name.
        /// </summary>
        public String Name
        {
            get;
            // In this class only Deserialise assigns it. A Project built with the id-only
            // constructor never sets it, so Name stays null and the log messages below show it
            // empty.
            protected set;
        }

        /// <summary>
        /// Project Categories.
        /// </summary>
        [Obsolete("We use an enum internally now.", true)]
        public Category[] Categories
        {
            // The Obsolete attribute has its error flag set, so any code that reads this property
            // fails to compile. The getter itself would issue a fresh Categories request on every
            // read.
            get
            {
                return GetCategoryList().ToArray();
            }
        }

        /// <summary>
        /// Project Priorities.
        /// </summary>
        [Obsolete("We use an enum internally now.", true)]
        public Priority[] Priorities
        {
            // Obsolete with the error flag, like Categories, so reading it does not compile. The
            // getter would request Priorities on every read.
            get
            {
                return GetPriorityList().ToArray();
            }
        }

        /// <summary>
        /// Project Components / Teams.
        /// </summary>
        public Component[] Components
        {
            get
            {
                // Nothing is cached: every read sends a fresh Components request, links each
                // component to its parent and returns new objects. A failure gives an empty array,
                // not an exception.
                return GetComponentsList().ToArray();
            }
        }

        /// <summary>
        /// Project Maps.
        /// </summary>
        public Map[] Maps
        {
            get
            {
                // Every read goes to the server through GetMapList. A failed request is logged and
                // yields an empty array.
                return GetMapList().ToArray();
            }
        }

        /// <summary>
        /// Project users.
        /// </summary>
        public User[] Users
        {
            get
            {
                // Every read requests the project's Users and passes them through ParseUsers,
                // which also loads the studio list from the connection. Reading this property
                // inside a loop repeats all of that work each time.
                return (GetUsersList().ToArray());
            }
        }

        /// <summary>
        /// Current authenticated user.
        /// </summary>
        public User CurrentUser
        {
            get
            {
                // Calls GetCurrentUser directly rather than the cached GetCurrentUserFast. Every
                // read therefore refetches the CurrentUser id and then the whole user list.
                return (GetCurrentUser());
            }
        }

        /// <summary>
        /// Project missions.
        /// </summary>
        public Mission[] Missions
        {
            get
            {
                // GetMissionsList has no exception handling, so a failed request or parse is
                // thrown to the code that reads this property.
                return (GetMissionsList().ToArray());
            }
        }

        /// <summary>
        /// Base query that all instance requests hang from. It is rebuilt on every read from the
        /// connection's REST service and the current Id, so a changed Id takes effect on the next
        /// call. Each instance method passes this query to a new BugstarQueryBuilder and sets a
        /// RelativeQuery such as "Users" or "Bugs/{id}" beneath it.
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Connection.RESTService);
                queryBuilder.RelativeQuery = String.Format("{0}/{1}", "Projects", Id);
                return queryBuilder.ToQuery();
            }
        }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connection"></param>
        public Project(BugstarConnection connection)
            : base(connection)
        {
            Connection = connection;
        }

        /// <summary>
        /// Constructor for a specific project id.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="id"></param>
        public Project(BugstarConnection connection, uint id)
            : base(connection)
        {
            this.Connection = connection;
            // No request is made here. The object can run queries under Projects/{id} at once, but
            // Name stays unset.
            this.Id = id;
        }

        /// <summary>
        /// Constructor from a project XML element.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="xmlElement"></param>
        public Project(BugstarConnection connection, XElement xmlElement)
            : this(connection)
        {
            // Deserialise throws ArgumentException when the id or name attribute is missing, so
            // this constructor throws for a malformed element. GetProjects and GetProjectById
            // catch that exception and log it.
            Deserialise(xmlElement);
        }
        #endregion // Constructors
        
        #region Public Static Methods
        /// <summary>
        /// Returns information about a specific project.
        /// </summary>
        public static Project GetProjectById(BugstarConnection connection, uint id)
        {
            Project project = null;
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(connection.RESTService);
                // Builds the same Projects/{id} path that the Query property produces, but does so
                // statically because no instance exists yet.
                queryBuilder.RelativeQuery = String.Format("{0}/{1}", "Projects", id);
                BugstarQuery query = queryBuilder.ToQuery();
                XDocument doc = connection.RunQueryWithXmlResult(query);
                // Element checks only the document's root, so the response root must be a project
                // element. Any other root leaves project null, and nothing is logged in that case.
                XElement projectNode = doc.Element("project");
                if (projectNode != null)
                    project = new Project(connection, projectNode);
            }
            catch (Exception ex)
            {
                // Network, XML and attribute errors all end here, and the method returns null.
                // Callers therefore cannot tell a missing project from a failed request.
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting information for project '{0}'.", id);
            }
            return (project);
        }

        /// <summary>
        /// Returns information about a specific project asynchronously.
        /// </summary>
        public static async Task<Project> GetProjectByIdAsync(BugstarConnection connection, uint id)
        {
            Project project = null;
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(connection.RESTService);
                queryBuilder.RelativeQuery = String.Format("{0}/{1}", "Projects", id);
                BugstarQuery query = queryBuilder.ToQuery();
                // ConfigureAwait(false) lets the continuation run off the caller's synchronisation
                // context. The code after it only reads locals and constructs the Project.
                XDocument doc = await connection.RunQueryWithXmlResultAsync(query).ConfigureAwait(false);
                XElement projectNode = doc.Element("project");
                if (projectNode != null)
                    project = new Project(connection, projectNode);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting information for project '{0}'.", id);
            }
            return (project);
        }

        /// <summary>
        /// Returns all project information.
        /// </summary>
        /// <returns></returns>
        public static Project[] GetProjects(BugstarConnection connection)
        {
            List<Project> projects = new List<Project>();
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(connection.RESTService);
                queryBuilder.RelativeQuery = "Projects";
                BugstarQuery query = queryBuilder.ToQuery();
                XDocument doc = connection.RunQueryWithXmlResult(query);
                // The path matches project children of a root projects element. If one element
                // fails to deserialise, the loop stops and the exception is logged. The projects
                // parsed so far are still returned; for example, if the third element lacks an id,
                // the first two come back.
                foreach (XElement element in doc.XPathSelectElements("projects/project"))
                {
                    Project project = new Project(connection, element);
                    projects.Add(project);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the project list.");
            }
            return (projects.ToArray());
        }

        /// <summary>
        /// Returns all project information.
        /// </summary>
        public static async Task<Project[]> GetProjectsAsync(BugstarConnection connection)
        {
            List<Project> projects = new List<Project>();
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(connection.RESTService);
                queryBuilder.RelativeQuery = "Projects";
                BugstarQuery query = queryBuilder.ToQuery();
                // Unlike GetProjectByIdAsync, there is no ConfigureAwait(false) here, so the rest
                // of the method resumes on the caller's context when one exists.
                XDocument doc = await connection.RunQueryWithXmlResultAsync(query);
                foreach (XElement element in doc.XPathSelectElements("projects/project"))
                {
                    Project project = new Project(connection, element);
                    projects.Add(project);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the project list.");
            }
            return projects.ToArray();
        }
        #endregion // Public Static Methods

        #region Public Functions
        /// <summary>
        /// Gets the Bugstar user for the current authenticated user.
        /// </summary>
        public async Task<User> GetCurrentUserAsync()
        {
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
                // The CurrentUser response is used only for its id. The User object itself is
                // taken from the project's user list, so it carries the Studio link that
                // ParseUsers sets.
                queryBuilder.RelativeQuery = "CurrentUser";
                BugstarQuery query = queryBuilder.ToQuery();
                XDocument doc = await Connection.RunQueryWithXmlResultAsync(query);
                XElement currentUserIdNode = doc.XPathSelectElement("user/id");
                // Each user's Id is widened to long and compared with the id text parsed as Int32.
                // Text that is not a valid Int32 throws inside the try, is logged, and leads to
                // null. A user id that does not appear in this project's list also yields null.
                // For example, <user><id>17</id></user> returns the listed user whose Id is 17.
                if (currentUserIdNode != null)
                    return ((await GetUsersListAsync()).FirstOrDefault(item => (long)item.Id == Int32.Parse(currentUserIdNode.Value)));
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of users for project '{0}' (id: {1}).", Name, Id);
            }
            return (null);
        }

        /// <summary>
        /// Returns a list of open bugs in the specified area.
        /// </summary>
        public List<Bug> GetOpenBugsInArea(Vector2f location, Single radius)
        {
            // Passes "Id" as the fields parameter to the fuller overload, so only the Id field is
            // requested for each bug.
            return GetOpenBugsInArea(location, radius, "Id");
        }

        /// <summary>
        /// Returns a list of open bugs in the specified area with the specified fields
        /// </summary>
        public List<Bug> GetOpenBugsInArea(Vector2f location, Single radius, String fields)
        {
            // This method has no try/catch, unlike most here: request and parse errors are thrown
            // straight to the caller.
            List<Bug> bugs = new List<Bug>();

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            queryBuilder.RelativeQuery = String.Format("{0}/{1}/{2}", "Bugs", "Searches", "OpenByLocation");
            // The float values use the invariant culture, so the decimal separator in radius, x
            // and y does not depend on the machine's locale.
            queryBuilder.Parameters.Add("radius", radius.ToString(CultureInfo.InvariantCulture));
            // All three float values are formatted with the invariant culture. For example, x =
            // 12.5 is always sent as "12.5", never as "12,5", whatever the machine's locale.
            queryBuilder.Parameters.Add("x", location.X.ToString(CultureInfo.InvariantCulture));
            queryBuilder.Parameters.Add("y", location.Y.ToString(CultureInfo.InvariantCulture));
            // z is always sent as the fixed string "100". Only x, y and radius come from the
            // arguments.
            queryBuilder.Parameters.Add("z", "100");
            queryBuilder.Parameters.Add("fields", fields);

            BugstarQuery query = queryBuilder.ToQuery();
            XDocument doc = Connection.RunQueryWithXmlResult(query);
            foreach (XElement element in doc.XPathSelectElements("bugs/bug"))
            {
                // Each bug element is wrapped with this project as owner, holding whatever fields
                // the server returned for it.
                Bug bug = new Bug(this, element);
                bugs.Add(bug);
            }

            return bugs;
        }

        /// <summary>
        /// Returns teams/components.
        /// </summary>
        public IEnumerable<Team> GetTeamsList()
        {
            // Shares GetTeamsListQuery and ProcessGetTeamsListXml with GetTeamsListAsync, so both
            // versions request TeamsV2 and parse teams/team elements in the same way.
            List<Team> teams = new List<Team>();
            try
            {
                BugstarQuery query = GetTeamsListQuery();
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                // The helper appends into the list passed in. If it throws partway, the teams
                // already added stay in the list and are returned after the exception is logged.
                ProcessGetTeamsListXml(doc, teams);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of teams for project '{0}' (id: {1}).", Name, Id);
            }
            return (teams);
        }

        /// <summary>
        /// Returns teams/components asynchronously.
        /// </summary>
        public async Task<IEnumerable<Team>> GetTeamsListAsync()
        {
            List<Team> teams = new List<Team>();
            try
            {
                BugstarQuery query = GetTeamsListQuery();
                XDocument doc = await Connection.RunQueryWithXmlResultAsync(query);
                ProcessGetTeamsListXml(doc, teams);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of teams for project '{0}' (id: {1}).", Name, Id);
            }
            return (teams);
        }

        /// <summary>
        /// Returns defaults groups.
        /// </summary>
        public IEnumerable<DefaultGroup> GetDefaultsGroupsList()
        {
            List<DefaultGroup> defaultGroups = new List<DefaultGroup>();
            try
            {
                BugstarQuery query = GetDefaultsQuery();
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                // Parses the Defaults response with ProcessGetDefaultsGroupsXml, which reads
                // teams/team elements into DefaultGroup objects. Teams added before a failure are
                // kept.
                ProcessGetDefaultsGroupsXml(doc, defaultGroups);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of default groups for project '{0}' (id: {1}).", Name, Id);
            }
            return (defaultGroups);
        }

        /// <summary>
        /// Returns defaults groups asynchronously.
        /// </summary>
        public async Task<IEnumerable<DefaultGroup>> GetDefaultsGroupsListAsync()
        {
            List<DefaultGroup> defaultGroups = new List<DefaultGroup>();
            try
            {
                BugstarQuery query = GetDefaultsQuery();
                XDocument doc = await Connection.RunQueryWithXmlResultAsync(query);
                ProcessGetDefaultsGroupsXml(doc, defaultGroups);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of default groups for project '{0}' (id: {1}).", Name, Id);
            }
            return (defaultGroups);
        }

        /// <summary>
        /// Returns project users.
        /// </summary>
        public IEnumerable<User> GetUsersList()
        {
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
                queryBuilder.RelativeQuery = "Users";
                BugstarQuery query = queryBuilder.ToQuery();
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                // ParseUsers also links studios. Any exception from it, including one from the
                // studio lookup, lands in the catch below and yields an empty list.
                return (ParseUsers(doc));
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of users for project '{0}' (id: {1}).", Name, Id);
            }
            // A fresh empty list on failure, so callers can enumerate the result without a null
            // check.
            return (new List<User>());
        }

        /// <summary>
        /// Returns project components.
        /// </summary>
        public IEnumerable<Component> GetComponents()
        {
            // Unlike GetComponentsList, which backs the Components property, this method never
            // assigns Parent on the components it returns.
            List<Component> components = new List<Component>();
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
                queryBuilder.RelativeQuery = "Components";
                BugstarQuery query = queryBuilder.ToQuery();
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                foreach (XElement element in doc.XPathSelectElements("components/component"))
                {
                    Component component = new Component(this, element);
                    components.Add(component);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of components for project '{0}' (id: {1}).", Name, Id);
            }
            return (components);
        }

        /// <summary>
        /// Returns a list of bugs for the specified search id.
        /// </summary>
        public List<Bug> GetBugsBySearchId(UInt32 searchId, String fields)
        {
            List<Bug> bugs = new List<Bug>();

            // The query is built outside the try block, so only errors from the request and from
            // parsing are logged and swallowed.
            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // Saved searches live under the authenticated user. For example, searchId 42 produces
            // the relative path CurrentUser/Bugs/Searches/42 beneath the project query.
            queryBuilder.RelativeQuery = String.Format("{0}/{1}/{2}/{3}", "CurrentUser", "Bugs", "Searches", searchId);
            // fields is passed through unchanged and selects which bug fields the server returns.
            queryBuilder.Parameters.Add("fields", fields);
            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                foreach (XElement element in doc.XPathSelectElements("bugs/bug"))
                {
                    Bug bug = new Bug(this, element);
                    bugs.Add(bug);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception querying bugs by search. Project: {0} - {1}", Name, Id);
            }

            return (bugs);
        }

        /// <summary>
        /// Returns a list of bugs for the specified group id.
        /// </summary>
        public List<Bug> GetBugsByGroupId(UInt32 groupId, String fields)
        {
            List<Bug> bugs = new List<Bug>();

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // Needs the current user's numeric id, taken from the cache or fetched on first use.
            // If that lookup returns null, reading .Id throws NullReferenceException here, outside
            // the try, and the exception reaches the caller. For example, user 9 and group 3
            // produce Users/9/Bugs/Groups/3.
            queryBuilder.RelativeQuery = String.Format("{0}/{1}/{2}/{3}/{4}", "Users", GetCurrentUserFast().Id, "Bugs", "Groups", groupId);
            queryBuilder.Parameters.Add("fields", fields);
            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                foreach (XElement element in doc.XPathSelectElements("bugs/bug"))
                {
                    Bug bug = new Bug(this, element);
                    bugs.Add(bug);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception querying bugs by group. Project: {0} - {1}", Name, Id);
            }

            return (bugs);
        }

        /// <summary>
        /// Returns project users.
        /// </summary>
        public async Task<IEnumerable<User>> GetUsersListAsync()
        {
            // GetCurrentUserAsync relies on this method to turn a CurrentUser id into a full User
            // object.
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
                queryBuilder.RelativeQuery = "Users";
                BugstarQuery query = queryBuilder.ToQuery();
                XDocument doc = await Connection.RunQueryWithXmlResultAsync(query);
                return (ParseUsers(doc));
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of users for project '{0}' (id: {1}).", Name, Id);
            }
            return (new List<User>());
        }

        /// <summary>
        /// Returns project developers.
        /// </summary>
        public IEnumerable<User> GetOwnersList()
        {
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
                // The "owners" list is the project's Developers resource, parsed with ParseUsers,
                // so each user also gets its Studio link.
                queryBuilder.RelativeQuery = "Developers";
                BugstarQuery query = queryBuilder.ToQuery();
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                return (ParseUsers(doc));
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of developers for project '{0}' (id: {1}).", Name, Id);
            }
            return (new List<User>());
        }

        /// <summary>
        /// Returns project developers.
        /// </summary>
        public async Task<IEnumerable<User>> GetOwnersListAsync()
        {
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
                // Same Developers request as GetOwnersList, awaited instead of blocking.
                queryBuilder.RelativeQuery = "Developers";
                BugstarQuery query = queryBuilder.ToQuery();

                XDocument doc = await Connection.RunQueryWithXmlResultAsync(query);
                return (ParseUsers(doc));
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of developers for project '{0}' (id: {1}).", Name, Id);
            }
            return (new List<User>());
        }

        /// <summary>
        /// Returns project QA users.
        /// </summary>
        public IEnumerable<User> GetQaOwnersList()
        {
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
                // The QA owners come from the Testers resource and go through the same ParseUsers
                // path as the other user lists.
                queryBuilder.RelativeQuery = "Testers";
                BugstarQuery query = queryBuilder.ToQuery();
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                return (ParseUsers(doc));
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of testers for project '{0}' (id: {1}).", Name, Id);
            }
            return (new List<User>());
        }

        /// <summary>
        /// Returns project QA users.
        /// </summary>
        public async Task<IEnumerable<User>> GetQaOwnersListAsync()
        {
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
                queryBuilder.RelativeQuery = "Testers";
                BugstarQuery query = queryBuilder.ToQuery();
                XDocument doc = await Connection.RunQueryWithXmlResultAsync(query);
                return (ParseUsers(doc));
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of testers for project '{0}' (id: {1}).", Name, Id);
            }
            return (new List<User>());
        }

        /// <summary>
        /// Return project user based on id
        /// </summary>
        /// <param name="id">User id</param>
        /// <returns>User</returns>
        public async Task<User> GetUserByIdAsync(UInt32 id)
        {
            // An id of 0 returns null at once, without a request, so 0 serves as "no user".
            if (0 == id)
                return null;

            User user = null;
            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            queryBuilder.RelativeQuery = String.Format("{0}/{1}", "Users", id);
            BugstarQuery query = queryBuilder.ToQuery();

            try
            {
                XDocument doc = await Connection.RunQueryWithXmlResultAsync(query);
                // The User is built from the whole response document, not from a users/user
                // element. It also skips ParseUsers, so its Studio is not linked here.
                if (null != doc)
                {
                    user = new User(this, doc);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception querying bugs by search. Project: {0} - {1}", Name, Id);
            }

            return (user);
        }

        /// <summary>
        /// Return project user based on id
        /// </summary>
        /// <param name="id">User id</param>
        /// <returns>User</returns>
        public User GetUserById(UInt32 id)
        {
            // Same early return for id 0 as GetUserByIdAsync; no request is made.
            if (0 == id)
                return null;

            User user = null;
            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            queryBuilder.RelativeQuery = String.Format("{0}/{1}", "Users", id);
            BugstarQuery query = queryBuilder.ToQuery();

            try
            {
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                if (null != doc)
                {
                    // Built from the full document, as in the async version, so no Studio is
                    // attached.
                    user = new User(this, doc);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception querying bugs by search. Project: {0} - {1}", Name, Id);
            }

            return (user);
        }

        /// <summary>
        /// Returns project components.
        /// </summary>
        public async Task<IEnumerable<Component>> GetComponentsAsync()
        {
            // Async twin of GetComponents. It also leaves Parent unassigned on every component.
            List<Component> components = new List<Component>();
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
                queryBuilder.RelativeQuery = "Components";
                BugstarQuery query = queryBuilder.ToQuery();
                XDocument doc = await Connection.RunQueryWithXmlResultAsync(query);
                foreach (XElement element in doc.XPathSelectElements("components/component"))
                {
                    Component component = new Component(this, element);
                    components.Add(component);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of components for project '{0}' (id: {1}).", Name, Id);
            }
            return (components);
        }

        /// <summary>
        /// Returns project missions.
        /// </summary>
        public async Task<List<Mission>> GetMissionsListAsync()
        {
            // There is no try/catch here, so a failed request or a bad mission element faults the
            // returned task.
            List<Mission> missions = new List<Mission>();

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // Missions are read from the MissionsV2 resource, not from a "Missions" path.
            queryBuilder.RelativeQuery = "MissionsV2";
            BugstarQuery query = queryBuilder.ToQuery();
            // ConfigureAwait(false): the loop below runs off the caller's context. It touches only
            // locals and creates Mission objects.
            XDocument doc = await Connection.RunQueryWithXmlResultAsync(query).ConfigureAwait(false);
            foreach (XElement element in doc.XPathSelectElements("missions/mission"))
            {
                Mission mission = new Mission(this, element);
                missions.Add(mission);
            }
            return missions;
        }

        /// <summary>
        /// Returns project missions.
        /// </summary>
        public List<Mission> GetMissionsList()
        {
            // Blocking twin of GetMissionsListAsync, with the same lack of exception handling.
            // Errors reach the caller, including readers of the Missions property.
            List<Mission> missions = new List<Mission>();

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            queryBuilder.RelativeQuery = "MissionsV2";
            BugstarQuery query = queryBuilder.ToQuery();
            XDocument doc = Connection.RunQueryWithXmlResult(query);
            foreach (XElement element in doc.XPathSelectElements("missions/mission"))
            {
                Mission mission = new Mission(this, element);
                missions.Add(mission);
            }
            return missions;
        }


        /// <summary>
        /// Returns a list of bugs for the specified search id (asynchronous).
        /// </summary>
        public async Task<List<Bug>> GetBugsBySearchIdAsync(UInt32 searchId, String fields)
        {
            List<Bug> bugs = new List<Bug>();

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // Same CurrentUser/Bugs/Searches/{searchId} path as the blocking version.
            queryBuilder.RelativeQuery = String.Format("{0}/{1}/{2}/{3}", "CurrentUser", "Bugs", "Searches", searchId);
            queryBuilder.Parameters.Add("fields", fields);
            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument doc = await Connection.RunQueryWithXmlResultAsync(query);
                foreach (XElement element in doc.XPathSelectElements("bugs/bug"))
                {
                    Bug bug = new Bug(this, element);
                    bugs.Add(bug);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception querying bugs by search. Project: {0} - {1}", Name, Id);
            }

            return (bugs);
        }

        /// <summary>
        /// Returns a list of bugs for the specified group id (asynchronous).
        /// </summary>
        public async Task<List<Bug>> GetBugsByGroupIdAsync(UInt32 groupId, String fields)
        {
            List<Bug> bugs = new List<Bug>();

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // Awaits the shared current-user lookup before the query is built, so concurrent group
            // queries reuse one CurrentUser request. A null user throws NullReferenceException
            // here, outside the try, and that exception faults the returned task.
            queryBuilder.RelativeQuery = String.Format("{0}/{1}/{2}/{3}/{4}", "Users", (await GetCurrentUserFastAsync()).Id, "Bugs", "Groups", groupId);
            queryBuilder.Parameters.Add("fields", fields);
            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument doc = await Connection.RunQueryWithXmlResultAsync(query);
                foreach (XElement element in doc.XPathSelectElements("bugs/bug"))
                {
                    Bug bug = new Bug(this, element);
                    bugs.Add(bug);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception querying bugs by group. Project: {0} - {1}", Name, Id);
            }

            return (bugs);
        }

        /// <summary>
        /// Return specified bug object
        /// </summary>
        /// <param name="id">Bug id</param>
        /// <returns>Bug object</returns>
        public Bug GetBugById(UInt32 id)
        {
            Bug bug = null;

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // For example, id 1001 requests Bugs/1001 under this project.
            queryBuilder.RelativeQuery = String.Format("{0}/{1}", "Bugs", id);
            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                if (null != doc)
                {
                    // The whole response document is handed to the Bug constructor. Any failure is
                    // logged, and the method returns null.
                    bug = new Bug(this, doc);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception querying bug by id. Bug Id: {0}", id);
            }

            return (bug);
        }

        /// <summary>
        /// Return specified bug object
        /// </summary>
        /// <param name="id">Bug id</param>
        /// <returns>Bug object</returns>
        public async Task<Bug> GetBugByIdAsync(UInt32 id)
        {
            Bug bug = null;

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            queryBuilder.RelativeQuery = String.Format("{0}/{1}", "Bugs", id);
            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument doc = await Connection.RunQueryWithXmlResultAsync(query);
                if (null != doc)
                {
                    // As in GetBugById, the Bug is built from the full document. Exceptions are
                    // logged, and the method returns null.
                    bug = new Bug(this, doc);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception querying bug by id. Bug Id: {0}", id);
            }

            return (bug);
        }

        /// <summary>
        /// Returns a list of searches for the current user.
        /// </summary>
        public IEnumerable<Search.Search> GetSearches()
        {
            List<Search.Search> searches = new List<Search.Search>();

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // The searches are the current user's saved searches within this project.
            queryBuilder.RelativeQuery = String.Format("{0}/{1}/{2}", "CurrentUser", "Bugs", "Searches");
            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                foreach (XElement element in doc.XPathSelectElements("searches/search"))
                {
                    // GetCurrentUserFast runs once per element. After the first successful lookup
                    // the cached user is reused. If the lookup keeps returning null, each element
                    // triggers a new lookup and gets a null owner.
                    Search.Search search = new Search.Search(GetCurrentUserFast(), element);
                    searches.Add(search);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception querying bugstar searches. Project: {0} - {1}", Name, Id);
            }

            return (searches);
        }

        /// <summary>
        /// Returns a list of searches for the current user.
        /// </summary>
        public async Task<IEnumerable<Search.Search>> GetSearchesAsync()
        {
            List<Search.Search> searches = new List<Search.Search>();

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            queryBuilder.RelativeQuery = String.Format("{0}/{1}/{2}", "CurrentUser", "Bugs", "Searches");
            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument doc = await Connection.RunQueryWithXmlResultAsync(query);
                foreach (XElement element in doc.XPathSelectElements("searches/search"))
                {
                    // The await sits inside the loop, but once _currentUser is set, each iteration
                    // completes without a further request.
                    Search.Search search = new Search.Search(await GetCurrentUserFastAsync(), element);
                    searches.Add(search);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception querying bugstar searches. Project: {0} - {1}", Name, Id);
            }

            return (searches);
        }

        /// <summary>
        /// Returns a list of bug groups for the current user.
        /// </summary>
        public IEnumerable<Search.Group> GetGroups()
        {
            List<Search.Group> groups = new List<Search.Group>();

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // Groups are requested from CurrentUser/Groups under the project.
            queryBuilder.RelativeQuery = String.Format("{0}/{1}", "CurrentUser", "Groups");
            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                // The response is read with the same searches/search path that GetSearches uses,
                // and each matched element becomes a Search.Group.
                foreach (XElement element in doc.XPathSelectElements("searches/search"))
                {
                    // As in GetSearches, the owner comes from the cached current user, which is
                    // fetched on the first element if it is not yet known.
                    Search.Group group = new Search.Group(GetCurrentUserFast(), element);
                    groups.Add(group);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception querying bugstar groups. Project: {0} - {1}", Name, Id);
            }

            return (groups);
        }

        /// <summary>
        /// Returns a list of bug groups for the current user.
        /// </summary>
        public async Task<IEnumerable<Search.Group>> GetGroupsAsync()
        {
            List<Search.Group> groups = new List<Search.Group>();

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            queryBuilder.RelativeQuery = String.Format("{0}/{1}", "CurrentUser", "Groups");
            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument doc = await Connection.RunQueryWithXmlResultAsync(query);
                foreach (XElement element in doc.XPathSelectElements("searches/search"))
                {
                    Search.Group group = new Search.Group(await GetCurrentUserFastAsync(), element);
                    groups.Add(group);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception querying bugstar groups. Project: {0} - {1}", Name, Id);
            }

            return (groups);
        }

        /// <summary>
        /// Creates a bug in the currently selected project and returns the resulting object
        /// </summary>
        public Bug CreateBug(Bug bug)
        {
            Bug newBug = null;

            // Query arguments
            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            queryBuilder.RelativeQuery = String.Format("{0}", "Bugs");
            // The bug argument is serialised to an XML string and sent as the request body.
            queryBuilder.Data = bug.Serialise().ToString();
            // A POST to the project's Bugs collection creates a new bug.
            queryBuilder.Method = RequestMethod.POST;

            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                if (null != doc)
                {
                    // The returned Bug is a new object built from the server's response, separate
                    // from the argument. Fields assigned by the server appear only on this
                    // returned object.
                    newBug = new Bug(this, doc);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception creating bug");
                // Makes sure that a failure after a partly successful step still returns null.
                newBug = null;
            }

            return (newBug);
        }

        /// <summary>
        /// Creates a bug in the currently selected project and returns the resulting object
        /// </summary>
        public async Task<Bug> CreateBugAsync(Bug bug)
        {
            Bug result = null;

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            queryBuilder.RelativeQuery = String.Format("{0}", "Bugs");
            queryBuilder.Data = bug.Serialise().ToString();
            queryBuilder.Method = RequestMethod.POST;

            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument doc = await Connection.RunQueryWithXmlResultAsync(query);
                if (null != doc)
                {
                    result = new Bug(this, doc);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception creating bug");
                result = null;
            }

            return (result);
        }

        /// <summary>
        /// Update bug at the specified url
        /// </summary>
        public bool SetBug(Bug bug)
        {
            // The result starts true and only an exception sets it false. The response document is
            // not inspected, so true means the request completed without throwing.
            bool result = true;

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // Updates go to Bugs/{bug.Id}, so the argument's Id must already identify an existing
            // bug. The request is a POST, like creation, but to the bug's own path.
            queryBuilder.RelativeQuery = String.Format("{0}/{1}", "Bugs", bug.Id);
            queryBuilder.Data = bug.Serialise().ToString();
            queryBuilder.Method = RequestMethod.POST;

            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument xmlDocument = Connection.RunQueryWithXmlResult(query);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception updating bug with Id {0}", bug.Id);
                result = false;
            }

            return (result);
        }

        /// <summary>
        /// Update bug at the specified url
        /// </summary>
        public async Task<bool> SetBugAsync(Bug bug)
        {
            bool result = true;

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            queryBuilder.RelativeQuery = String.Format("{0}/{1}", "Bugs", bug.Id);
            // Same serialised body and POST to Bugs/{bug.Id} as SetBug.
            queryBuilder.Data = bug.Serialise().ToString();
            queryBuilder.Method = RequestMethod.POST;

            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument xmlDocument = await Connection.RunQueryWithXmlResultAsync(query);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception updating bug with Id {0}", bug.Id);
                result = false;
            }

            return (result);
        }

        /// <summary>
        /// Posts a comment for the specified bug to bugstar
        /// </summary>
        public bool AddComment(UInt32 bugId, BugComment comment)
        {
            // As with SetBug, true means only that no exception was thrown. The response is
            // ignored.
            bool result = true;

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // The bug is named by bugId, separately from the comment. For example, bugId 55 posts
            // to Bugs/55/Comments.
            queryBuilder.RelativeQuery = String.Format("{0}/{1}/{2}", "Bugs", bugId, "Comments");
            queryBuilder.Data = comment.Serialise().ToString();
            queryBuilder.Method = RequestMethod.POST;
            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument xmlDocument = Connection.RunQueryWithXmlResult(query);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception adding comment to bug with Id {0}", bugId);
                result = false;
            }

            return (result);
        }

        /// <summary>
        /// Posts a comment for the specified bug to bugstar
        /// </summary>
        public async Task<bool> AddCommentAsync(UInt32 bugId, BugComment comment)
        {
            bool result = true;

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // Same Bugs/{bugId}/Comments path and POST body as AddComment.
            queryBuilder.RelativeQuery = String.Format("{0}/{1}/{2}", "Bugs", bugId, "Comments");
            queryBuilder.Data = comment.Serialise().ToString();
            queryBuilder.Method = RequestMethod.POST;
            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument xmlDocument = await Connection.RunQueryWithXmlResultAsync(query);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception adding comment to bug with Id {0}", bugId);
                result = false;
            }

            return (result);
        }

        /// <summary>
        /// Retrieves the maps from the server
        /// </summary>
        public List<Map> GetMapList()
        {
            // Shares GetMapListQuery and GetMapListResultsFromXml with GetMapListAsync, so both
            // request Maps and parse maps/map elements in the same way.
            List<Map> maps = new List<Map>();
            try
            {
                BugstarQuery query = GetMapListQuery();
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                // The helper fills the list passed in. Maps added before an exception are still
                // returned.
                GetMapListResultsFromXml(doc, maps);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of maps for project '{0}' (id: {1}).", Name, Id);
            }
            return (maps);
        }

        /// <summary>
        /// Retrieves the maps from the server asynchronously.
        /// </summary>
        public async Task<List<Map>> GetMapListAsync()
        {
            List<Map> maps = new List<Map>();
            try
            {
                BugstarQuery query = GetMapListQuery();
                XDocument doc = await Connection.RunQueryWithXmlResultAsync(query);
                // Same parsing as the blocking version. The list is filled in place, and partial
                // results survive a failure.
                GetMapListResultsFromXml(doc, maps);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of maps for project '{0}' (id: {1}).", Name, Id);
            }
            return (maps);
        }

        /// <summary>
        /// Asks for the specified action to be carried out on the specified bug
        /// </summary>
        public bool SetBugAction(UInt32 bugId, BugAction action)
        {
            bool result = true;

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // BugActionUtils.ToBugstarAction turns the enum value into the final path segment,
            // giving Bugs/{bugId}/Action/{segment}.
            queryBuilder.RelativeQuery = String.Format("{0}/{1}/{2}/{3}", "Bugs", bugId, "Action", BugActionUtils.ToBugstarAction(action));
            // Sent as GET with no body; the requested action is carried by the path alone.
            queryBuilder.Method = RequestMethod.GET;
            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                // The response is not inspected, so the result reports only whether the request
                // threw.
                XDocument xmlDocument = Connection.RunQueryWithXmlResult(query);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception adding comment to bug with Id {0}", bugId);
                result = false;
            }

            return (result);
        }

        /// <summary>
        /// Asks for the specified action to be carried out on the specified bug
        /// </summary>
        public async Task<bool> SetBugActionAsync(UInt32 bugId, BugAction action)
        {
            bool result = true;

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // Same Bugs/{bugId}/Action/{segment} path and GET method as SetBugAction.
            queryBuilder.RelativeQuery = String.Format("{0}/{1}/{2}/{3}", "Bugs", bugId, "Action", BugActionUtils.ToBugstarAction(action));
            queryBuilder.Method = RequestMethod.GET;
            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument xmlDocument = await Connection.RunQueryWithXmlResultAsync(query);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception adding comment to bug with Id {0}", bugId);
                result = false;
            }

            return (result);
        }

        /// <summary>
        /// Adds a time spent record to the specified bug.
        /// </summary>
        public async Task<bool> AddTimeSpentAsync(BugTimeRecordCreator bugTimeRecordCreator)
        {
            // The result is true unless the request throws. There is no blocking twin of this
            // method in this class.
            bool result = true;

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // The target bug is taken from the creator object. For example, BugId 77 posts to
            // Bugs/77/BugTimeRecord.
            queryBuilder.RelativeQuery = String.Format("{0}/{1}/{2}", "Bugs", bugTimeRecordCreator.BugId, "BugTimeRecord");
            // The creator's serialised XML is the POST body.
            queryBuilder.Data = bugTimeRecordCreator.Serialize().ToString();
            queryBuilder.Method = RequestMethod.POST;

            BugstarQuery query = queryBuilder.ToQuery();
            try
            {
                XDocument xmlDocument = await Connection.RunQueryWithXmlResultAsync(query);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception adding time spent to bug with Id {0}", bugTimeRecordCreator.BugId);
                result = false;
            }

            return (result);
        }
        #endregion // Public Functions

        #region Protected Functions
        /// <summary>
        /// Reads the project id and name from the XML element.
        /// </summary>
        /// <param name="node"></param>
        protected override void Deserialise(XElement node)
        {
            // Both the id and name attributes are required. A missing attribute throws
            // ArgumentException, which the static project loaders catch.
            XAttribute idAttr = node.Attribute("id");
            if (idAttr == null)
                throw new ArgumentException("ID attribute missing for project.");
            // uint.Parse throws for text that is not an unsigned integer. For example, id="12"
            // gives 12, while id="-1" or id="abc" throws. Id is set before the name check so that
            // the missing-name message can include it.
            Id = uint.Parse(idAttr.Value);

            XAttribute nameAttr = node.Attribute("name");
            if (nameAttr == null)
                throw new ArgumentException(String.Format("Name attribute missing for project (id: {0}).", Id));
            // The name text is kept exactly as given, so an empty name attribute yields an empty
            // Name.
            Name = nameAttr.Value;
        }
        #endregion // Protected Functions

        #region Private Methods
        /// <summary>
        /// Creates and returns a query that when ran will get the map list from bugstar
        /// </summary>
        private BugstarQuery GetMapListQuery()
        {
            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // The project's Maps resource, shared by the blocking and async map methods.
            queryBuilder.RelativeQuery = "Maps";
            return (queryBuilder.ToQuery());
        }

        /// <summary>
        /// Processes the results of the query in the provided xml document in the 
        /// specified map collection object.
        /// </summary>
        private void GetMapListResultsFromXml(XDocument xmlDocument, List<Map> mapCollection)
        {
            // Appends into the caller's list rather than returning a new one. This lets the
            // callers keep the partial results when parsing throws.
            foreach (XElement element in xmlDocument.XPathSelectElements("maps/map"))
            {
                Map map = new Map(this, element);
                mapCollection.Add(map);
            }
        }

        /// <summary>
        /// Runs the query at the given uri and returns the resulting bug.
        /// </summary>
        /// <param name="restUri"></param>
        /// <returns></returns>
        private Bug GetBugByQuery(Uri restUri)
        {
            // Builds the query directly from a full Uri rather than from the project's Query, so
            // the path is not tied to this project. There is no try/catch, so request and parse
            // errors propagate.
            BugstarQuery query = new BugstarQuery(restUri);
            XDocument doc = Connection.RunQueryWithXmlResult(query);
            return (new Bug(this, doc));
        }

        /// <summary>
        /// Fast access to the current user; cached after the first fetch.
        /// </summary>
        /// <returns></returns>
        private User GetCurrentUserFast()
        {
            // A null result from GetCurrentUser leaves the cache empty, so the next call performs
            // the full lookup again.
            if (_currentUser == null)
                _currentUser = GetCurrentUser();

            return (_currentUser);
        }

        /// <summary>
        /// Fast access to the current user; cached after the first fetch, Async version.
        /// </summary>
        /// <returns></returns>
        private async Task<User> GetCurrentUserFastAsync()
        {
            if (_currentUser == null)
            {
                try
                {
                    // We should make sure that we're not fetching this for utility calls multiple times if we're not already in the process of fetching it.
                    Task<User> userFetchingTask;
                    // An existing task is reused unless it faulted or was canceled. For example,
                    // when caller A starts the lookup and caller B arrives before it finishes, B
                    // awaits A's task, and both store the same User.
                    if (_runningGetCurrentUserTask != null && !_runningGetCurrentUserTask.IsFaulted && !_runningGetCurrentUserTask.IsCanceled)
                    {
                        userFetchingTask = _runningGetCurrentUserTask;
                    }
                    else
                    {
                        // A new lookup starts when none is pending, or when the previous one
                        // faulted or was canceled.
                        _runningGetCurrentUserTask = GetCurrentUserAsync();
                        userFetchingTask = _runningGetCurrentUserTask;
                    }

                    // A null result leaves _currentUser null. Exceptions from the task propagate
                    // to the caller after the finally block runs.
                    _currentUser = await userFetchingTask;
                }
                finally
                {
                    // Cleared after every await, whether it succeeded or failed. Once the cache is
                    // filled the task is no longer needed, and if the cache is still null, the
                    // next caller starts a fresh request.
                    _runningGetCurrentUserTask = null;
                }
            }
            return (_currentUser);
        }

        /// <summary>
        /// Gets the Bugstar user for the current authenticated user.
        /// </summary>
        private User GetCurrentUser()
        {
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
                // The CurrentUser response gives only the id. The full object comes from the Users
                // property.
                queryBuilder.RelativeQuery = "CurrentUser";
                BugstarQuery query = queryBuilder.ToQuery();
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                XElement currentUserIdNode = doc.XPathSelectElement("user/id");
                // Reads the Users property, which sends a Users request and loads studios. The id
                // match widens Id to long and parses the text as Int32, as in GetCurrentUserAsync;
                // a parse failure is logged and null is returned.
                if (currentUserIdNode != null)
                    return (Users.FirstOrDefault(item => (long)item.Id == Int32.Parse(currentUserIdNode.Value)));
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of users for project '{0}' (id: {1}).", Name, Id);
            }
            return (null);
        }

        /// <summary>
        /// Returns project components.
        /// </summary>
        private List<Component> GetComponentsList()
        {
            // Resolves parents in two passes. The first pass creates every component, and the
            // second looks up each component's ParentId among them. This way a parent that appears
            // later in the XML is still found.
            List<Component> components = new List<Component>();
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
                queryBuilder.RelativeQuery = "Components";
                BugstarQuery query = queryBuilder.ToQuery();
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                foreach (XElement element in doc.XPathSelectElements("components/component"))
                {
                    Component component = new Component(this, element);
                    components.Add(component);
                }

                // ToDictionary throws ArgumentException on a duplicate Id. That exception is
                // caught below, and the already-built components are returned without any Parent
                // links.
                IDictionary<uint, Component> componentLookup = components.ToDictionary(item => item.Id);
                foreach (Component component in components)
                {
                    Component parent;
                    // A ParentId with no matching component, such as a root's, leaves Parent
                    // unassigned. For example, component 5 with ParentId 2 gets component 2 as its
                    // Parent.
                    if (componentLookup.TryGetValue(component.ParentId, out parent))
                        component.Parent = parent;
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the list of missions for project '{0}' (id: {1}).", Name, Id);
            }
            return (components);
        }

        /// <summary>
        /// Obsolete without the error flag, so internal calls compile with only a warning. It is
        /// reached through the Categories property, which does not compile when used.
        /// </summary>
        [Obsolete("We use an enum internally now.")]
        private List<Category> GetCategoryList()
        {
            List<Category> categories = new List<Category>();
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
                queryBuilder.RelativeQuery = "Categories";
                BugstarQuery query = queryBuilder.ToQuery();
                // Reads the raw response stream instead of an XDocument. The using block disposes
                // the stream even if deserialisation throws.
                using (Stream xml = Connection.RunQuery(query))
                {
                    // A null stream leaves the list empty, which the caller sees as a project with
                    // no categories.
                    if (xml != null)
                    {
                        // The response is deserialised into EnumObjectList<Category>, and its
                        // Items are copied into the result list.
                        XmlSerializer ser = new XmlSerializer(typeof(EnumObjectList<Category>));
                        EnumObjectList<Category> objects = (EnumObjectList<Category>)ser.Deserialize(xml);
                        categories.AddRange(objects.Items);
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the category list for project '{0}' (id: {1}).", Name, Id);
            }
            return (categories);
        }

        /// <summary>
        /// Same pattern as GetCategoryList, for the Priorities resource, with the same warning-only
        /// Obsolete attribute.
        /// </summary>
        [Obsolete("We use an enum internally now.")]
        private List<Priority> GetPriorityList()
        {
            List<Priority> priorities = new List<Priority>();
            try
            {
                BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
                queryBuilder.RelativeQuery = "Priorities";
                BugstarQuery query = queryBuilder.ToQuery();
                // The stream is disposed by the using block. A null stream yields an empty list.
                using (Stream xml = Connection.RunQuery(query))
                {
                    if (xml != null)
                    {
                        // The response is deserialised into EnumObjectList<Priority>, and all its
                        // Items are copied across.
                        XmlSerializer ser = new XmlSerializer(typeof(EnumObjectList<Priority>));
                        EnumObjectList<Priority> objects = (EnumObjectList<Priority>)ser.Deserialize(xml);
                        priorities.AddRange(objects.Items);
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex, "Unhandled exception while getting the priority list for project '{0}' (id: {1}).", Name, Id);
            }
            return (priorities);
        }

        /// <summary>
        /// Processes the results of the query in the provided xml document in the 
        /// specified teams list.
        /// </summary>
        private void ProcessGetTeamsListXml(XDocument doc, List<Team> teams)
        {
            // Each team element becomes a Team owned by this project. The list passed in is filled
            // in place, so the callers keep any partial results.
            foreach (XElement element in doc.XPathSelectElements("teams/team"))
            {
                Team team = new Team(this, element);
                teams.Add(team);
            }
        }

        /// <summary>
        /// Creates and returns a query that when ran will get the teams list from bugstar
        /// </summary>
        private BugstarQuery GetTeamsListQuery()
        {
            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // Teams are read from the TeamsV2 resource.
            queryBuilder.RelativeQuery = "TeamsV2";
            return (queryBuilder.ToQuery());
        }

        /// <summary>
        /// Processes the results of the query in the provided xml document in the 
        /// specified default groups list.
        /// </summary>
        private void ProcessGetDefaultsGroupsXml(XDocument doc, List<DefaultGroup> defaultGroups)
        {
            // The Defaults response is read with the teams/team path, and each matched element
            // becomes a DefaultGroup owned by this project.
            foreach (XElement element in doc.XPathSelectElements("teams/team"))
            {
                DefaultGroup defaultGroup = new DefaultGroup(this, element);
                defaultGroups.Add(defaultGroup);
            }
        }

        /// <summary>
        /// Creates and returns a query that when ran will get the default group lists from bugstar
        /// </summary>
        private BugstarQuery GetDefaultsQuery()
        {
            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(Query);
            // The project's Defaults resource, shared by both default-group methods.
            queryBuilder.RelativeQuery = "Defaults";
            return (queryBuilder.ToQuery());
        }
        #endregion // Private Methods

        /// <summary>
        /// Parse users document
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private IEnumerable<User> ParseUsers(XDocument doc)
        {
            List<User> users = new List<User>();
            // The studio list is loaded again on every parse, so each user-list call also fetches
            // studios.
            Studio[] studios = Studio.GetStudios(Connection);
            // ToDictionary throws ArgumentException if two studios share an Id. That exception
            // reaches the calling method's catch, which then returns an empty user list.
            IDictionary<uint, Studio> studioLookup = studios.ToDictionary(item => item.Id);
            foreach (XElement element in doc.XPathSelectElements("users/user"))
            {
                User user = new User(this, element);

                Studio userStudio;
                // A user whose StudioId matches no studio keeps Studio unassigned. For example,
                // StudioId 3 links the studio whose Id is 3.
                if (studioLookup.TryGetValue(user.StudioId, out userStudio))
                    user.Studio = userStudio;

                users.Add(user);
            }

            return (users);
        }
    }

} // LORVIVIO.Interop.Bugstar.Organisation namespace
