/*
 * Client for the gamer service, where a gamer is addressed by platform plus gamer tag. Each method
 * captures its arguments in a lambda that makes the matching Channel call, and returns the DTO
 * that ExecuteCommand yields.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Metadata;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    
    public class GamerClient : ClientBaseEx<IGamerService>, IGamerService
    {
        #region Constructor(s)
        public GamerClient()
            : base()
        {
        }

        public GamerClient(Boolean displayMessageBox)
            : base(displayMessageBox)
        {
        }
        #endregion // Constructor(s)

        #region IGamerService Implementation
        public GamerDtos GetAllForPlatform(String platform)
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetAllForPlatform(platform);
            });
        }

        public GamerDto GetByGamerTag(String platform, String gamerTag)
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetByGamerTag(platform, gamerTag);
            });
        }

        /// <summary>
        /// Neither platform nor gamer tag is checked on this side; an empty or repeated tag goes to
        /// Channel exactly as passed.
        /// </summary>
        public GamerDto PutGamer(String platform, String gamerTag)
        {
            return ExecuteCommand(() =>
            {
                return Channel.PutGamer(platform, gamerTag);
            });
        }

        /// <summary>
        /// start and end are forwarded as given; this method neither orders nor validates the
        /// range, so an end before start still reaches Channel.
        /// </summary>
        public GamerSessionsDto GetGamerSessions(String platform, String gamerTag, DateTime start, DateTime end)
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetGamerSessions(platform, gamerTag, start, end);
            });
        }
        #endregion // IGamerService Implementation
    } // GamerClient
}
