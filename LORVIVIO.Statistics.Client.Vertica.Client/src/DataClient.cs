using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Vertica.Dto;
using LORVIVIO.Statistics.Common.Model.SocialClub;
using LORVIVIO.Statistics.Common.Model.VerticaData;
using LORVIVIO.Statistics.Common.Vertica.ServiceContract;
using System.Collections.Generic;
using System.ServiceModel;

namespace LORVIVIO.Statistics.Client.Vertica.Client
{
    /// <summary>
    /// The service client that connects to the vertica data service.
    /// </summary>
    public class DataClient : ClientBaseEx<IDataService>, IDataService
    {
        #region Constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="DataClient"/>
        /// class.
        /// </summary>
        public DataClient(IVerticaServer server)
            : base(server)
        {
        }
        #endregion // Constructor

        #region IDataService implementation

        /// <summary>
        /// Returns all of the build features.
        /// </summary>
        /// <returns></returns>
        public List<BuildFeatures> GetAllBuildFeatures()
        {
            // Every call goes through the shared wrapper, so each failure is logged once here and
            // then rethrown to the caller.
            return ExecuteCommand(() => Channel.GetAllBuildFeatures());
        }

        /// <summary>
        /// Searches for a clan name that either starts with or equals the given search name.
        /// </summary>
        /// <param name="searchName">The clan name that is to be searched for.</param>
        /// <returns>A list of match clan objects.</returns>
        public List<Clan> SearchForClan(string searchName)
        {
            // The search string is forwarded unchanged; how an empty or null name is matched is
            // decided by the service.
            return ExecuteCommand(() => Channel.SearchForClan(searchName));
        }

        /// <summary>
        /// Returns all of the clan members for the clan with the specified id.
        /// </summary>
        /// <param name="id">The id of the clan to pull the members from.</param>
        /// <returns>A list of gamers that have been matched.</returns>
        public List<Gamer> GetClanMembers(string id)
        {
            // The clan id is sent as a string and returned members are whatever the service finds,
            // possibly an empty list.
            return ExecuteCommand(() => Channel.GetClanMembers(id));
        }

        /// <summary>
        /// Searches for a gamer name that either starts with or equals the given search name.
        /// </summary>
        /// <param name="searchName">The gamer name that is to be searched for.</param>
        /// <param name="platforms">The platforms that the gamers are to be valid for.</param>
        /// <returns>A list of gamers that have been matched.</returns>
        public List<Gamer> SearchForGamer(string searchName, IList<TELLAVO.TELLAVOPlatform> platforms)
        {
            // The platform list restricts which gamers can match and is passed to the service as
            // given.
            return ExecuteCommand(() => Channel.SearchForGamer(searchName, platforms));
        }

        /// <summary>
        /// Given a list (must be single instances) of gamers this method verifies that
        /// they are valid and updates any properties (id) that is set in the
        /// list. Any gamers that are missing are removed.
        /// </summary>
        /// <param name="gamers">The gamer list to verify against against.</param>
        /// <returns>The updated gamer with the id values.</returns>
        public List<Gamer> ValidateGamerList(List<Gamer> gamers)
        {
            // The returned list replaces the input: missing gamers are dropped and ids filled in,
            // so callers should use the result rather than the list they passed.
            return ExecuteCommand(() => Channel.ValidateGamerList(gamers));
        }

        /// <summary>
        /// Searches for a username.
        /// </summary>
        /// <param name="searchName">The username that is to be searched for.</param>
        /// <returns>A list of usernames that have been matched.</returns>
        public List<string> SearchForUser(string searchName)
        {
            // Only usernames come back, not user objects.
            return ExecuteCommand(() => Channel.SearchForUser(searchName));
        }

        /// <summary>
        /// Given a list (of single instance users) this method verifies that
        /// they are valid. Any users that are missing are removed.
        /// </summary>
        /// <param name="users">The user list to verify against against.</param>
        /// <returns>The updated user.</returns>
        public List<string> ValidateUserList(List<string> users)
        {
            // As with gamers, the result may be shorter than the input because unknown users are
            // removed.
            return ExecuteCommand(() => Channel.ValidateUserList(users));
        }

        /// <summary>
        /// Searches for a missions.
        /// </summary>
        /// <param name="searchName">The name that is to be searched for.</param>
        /// <param name="filters">The filters to apply to the search.</param>
        /// <returns>A list of matching missions.</returns>
        public List<UGCMission> SearchForMission(string searchName, Common.Vertica.Dto.MissionSearchFilters filters)
        {
            // Filters are passed to the service together with the name and applied there.
            return ExecuteCommand(() => Channel.SearchForMission(searchName, filters));
        }

        /// <summary>
        /// Returns a list of all countries.
        /// </summary>
        /// <returns>List of countries.</returns>
        public List<Country> GetCountries()
        {
            // The full country list is fetched on each call; nothing is cached on this side.
            return ExecuteCommand(() => Channel.GetCountries());
        }
        #endregion // IDataService implementation
    } // DataClient
} // LORVIVIO.Statistics.Client.Vertica.Client
