using System;
using System.Collections.Generic;
using LORVIVIO.Statistics.Common.Model.VerticaData;
using System.ServiceModel;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's VerticaData service.
    /// </summary>
    [ServiceContract]
    public interface IVerticaDataService
    {
        #region Methods
        /// <summary>
        /// Does a wildcard search on clan names.
        /// </summary>
        /// <param name="searchName">
        /// The search term to use.
        /// </param>
        /// <returns>
        /// A list containing the results of the search.
        /// </returns>
        [OperationContract]
        List<Clan> SearchForClan(String searchName);

        /// <summary>
        /// Gets all the members of a clan.
        /// </summary>
        /// <param name="id">
        /// The id of the clan.
        /// </param>
        /// <returns>
        /// A list containing the result of the search.
        /// </returns>
        [OperationContract]
        List<Gamer> GetClanMembers(String id);

        /// <summary>
        /// Does a wildcard search on gamer names.
        /// </summary>
        /// <param name="searchName">
        /// The search term to use.
        /// </param>
        /// <param name="platform">
        /// The platform to search on.
        /// </param>
        /// <returns>
        /// A list containing the results of the search.
        /// </returns>
        [OperationContract]
        List<Gamer> SearchForGamer(String searchName, String platform);

        /// <summary>
        /// Validates a list of gamers.
        /// </summary>
        /// <param name="gamers">
        /// The list of gamers to validate.
        /// </param>
        /// <returns>
        /// A list containing the results of the validation.
        /// </returns>
        [OperationContract]
        List<Gamer> ValidateGamerList(List<Gamer> gamers);

        /// <summary>
        /// Gets all the gamer groups.
        /// </summary>
        /// <returns>
        /// A list containing all the system gamer groups.
        /// </returns>
        [OperationContract]
        List<GamerGroup> GetGamerGroups();

        /// <summary>
        /// Creates a new gamer group in the database.
        /// </summary>
        /// <param name="group">
        /// The group to create.
        /// </param>
        /// <returns>
        /// A list of messages from the call.
        /// </returns>
        [OperationContract]
        List<String> CreateGamerGroup(GamerGroup group);

        /// <summary>
        /// Updates a existing gamer group in the database.
        /// </summary>
        /// <param name="group">
        /// The group to update.
        /// </param>
        /// <returns>
        /// A list of messages from the call.
        /// </returns>
        [OperationContract]
        List<String> UpdateGamerGroup(GamerGroup group, String name);

        /// <summary>
        /// Deletes a existing gamer group in the database.
        /// </summary>
        /// <param name="name">
        /// The name of the group to delete.
        /// </param>
        [OperationContract]
        void DeleteGamerGroup(String name);

        /// <summary>
        /// Does a wildcard search on mission names.
        /// </summary>
        /// <param name="searchName">
        /// The search term to use.
        /// </param>
        /// <param name="matchType">
        /// The match type filter.
        /// </param>
        /// <param name="missionCategory">
        /// The mission category filter.
        /// </param>
        /// <param name="published">
        /// The published filter.
        /// </param>
        /// <returns>
        /// A list containing the results of the search.
        /// </returns>
        [OperationContract]
        List<UGCMission> SearchForMission(String searchName, string matchType, string missionCategory, string published);

        /// <summary>
        /// Does a wildcard search on user names.
        /// </summary>
        /// <param name="searchName">
        /// The search term to use.
        /// </param>
        /// <returns>
        /// A list containing the results of the search.
        /// </returns>
        [OperationContract]
        List<String> SearchForUser(String searchName);

        /// <summary>
        /// Validates a list of user names.
        /// </summary>
        /// <param name="users">
        /// The list of users to validate.
        /// </param>
        /// <returns>
        /// A list containing the results of the validation.
        /// </returns>
        [OperationContract]
        List<String> ValidateUserList(List<String> users);

        /// <summary>
        /// Gets all the user groups.
        /// </summary>
        /// <returns>
        /// A list containing all the system user groups.
        /// </returns>
        [OperationContract]
        List<UserGroup> GetUserGroups();

        /// <summary>
        /// Creates a new user group in the database.
        /// </summary>
        /// <param name="group">
        /// The group to create.
        /// </param>
        /// <returns>
        /// A list of messages from the call.
        /// </returns>
        [OperationContract]
        List<String> CreateUserGroup(UserGroup group);

        /// <summary>
        /// Updates a existing user group in the database.
        /// </summary>
        /// <param name="group">
        /// The group to update.
        /// </param>
        /// <returns>
        /// A list of messages from the call.
        /// </returns>
        [OperationContract]
        List<String> UpdateUserGroup(UserGroup group, String name);

        /// <summary>
        /// Deletes a existing user group in the database.
        /// </summary>
        /// <param name="name">
        /// The name of the group to delete.
        /// </param>
        [OperationContract]
        void DeleteUserGroup(String name);
        #endregion // Methods
    } // IVerticaDataService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
