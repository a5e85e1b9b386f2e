using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Interop.Bugstar.Attributes;
using LORVIVIO.Interop.Bugstar.Common;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// A central factory creator for actor objects.
    /// </summary>
    /// Treated as a singleton of sorts really
    /// due to the state being stored about the individual 
    /// teams and users. 
    /// 
    public static class ActorFactory
    {
        #region Properties
        /// <summary>
        /// Dictionary containing created actors.
        /// </summary>
        static IDictionary<uint, Actor> Actors;
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Static constructor; instantiates Actors dictionary.
        /// </summary>
        static ActorFactory()
        {
            // The dictionary is only read by Clear here; nothing in this class adds to it.
            Actors = new Dictionary<uint, Actor>();
        }
        #endregion // Constructor

        #region Static Controller Methods
        /// <summary>
        /// Create an actor by its BugStar Id number.
        /// </summary>
        /// <param name="project">Project whose connection is used to retrieve Actor data.</param>
        /// <param name="id">BugStar Id number of the actor.</param>
        public static Actor CreateActorById(Project project, uint id)
        {
            // Tries the team endpoint first and falls back to the user endpoint when no team
            // is found for the id.
            Actor team = CreateTeamById(project, id);
            if (team != null)
                return team;
            return CreateUserById(project, id);
        }

        /// <summary>
        /// Create an actor by its BugStar Id number.
        /// </summary>
        /// <param name="project">Project whose connection is used to retrieve user information.</param>
        /// <param name="id">BugStar Id number of the user.</param>
        public static Actor CreateUserById(Project project, uint id)
        {
            // The relative path is the users command joined to the id, e.g. id 42 gives "<users
            // command>/42" under the project's base query.
            BugstarQuery query = new BugstarQueryBuilder(project.Query)
            {
                RelativeQuery = String.Format("{0}/{1}", Commands.BugstarUsers, id),
            }.ToQuery();
            
            // Any failure, whether network, parse or constructor, is swallowed and reported as a
            // null return, so callers must null-check.
            try
            {
                // Attempt to retrieve user data from Bugstar.
                System.Xml.Linq.XDocument xmlDoc = project.Connection.RunQueryWithXmlResult(query);
                return new User(project, xmlDoc);
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Create an actor by its BugStar Id number.
        /// </summary>
        /// <param name="project">Project whose connection is used to retrieve Team data.</param>
        /// <param name="id">BugStar Id number of the team.</param>
        public static Actor CreateTeamById(Project project, uint id)
        {
            // Same shape as the user lookup, but under the teams command.
            BugstarQuery query = new BugstarQueryBuilder(project.Query)
            {
                RelativeQuery = String.Format("{0}/{1}", Commands.BugstarTeams, id),
            }.ToQuery();
            
            // As with users, every exception becomes a null return rather than propagating.
            try
            {
                // Attempt to retrieve team data from Bugstar.
                System.Xml.Linq.XDocument xmlDoc = project.Connection.RunQueryWithXmlResult(query);
                return new Team(project, xmlDoc);
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Clear out any created actor objects from memory.
        /// </summary>
        public static void Clear()
        {
            // Empties the shared actor dictionary for every caller, since the class is static.
            Actors.Clear();
        }
        #endregion // Static Controller Methods
    }

} // LORVIVIO.Interop.Bugstar namespace
