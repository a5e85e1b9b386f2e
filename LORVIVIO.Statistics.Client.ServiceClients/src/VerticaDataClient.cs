using System;
using System.Collections.Generic;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Common.Model.VerticaData;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    /// <summary>
    /// Represents the client that can call methods on the
    /// Vertica Data Service remote service host.
    /// </summary>
    public class VerticaDataClient : ClientBaseEx<IVerticaDataService>, IVerticaDataService
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="VerticaDataClient"/> 
        /// class using the specified remote service host.
        /// </summary>
        /// <param name="server">
        /// The server to use when constructing the endpoint client to make
        /// service calls.
        /// </param>
        public VerticaDataClient(IServer server)
            : base(server)
        {
        }
        #endregion // Constructor(s)

        #region IVerticaDataService Implementation
        /// <summary>
        /// Does a wildcard search on clan names.
        /// </summary>
        /// <param name="searchName">
        /// The search term to use.
        /// </param>
        /// <returns>
        /// A list containing the results of the search.
        /// </returns>
        public List<Clan> SearchForClan(String searchName)
        {
            // The search term goes to the service untouched, so any wildcard syntax, trimming or
            // case handling is the service's job. Null or empty terms are not rejected here.
            return ExecuteCommand(
                () => Channel.SearchForClan(searchName));
        }

        /// <summary>
        /// Gets all the members of a clan.
        /// </summary>
        /// <param name="id">
        /// The id of the clan.
        /// </param>
        /// <returns>
        /// A list containing the result of the search.
        /// </returns>
        public List<Gamer> GetClanMembers(String id)
        {
            // The clan id is a string and is not parsed or checked on the client, so a bad id only
            // shows up in what the service returns.
            return ExecuteCommand(
                () => Channel.GetClanMembers(id));
        }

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
        public List<Gamer> SearchForGamer(String searchName, String platform)
        {
            // Both arguments are passed in the same order the service contract declares. Swapping
            // searchName and platform would still compile, because both are strings.
            return ExecuteCommand(
                () => Channel.SearchForGamer(searchName, platform));
        }

        /// <summary>
        /// Validates a list of gamers.
        /// </summary>
        /// <param name="gamers">
        /// The list of gamers to validate.
        /// </param>
        /// <returns>
        /// A list containing the results of the validation.
        /// </returns>
        public List<Gamer> ValidateGamerList(List<Gamer> gamers)
        {
            // The result is a new list from the service, not the list passed in. Callers should
            // read the validation outcome from the return value.
            return ExecuteCommand(
                () => Channel.ValidateGamerList(gamers));
        }

        /// <summary>
        /// Gets all the gamer groups.
        /// </summary>
        /// <returns>
        /// A list containing all the system gamer groups.
        /// </returns>
        public List<GamerGroup> GetGamerGroups()
        {
            // No caching is done here, so every call goes out to the service.
            return ExecuteCommand(
                () => Channel.GetGamerGroups());
        }

        /// <summary>
        /// Creates a new gamer group in the database.
        /// </summary>
        /// <param name="group">
        /// The group to create.
        /// </param>
        /// <returns>
        /// A list of messages from the call.
        /// </returns>
        public List<String> CreateGamerGroup(GamerGroup group)
        {
            // Failures reported by the service come back as message strings in the returned list,
            // so callers must inspect it.
            return ExecuteCommand(
                () => Channel.CreateGamerGroup(group));
        }

        /// <summary>
        /// Updates a existing gamer group in the database.
        /// </summary>
        /// <param name="group">
        /// The group to update.
        /// </param>
        /// <returns>
        /// A list of messages from the call.
        /// </returns>
        public List<String> UpdateGamerGroup(GamerGroup group, String name)
        {
            // The name is passed separately from the group. It is sent in the second position,
            // matching the contract.
            return ExecuteCommand(
                () => Channel.UpdateGamerGroup(group, name));
        }

        /// <summary>
        /// Deletes a existing gamer group in the database.
        /// </summary>
        /// <param name="name">
        /// The name of the group to delete.
        /// </param>
        public void DeleteGamerGroup(String name)
        {
            // Nothing is returned, so a name that does not exist gives the caller no message.
            ExecuteCommand(() => Channel.DeleteGamerGroup(name));
        }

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
        public List<UGCMission> SearchForMission(
            String searchName, string matchType, string missionCategory, string published)
        {
            // All four filters are plain strings passed through unvalidated. Their order must
            // match the contract, because swapping any two would still compile.
            return ExecuteCommand(
                () => Channel.SearchForMission(searchName, matchType, missionCategory, published));
        }

        /// <summary>
        /// Does a wildcard search on user names.
        /// </summary>
        /// <param name="searchName">
        /// The search term to use.
        /// </param>
        /// <returns>
        /// A list containing the results of the search.
        /// </returns>
        public List<String> SearchForUser(String searchName)
        {
            // This returns plain user name strings, not model objects, unlike the gamer search.
            return ExecuteCommand(
                () => Channel.SearchForUser(searchName));
        }

        /// <summary>
        /// Validates a list of user names.
        /// </summary>
        /// <param name="users">
        /// The list of users to validate.
        /// </param>
        /// <returns>
        /// A list containing the results of the validation.
        /// </returns>
        public List<String> ValidateUserList(List<String> users)
        {
            // The names are sent as given, so duplicates or differences in case are left to the
            // service.
            return ExecuteCommand(
                () => Channel.ValidateUserList(users));
        }

        /// <summary>
        /// Gets all the user groups.
        /// </summary>
        /// <returns>
        /// A list containing all the system user groups.
        /// </returns>
        public List<UserGroup> GetUserGroups()
        {
            // As with gamer groups, no caching is done, so every call goes out to the service.
            return ExecuteCommand(
                () => Channel.GetUserGroups());
        }

        /// <summary>
        /// Creates a new user group in the database.
        /// </summary>
        /// <param name="group">
        /// The group to create.
        /// </param>
        /// <returns>
        /// A list of messages from the call.
        /// </returns>
        public List<String> CreateUserGroup(UserGroup group)
        {
            // Messages from the service come back in the returned list, so callers must check it.
            return ExecuteCommand(
                () => Channel.CreateUserGroup(group));
        }

        /// <summary>
        /// Updates a existing user group in the database.
        /// </summary>
        /// <param name="group">
        /// The group to update.
        /// </param>
        /// <returns>
        /// A list of messages from the call.
        /// </returns>
        public List<String> UpdateUserGroup(UserGroup group, String name)
        {
            // The argument order is group then name. Both must match the contract.
            return ExecuteCommand(
                () => Channel.UpdateUserGroup(group, name));
        }

        /// <summary>
        /// Deletes a existing user group in the database.
        /// </summary>
        /// <param name="name">
        /// The name of the group to delete.
        /// </param>
        public void DeleteUserGroup(String name)
        {
            // This is a void call, so the caller gets no messages back from it.
            ExecuteCommand(() => Channel.DeleteUserGroup(name));
        }
        #endregion // IVerticaDataService Implementation
    } // VerticaDataClient
}
