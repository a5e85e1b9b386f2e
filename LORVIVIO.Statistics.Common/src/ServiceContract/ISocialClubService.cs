using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Model.SocialClub;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's SocialClub service.
    /// </summary>
    [ServiceContract]
    public interface ISocialClubService
    {
        #region Methods
        /// <summary>
        /// Get the missions for the specified match type.
        /// </summary>
        [OperationContract]
        List<FreemodeMission> GetMissions(String matchType);

        /// <summary>
        /// Get a list of all actors in the system.
        /// </summary>
        [OperationContract]
        List<Actor> GetActors();

        /// <summary>
        /// Get a list of all the users in the system.
        /// </summary>
        [OperationContract]
        List<LORVIVIO.Statistics.Common.Model.SocialClub.User> GetUsers();

        /// <summary>
        /// Get a specific user in the system that has the specified id.
        /// </summary>
        [OperationContract]
        LORVIVIO.Statistics.Common.Model.SocialClub.User GetUserById(String userId);

        /// <summary>
        /// Get a specific user in the system.
        /// </summary>
        [OperationContract]
        LORVIVIO.Statistics.Common.Model.SocialClub.User GetUserBySolvitraId(String solvitraId);

        /// <summary>
        /// Create a user and add it into the social club.
        /// </summary>
        [OperationContract]
        LORVIVIO.Statistics.Common.Model.SocialClub.User CreateUser(LORVIVIO.Statistics.Common.Model.SocialClub.User user);

        /// <summary>
        /// Get a list of all the groups in the system.
        /// </summary>
        [OperationContract]
        List<ActorGroup> GetGroups();

        /// <summary>
        /// Get a list of all the group hierarchies.
        /// </summary>
        [OperationContract]
        List<ActorGroupHierarchy> GetGroupHierarchy();

        /// <summary>
        /// Create a top level group.
        /// </summary>
        [OperationContract]
        ActorGroup CreateTopLevelGroup(ActorGroup group);

        /// <summary>
        /// Get a list of users in a group.
        /// </summary>
        [OperationContract]
        List<LORVIVIO.Statistics.Common.Model.SocialClub.User> GetUsersInGroup(string groupId, bool recursive);

        /// <summary>
        /// Adds an existing user to an existing group; both are referenced by id.
        /// </summary>
        [OperationContract]
        void AddUserToGroup(String groupId, String userId);

        /// <summary>
        /// Create a sub group with a specified parent.
        /// </summary>
        [OperationContract]
        ActorGroup CreateSubGroup(String groupId, ActorGroup group);

        /// <summary>
        /// Remove a specified user from a specified group.
        /// </summary>
        [OperationContract]
        void RemoveUserFromGroup(String groupId, String userId);

        /// <summary>
        /// Detaches subGroupId from its parent groupId; both ids are passed through unchanged.
        /// </summary>
        [OperationContract]
        void RemoveSubGroupFromGroup(String groupId, String subGroupId);

        /// <summary>
        /// Get a list of all the countries in the system.
        /// </summary>
        [OperationContract]
        List<Country> GetCountries();

        /// <summary>
        /// Create a country an add it into the service.
        /// </summary>
        [OperationContract]
        Country CreateCountry(Country country);
        #endregion // Methods
    } // ISocialClubService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
