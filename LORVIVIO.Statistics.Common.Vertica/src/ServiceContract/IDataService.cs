/*
 * Declares the WCF operations for looking up clans, gamers, users, missions, countries and build
 * features, with WebGet or WebInvoke mapping each one to a REST route. Lookups with no request
 * body use GET and take any search term from the query string. Lookups that also need a list or
 * filter object use POST, taking the term from the query and the object from the request body.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Common = LORVIVIO.Statistics.Common;
using ModelSC = LORVIVIO.Statistics.Common.Model.SocialClub;
using ModelVD = LORVIVIO.Statistics.Common.Model.VerticaData;
using TELLAVO = LORVIVIO.TELLAVO;
using Dto = LORVIVIO.Statistics.Common.Vertica.Dto;

namespace LORVIVIO.Statistics.Common.Vertica.ServiceContract
{
    /// <summary>
    /// The WCF contract for the data service
    /// </summary>
    [ServiceContract]
    public interface IDataService
    {
        #region Build Requests

        /// <summary>
        /// Gets a list of features that are reportable to the statistics system.
        /// </summary>
        [WebGet(UriTemplate = "Builds/Features")]
        [OperationContract]
        List<Dto.BuildFeatures> GetAllBuildFeatures();

        #endregion // Build Requests

        [OperationContract]
        [WebGet(UriTemplate = "Clans/Search?name={searchName}")]
        List<ModelVD.Clan> SearchForClan(String searchName);

        /// <summary>
        /// {id} is a path segment bound to the id parameter as a string.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Clans/{id}/Members")]
        List<ModelVD.Gamer> GetClanMembers(String id);

        /// <summary>
        /// This is POST because the platform list travels in the request body, while searchName
        /// still comes from the name query parameter.
        /// </summary>
        [WebInvoke(Method = "POST", UriTemplate = "GamerSearch?name={searchName}")]
        [OperationContract]
        List<ModelVD.Gamer> SearchForGamer(String searchName, IList<TELLAVO.TELLAVOPlatform> platforms);

        [WebInvoke(Method = "POST", UriTemplate = "GamerValidation")]
        [OperationContract]
        List<ModelVD.Gamer> ValidateGamerList(List<ModelVD.Gamer> gamers);

        [WebGet(UriTemplate = "UserSearch?name={searchName}")]
        [OperationContract]
        List<String> SearchForUser(String searchName);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UserValidation")]
        List<String> ValidateUserList(List<String> users);

        /// <summary>
        /// The filter object is the request body, which is why this search uses POST while the clan
        /// and user searches use GET.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "MissionSearch?name={searchName}")]
        List<ModelVD.UGCMission> SearchForMission(String searchName, Dto.MissionSearchFilters filters);

        [WebGet(UriTemplate = "Countries")]
        [OperationContract]
        List<ModelSC.Country> GetCountries();
    } // IDataService
} // LORVIVIO.Statistics.Common.Vertica.ServiceContract
