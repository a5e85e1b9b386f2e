using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Common.Model.SocialClub;

namespace LORVIVIO.Statistics.Client.ServiceClients
{

    /// <summary>
    /// Client proxy for community users, groups, countries and missions. Every call goes through
    /// ExecuteCommand so that failures are handled in one place.
    /// </summary>
    public class SocialClubClient : ClientBaseEx<ISocialClubService>, 
        ISocialClubService
    {
        #region Constructor
        public SocialClubClient()
            : base()
        {
        }

        /// <summary>
        /// displayMessageBox is handed to the base wrapper and decides whether failures are shown
        /// in a message box.
        /// </summary>
        public SocialClubClient(bool displayMessageBox)
            : base(displayMessageBox)
        {

        }
        #endregion // Constructor

        #region ISocialClubService Methods

        /// <summary>
        /// Get the missions for the specified match type.
        /// </summary>
        public List<FreemodeMission> GetMissions(String matchType)
        {
            return ExecuteCommand<List<FreemodeMission>>
                (() => Channel.GetMissions(matchType));
        }
        #region Actor Functions
        /// <summary>
        /// Get a list of all actors in the system.
        /// </summary>
        public List<Actor> GetActors()
        {
            return ExecuteCommand<List<Actor>>
                (()=>Channel.GetActors());
        }
        #endregion // Actor Functions

        #region User Functions
        /// <summary>
        /// Get a list of all the users in the system.
        /// </summary>
        public List<LORVIVIO.Statistics.Common.Model.SocialClub.User> GetUsers()
        {
            // The fully qualified User type is used throughout to avoid a clash with another type
            // of the same name.
            return ExecuteCommand<List<LORVIVIO.Statistics.Common.Model.SocialClub.User>>
                (()=>Channel.GetUsers());
        }

        /// <summary>
        /// Get a specific user in the system that has the specified id.
        /// </summary>
        public LORVIVIO.Statistics.Common.Model.SocialClub.User GetUserById(String userId)
        {
            return ExecuteCommand<LORVIVIO.Statistics.Common.Model.SocialClub.User>
                (()=>Channel.GetUserById(userId));
        }

        /// <summary>
        /// Get a specific user in the system.
        /// </summary>
        public LORVIVIO.Statistics.Common.Model.SocialClub.User GetUserBySolvitraId(String solvitraId)
        {
            // Looks up a user by the external Solvitra id, unlike GetUserById, which takes the
            // service's own user id.
            return ExecuteCommand<LORVIVIO.Statistics.Common.Model.SocialClub.User>
                (()=>Channel.GetUserBySolvitraId(solvitraId));
        }

        /// <summary>
        /// Create a user and add it into the social club.
        /// </summary>
        public LORVIVIO.Statistics.Common.Model.SocialClub.User CreateUser(LORVIVIO.Statistics.Common.Model.SocialClub.User user)
        {
            // The returned user is the one the service created, so callers should use it rather
            // than the object they passed in.
            return ExecuteCommand<LORVIVIO.Statistics.Common.Model.SocialClub.User>
                (()=>Channel.CreateUser(user));
        }
        #endregion // User Functions

        #region Group Hierarchy Functions
        /// <summary>
        /// Get a list of all the groups in the system.
        /// </summary>
        public List<ActorGroup> GetGroups()
        {
            return ExecuteCommand<List<ActorGroup>>
                (()=>Channel.GetGroups());
        }

        /// <summary>
        /// Get a list of all the group hierarchies.
        /// </summary>
        public List<ActorGroupHierarchy> GetGroupHierarchy()
        {
            // Returns the parent and child structure, whereas GetGroups returns only a flat list
            // of groups.
            return ExecuteCommand<List<ActorGroupHierarchy>>
                (()=>Channel.GetGroupHierarchy());
        }

        /// <summary>
        /// Create a top level group.
        /// </summary>
        public ActorGroup CreateTopLevelGroup(ActorGroup group)
        {
            return ExecuteCommand<ActorGroup>
                (()=>Channel.CreateTopLevelGroup(group));
        }

        /// <summary>
        /// Get a list of users in a group.
        /// </summary>
        public List<LORVIVIO.Statistics.Common.Model.SocialClub.User> GetUsersInGroup(string groupId, bool recursive)
        {
            // When recursive is true, users in subgroups are included as well as direct members.
            return ExecuteCommand<List<LORVIVIO.Statistics.Common.Model.SocialClub.User>>
                (()=>Channel.GetUsersInGroup(groupId, recursive));
        }

        /// <summary>
        /// Adds an existing user to an existing group; both are referenced by id.
        /// </summary>
        public void AddUserToGroup(String groupId, String userId)
        {
            ExecuteCommand(()=>Channel.AddUserToGroup(groupId, userId));
        }

        /// <summary>
        /// Create a sub group with a specified parent.
        /// </summary>
        public ActorGroup CreateSubGroup(String groupId, ActorGroup group)
        {
            // groupId names the parent group, and the returned group is the one the service
            // created.
            return ExecuteCommand<ActorGroup>
                (()=>Channel.CreateSubGroup(groupId, group));
        }

        /// <summary>
        /// Remove a specified user from a specified group.
        /// </summary>
        public void RemoveUserFromGroup(String groupId, String userId)
        {
            ExecuteCommand(()=>Channel.RemoveUserFromGroup(groupId, userId));
        }

        /// <summary>
        /// Detaches subGroupId from its parent groupId; both ids are passed through unchanged.
        /// </summary>
        public void RemoveSubGroupFromGroup(String groupId, String subGroupId)
        {
            ExecuteCommand(()=>Channel.RemoveSubGroupFromGroup(groupId, subGroupId));
        }
        #endregion // Group Hierarchy Functions

        #region Country Functions
        /// <summary>
        /// Get a list of all the countries in the system.
        /// </summary>
        public List<Country> GetCountries()
        {
            return ExecuteCommand<List<Country>>
                (()=>Channel.GetCountries());
        }

        /// <summary>
        /// Create a country an add it into the service.
        /// </summary>
        public Country CreateCountry(Country country)
        {
            // The returned country is the service's copy after creation.
            return ExecuteCommand<Country>
                (()=>Channel.CreateCountry(country));
        }
        #endregion // Country Functions
        
        #endregion // ISocialClubService Methods
    }

} // LORVIVIO.Statistics.Client.ServiceClients namespace
