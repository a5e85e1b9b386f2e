/*
 * WCF contract for gamer records, each named by a platform plus gamer tag, for listing, lookup,
 * storing and reading sessions.
 */
using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Metadata;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Gamer service.
    /// </summary>
    [ServiceContract]
    public interface IGamerService
    {
        #region Methods
        /// <summary>
        /// Lists the gamers of one platform.
        /// </summary>
        [OperationContract]
        GamerDtos GetAllForPlatform(String platform);

        [OperationContract]
        GamerDto GetByGamerTag(String platform, String gamerTag);

        [OperationContract]
        GamerDto PutGamer(String platform, String gamerTag);

        /// <summary>
        /// Reads the sessions of one gamer between start and end.
        /// </summary>
        [OperationContract]
        GamerSessionsDto GetGamerSessions(String platform, String gamerTag, DateTime start, DateTime end);
        #endregion // Methods
    } // IGamerService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
