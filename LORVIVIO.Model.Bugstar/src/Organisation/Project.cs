/*
 * Models one project on a Bugstar server and fetches its related data over REST on demand. The
 * static GetProjects and GetProjectById run a query, load the reply stream into an XmlDocument and
 * build Project instances through Deserialise, which fills Id and Name. Each array property calls
 * a private lookup on every read, so each access sends a fresh request and nothing is cached.
 * Instance lookups use the project's own Query as the base for a BugstarQueryBuilder and parse the
 * XML reply into child objects that receive this project. Most of them log and swallow exceptions
 * and return what was collected; GetOpenBugsInArea lets errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Net;
using LORVIVIO.Model.Bugstar.Common;
using LORVIVIO.Model.Bugstar.Game;

namespace LORVIVIO.Model.Bugstar.Organisation
{
    /// <summary>
    /// Represents a Bugstar project.
    /// </summary>
    public class Project :
        BugstarObject
    {
        #region Constants

        /// <summary>
        /// Used for logging.
        /// </summary>
        private static readonly string LOG_CTX = "Bugstar:Project";

        #endregion Constants


        #region Properties

        /// <summary>
        /// The URI to use when requesting information about this object.
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                // A new query is built on every read. Its path is the projects command followed by
                // this project's Id, so Id must be set before any lookup uses this query as its
                // base.
                BugstarQueryBuilder builder = new BugstarQueryBuilder(Connection.Config);
                builder.RelativeQuery = String.Format("{0}/{1}", Common.Commands.BUGSTAR_PROJECTS, Id.ToString());
                return builder.ToQuery();
            }
        }

        /// <summary>
        /// The project name.
        /// </summary>
        public string Name
        {
            // Set by Deserialise from the node's name attribute, or by a subclass.
            get;
            protected set;
        }

        /// <summary>
        /// Missions associated with this project
        /// </summary>
        public Mission[] Missions
        {
            // Each read sends a new request and builds new Mission objects, so a caller that needs
            // the list more than once should keep the returned array.
            get { return GetMissionsList().ToArray(); }
        }

        /// <summary>
        /// The current user that the Bugstar connection has been authenticated
        /// with.
        /// </summary>
        public User CurrentUser
        {
            // Costs two requests: one for the current user's id and one for the whole user list
            // through Users. The result is null when either gives nothing usable.
            get { return GetCurrentUser(); }
        }

        /// <summary>
        /// All users on the project.
        /// </summary>
        public User[] Users
        {
            // Wraps GetUsersList. After a failure the array holds the users parsed before the
            // exception, possibly none.
            get { return GetUsersList().ToArray(); }
        }

        /// <summary>
        /// Maps associated with this project
        /// </summary>
        public Map[] Maps
        {
            // Each read queries the maps command again and returns new Map objects.
            get { return GetMapList().ToArray(); }
        }

        /// <summary>
        /// Components associated with this project
        /// </summary>
        public Component[] Components
        {
            // Each read queries the components command again and returns new Component objects.
            get { return GetComponentsList().ToArray(); }
        }

        /// <summary>
        /// Categories associated with the project
        /// </summary>
        public Category[] Categories
        {
            // Reads through a lookup marked Obsolete, which deserialises the whole reply with
            // XmlSerializer instead of walking nodes.
            get { return GetCategoryList().ToArray(); }
        }

        /// <summary>
        /// Priorities associated with the project
        /// </summary>
        public Priority[] Priorities
        {
            // Same as Categories but for priorities, and also through an Obsolete-marked lookup.
            get { return GetPriorityList().ToArray(); }
        }

        #endregion Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor; taking a bugstar connection.
        /// </summary>
        /// <param name="connection"></param>
        public Project(BugstarConnection connection)
            : base(connection)
        {
            this.Connection = connection;
        }

        #endregion Constructor(s)

        #region Controller Methods

        /// <summary>
        /// Deserialise the project data from Xml.
        /// </summary>
        /// <param name="node"></param>
        public override void Deserialise(XmlNode node)
        {
            // The id attribute is required and a missing one throws ArgumentException. A value
            // that is not an unsigned number makes UInt32.Parse throw; for example "-1" overflows.
            XmlAttribute idAttr = node.Attributes["id"];
            if (null == idAttr)
                throw new ArgumentException("ID attribute missing for project.");
            this.Id = UInt32.Parse(idAttr.Value);

            // Id is already assigned by this point. A node without a name leaves the object with
            // its Id set and Name unchanged, and the exception message carries that Id.
            XmlAttribute nameAttr = node.Attributes["name"];
            if (null == nameAttr)
                throw new ArgumentException(String.Format("Name attribute missing for project (id: {0}).", this.Id));
            this.Name = nameAttr.Value;
        }

        /// <summary>
        /// Return a Project object from a specific Project ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Project object for the project id on connection; else null if there is an error.</returns>
        public static Project GetProjectById(BugstarConnection connection, uint id)
        {
            // Stays null unless the reply has a project root. A null result therefore covers a
            // null stream, an unexpected root element and any logged exception.
            Project project = null;
            try
            {
                BugstarQueryBuilder builder = new BugstarQueryBuilder(connection.Config);
                builder.RelativeQuery = String.Format("{0}/{1}", Common.Commands.BUGSTAR_PROJECTS, id.ToString());
                BugstarQuery query = builder.ToQuery();

                Stream s = connection.RunQuery(query);
                if (null != s)
                {
                    // Deserialise the Stream into an XmlDocument.
                    XmlDocument projectsDoc = new XmlDocument();
                    projectsDoc.Load(s);

                    // The absolute path requires the document element to be named project. Any
                    // other root yields null rather than an exception.
                    XmlNode projectNode = projectsDoc.SelectSingleNode("/project");
                    if (null != projectNode)
                    {
                        project = new Project(connection);
                        project.Deserialise(projectNode);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including those from Deserialise, are logged and not rethrown, so
                // callers must check for null.
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, ex,
                    "Unhandled exception while getting information for project '{0}'.", id);
            }
            return (project);
        }

        /// <summary>
        /// Return an array of configured Bugstar projects.
        /// </summary>
        /// <returns>
        /// Array of Projects; empty if there is an error.
        /// </returns>
        public static Project[] GetProjects(BugstarConnection connection)
        {
            // The list is created outside the try, so projects parsed before a failure are still
            // returned.
            List<Project> projects = new List<Project>();
            try
            {
                BugstarQueryBuilder builder = new BugstarQueryBuilder(connection.Config);
                builder.RelativeQuery = Common.Commands.BUGSTAR_PROJECTS;
                BugstarQuery query = builder.ToQuery();

                Stream s = connection.RunQuery(query);

                // Deserialise the Stream into an XmlDocument.
                XmlDocument projectsDoc = new XmlDocument();
                projectsDoc.Load(s);

                // Only project elements directly under a projects root are read; any other root
                // gives an empty array.
                XmlNodeList projectNodes = projectsDoc.SelectNodes("/projects/project");
                foreach (XmlNode projectNode in projectNodes)
                {
                    Project project = new Project(connection);
                    project.Deserialise(projectNode);
                    projects.Add(project);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, ex,
                    "Unhandled exception while getting the project list.");

            }
            // The array is a copy of the list and can be empty; it is never null.
            return (projects.ToArray());
        }
        #endregion Controller Methods

        #region Public Methods

        /// <summary>
        /// Asks only for the Id field of each open bug near the location.
        /// </summary>
        public List<Bug> GetOpenBugsInArea(Vector2f location, float radius)
        {
            return GetOpenBugsInArea(location, radius, "Id");
        }

        /// <summary>
        /// fields is sent unchanged as the fields query parameter, so it decides which bug data the
        /// server includes in each bug element.
        /// </summary>
        public List<Bug> GetOpenBugsInArea(Vector2f location, float radius, string fields)
        {
            List<Bug> results = new List<Bug>();

            // This project's Query is the builder's base, and the bugs, searches and
            // open-by-location commands are joined as the relative path.
            BugstarQueryBuilder builder = new BugstarQueryBuilder(this.Connection.Config, this.Query);
            builder.RelativeQuery = String.Format("{0}/{1}/{2}", Common.Commands.BUGSTAR_BUGS, Common.Commands.BUGSTAR_SEARCHES, Common.Commands.BUGSTAR_SEARCH_MODE_OPENBYLOCATION);
            // The float values use the invariant culture, so the decimal separator does not
            // depend on the machine's locale.
            builder.Parameters.Add("radius", radius.ToString(CultureInfo.InvariantCulture));
            builder.Parameters.Add("x", location.X.ToString(CultureInfo.InvariantCulture));
            builder.Parameters.Add("y", location.Y.ToString(CultureInfo.InvariantCulture));
            builder.Parameters.Add("z", "100");
            builder.Parameters.Add("fields", fields);

            BugstarQuery query = builder.ToQuery();

            // There is no try/catch in this method, so query, network and XML errors propagate to
            // the caller, unlike the other lookups in this class.
            Stream s = this.Connection.RunQuery(query);
            // A null stream gives an empty list rather than an error.
            if (null != s)
            {
                XmlDocument bugsDoc = new XmlDocument();
                bugsDoc.Load(s);

                // Each bug element under a bugs root becomes a Bug owned by this project, kept in
                // reply order.
                XmlNodeList nodes = bugsDoc.SelectNodes("/bugs/bug");
                foreach (XmlNode node in nodes)
                {
                    Bug bug = new Bug(this);
                    bug.Deserialise(node);
                    results.Add(bug);
                }
            }
        
            return results;
        }

        /// <summary>
        /// Return an array of available user team for this project.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Team> GetTeamsList()
        {
            // Teams parsed before a failure remain in the returned list; the list is empty if the
            // first step fails.
            List<Team> teams = new List<Team>();
            try
            {
                BugstarQueryBuilder builder = new BugstarQueryBuilder(this.Connection.Config, this.Query);
                builder.RelativeQuery = Common.Commands.BUGSTAR_TEAMS;
                BugstarQuery query = builder.ToQuery();
                // The using block disposes the response stream after parsing, including when
                // parsing throws.
                using (Stream s = this.Connection.RunQuery(query))
                {
                    if (null != s)
                    {
                        // Deserialise the Stream into an XmlDocument.
                        XmlDocument teamsDoc = new XmlDocument();
                        teamsDoc.Load(s);

                        // Each team element under a teams root becomes a Team owned by this
                        // project.
                        XmlNodeList nodes = teamsDoc.SelectNodes("/teams/team");
                        foreach (XmlNode node in nodes)
                        {
                            Team team = new Team(this);
                            team.Deserialise(node);
                            teams.Add(team);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, ex,
                    "Unhandled exception while getting the list of teams for project '{0}' (id: {1}).", this.Name, this.Id);
            }
            return (teams);
        }
        
        /// <summary>
        /// Return a collection of available project users for this project.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<User> GetUsersList()
        {
            // Empty when the stream is null or the request fails; partial when parsing fails
            // midway.
            List<User> users = new List<User>();
            try
            {
                BugstarQueryBuilder builder = new BugstarQueryBuilder(this.Connection.Config, this.Query);
                builder.RelativeQuery = Common.Commands.BUGSTAR_USERS;
                BugstarQuery query = builder.ToQuery();
                using (Stream s = this.Connection.RunQuery(query))
                {
                    if (null != s)
                    {
                        // Deserialise the Stream into an XmlDocument.
                        XmlDocument usersDoc = new XmlDocument();
                        usersDoc.Load(s);

                        // User.Deserialise throws when username or friendlyName is missing. One
                        // malformed user element therefore stops the loop, and the list keeps only
                        // the users before it.
                        XmlNodeList userNodes = usersDoc.SelectNodes("/users/user");
                        foreach (XmlNode userNode in userNodes)
                        {
                            User user = new User(this);
                            user.Deserialise(userNode);
                            users.Add(user);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, ex,
                    "Unhandled exception while getting the list of users for project '{0}' (id: {1}).", this.Name, this.Id);
            }
            return (users);
        }

        #endregion Public Methods
        
        #region Private Methods

        /// <summary>
        /// Returns a list of the maps for the current project
        /// </summary>
        /// <returns></returns>
        private List<Game.Map> GetMapList()
        {
            // Follows the same request, parse and log pattern as GetTeamsList, using the maps
            // command and map elements.
            List<Game.Map> results = new List<Game.Map>();
            try
            {
                BugstarQueryBuilder builder = new BugstarQueryBuilder(this.Connection.Config, this.Query);
                builder.RelativeQuery = Common.Commands.BUGSTAR_MAPS;
                BugstarQuery query = builder.ToQuery();
                using (Stream s = this.Connection.RunQuery(query))
                {
                    if (null != s)
                    {
                        // Deserialise the Stream into an XmlDocument.
                        XmlDocument mapsDoc = new XmlDocument();
                        mapsDoc.Load(s);

                        XmlNodeList mapNodes = mapsDoc.SelectNodes("/maps/map");
                        foreach (XmlNode mapNode in mapNodes)
                        {
                            Game.Map map = new Game.Map(this);
                            map.Deserialise(mapNode);
                            results.Add(map);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, ex,
                    "Unhandled exception while getting the list of maps for project '{0}' (id: {1}).", this.Name, this.Id);
            }
            return (results);
        }

        /// <summary>
        /// Returns the user object that the Bugstar connection has been authenticated with.
        /// </summary>
        /// <returns></returns>
        private User GetCurrentUser()
        {
            // Remains null unless a user with the reported id is found.
            User results = null;
            try
            {
                BugstarQueryBuilder builder = new BugstarQueryBuilder(Connection.Config, Query);
                builder.RelativeQuery = Commands.BUGSTAR_CURRENTUSER;
                BugstarQuery query = builder.ToQuery();
                using (Stream s = Connection.RunQuery(query))
                {
                    if (null != s)
                    {
                        // Deserialise the Stream into an XmlDocument.
                        XmlDocument currentUserDoc = new XmlDocument();
                        currentUserDoc.Load(s);

                        // Only the id child of the user root is read from this reply. The full
                        // User object is taken from the project's user list instead.
                        XmlNode currentUserIdNode = currentUserDoc.SelectSingleNode("/user/id");
                        if (currentUserIdNode != null)
                        {
                            // The id text goes through int.Parse, so non-numeric text throws and
                            // is logged. For example, text 42 returns the first user whose Id is
                            // 42, or null if there is none. Returning here leaves the using block,
                            // which still disposes the stream.
                            return Users.FirstOrDefault(item => (long)item.Id == int.Parse(currentUserIdNode.InnerText));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, ex,
                    "Unhandled exception while getting the list of users for project '{0}' (id: {1}).", this.Name, this.Id);
            }
            return (results);
        }

        /// <summary>
        /// Return all of the missions associated with this project
        /// </summary>
        /// <returns></returns>
        private List<LORVIVIO.Model.Bugstar.Game.Mission> GetMissionsList()
        {
            // Each mission element under a missions root becomes a Mission that receives this
            // project as owner.
            List<LORVIVIO.Model.Bugstar.Game.Mission> results = new List<LORVIVIO.Model.Bugstar.Game.Mission>();
            try
            {
                BugstarQueryBuilder builder = new BugstarQueryBuilder(this.Connection.Config, this.Query);
                builder.RelativeQuery = Common.Commands.BUGSTAR_MISSIONS;
                BugstarQuery query = builder.ToQuery();
                using (Stream s = Connection.RunQuery(query))
                {
                    if (null != s)
                    {
                        // Deserialise the Stream into an XmlDocument.
                        XmlDocument missionsDoc = new XmlDocument();
                        missionsDoc.Load(s);

                        XmlNodeList missionNodes = missionsDoc.SelectNodes("/missions/mission");
                        foreach (XmlNode missionNode in missionNodes)
                        {
                            LORVIVIO.Model.Bugstar.Game.Mission mission = new LORVIVIO.Model.Bugstar.Game.Mission(this);
                            mission.Deserialise(missionNode);
                            results.Add(mission);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, ex,
                    "Unhandled exception while getting the list of missions for project '{0}' (id: {1}).", this.Name, this.Id);
            }
            return (results);
        }

        /// <summary>
        /// Returns all of the components associated with this project
        /// </summary>
        /// <returns></returns>
        private List<Component> GetComponentsList()
        {
            // Same pattern for components. A failure is logged, and the components parsed before
            // it are returned.
            List<Component> results = new List<Component>();
            try
            {
                BugstarQueryBuilder builder = new BugstarQueryBuilder(this.Connection.Config, this.Query);
                builder.RelativeQuery = Common.Commands.BUGSTAR_COMPONENTS;
                BugstarQuery query = builder.ToQuery();
                using (Stream s = Connection.RunQuery(query))
                {
                    if (null != s)
                    {
                        // Deserialise the Stream into an XmlDocument.
                        XmlDocument componentsDoc = new XmlDocument();
                        componentsDoc.Load(s);

                        XmlNodeList componentNodes = componentsDoc.SelectNodes("/components/component");
                        foreach (XmlNode componentNode in componentNodes)
                        {
                            Component component = new Component(this);
                            component.Deserialise(componentNode);
                            results.Add(component);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, ex,
                    "Unhandled exception while getting the list of missions for project '{0}' (id: {1}).", this.Name, this.Id);
            }
            return (results);
        }

        /// <summary>
        /// Returns the categories associated with this project
        /// </summary>
        /// <returns></returns>
        [Obsolete("We use an enum internally now.")]
        private List<Common.Category> GetCategoryList()
        {
            List<Common.Category> results = new List<Common.Category>();
            try
            {
                // The query is built with BugstarQuery's own constructor from the config, the
                // project's query and the command, instead of with a builder.
                BugstarQuery query = new BugstarQuery(this.Connection.Config, this.Query, Common.Commands.BUGSTAR_CATEGORIES);
                using (Stream s = this.Connection.RunQuery(query))
                {
                    if (s != null)
                    {
                        // XmlSerializer maps the whole reply onto EnumObjectList<Category>, and
                        // its Items are copied into the list. A reply that does not fit that shape
                        // makes Deserialize throw InvalidOperationException, which is logged and
                        // leaves an empty list.
                        XmlSerializer serialiser = new XmlSerializer(typeof(EnumObjectList<Common.Category>));
                        EnumObjectList<Category> categories = (EnumObjectList<Category>)serialiser.Deserialize(s);
                        results.AddRange(categories.Items);
                    }
                }
            }
            catch (Exception e)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, e, 
                    "Unhandled exception while getting the category list for project '{0}' (id: {1}).", this.Name, this.Id);
            }
            return results;
        }

        /// <summary>
        /// Returns the priorities associated with this project
        /// </summary>
        /// <returns></returns>
        [Obsolete("We use an enum internally now.")]
        private List<Priority> GetPriorityList()
        {
            List<Priority> results = new List<Priority>();
            try
            {
                // Same construction as GetCategoryList, using the priorities command.
                BugstarQuery query = new BugstarQuery(this.Connection.Config, this.Query, Common.Commands.BUGSTAR_PRIORITIES);
                using (Stream s = this.Connection.RunQuery(query))
                {
                    if (s != null)
                    {
                        XmlSerializer serialiser = new XmlSerializer(typeof(EnumObjectList<Common.Priority>));
                        // The reply must fit EnumObjectList<Priority>; otherwise the logged
                        // exception leaves the list empty.
                        EnumObjectList<Common.Priority> priorities = (EnumObjectList<Common.Priority>)serialiser.Deserialize(s);
                        results.AddRange(priorities.Items);
                    }
                }
            }
            catch (Exception e)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, e, 
                    "Unhandled exception while getting the priority list for project '{0}' (id: {1}).", this.Name, this.Id);
            }
            return results;
        }
        
        #endregion Private Methods
    } // Project
} // LORVIVIO.Model.Bugstar.Organisation namespace
