using System;
using System.Linq;
using AutoMapper;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.Enums;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Statistics.Common;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Net;

namespace LORVIVIO.Statistics.Server.Services
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MissionService : GameAssetServiceBase<Mission, MissionDto, MissionDtos>, IMissionService
    {
        #region Constructor(s)
        public MissionService(IServer server)
            : base(server)
        {
        }
        #endregion // Constructor(s)

        #region Service Contract Method(s)
        /// <summary>
        /// Adds or updates an asset using the specified dto object.
        /// </summary>
        protected override MissionDto PutAssetCommand(IRepositoryLocator locator, String identifier, MissionDto dto)
        {
            // The identifier in the address must equal the dto's, otherwise the request fails as a
            // bad request before anything is read or written.
            if (identifier != dto.Identifier)
            {
                throw (new WebFaultException<string>("Mission identifier specified in the Uri doesn't match the dto.", HttpStatusCode.BadRequest));
            }

            Mission result = GetAssetByIdentifier<Mission>(
                locator, identifier, false);
            
            // If this is a new mission we need to create a new asset
            // for it.
            if (result == null)
            {
                // No mission has this identifier yet, so a new one is created and the put acts as
                // an insert.
                result = new Mission();
                result.Id = 0;  // Mark dirty so Nhibernate knows it needs to save.
            }

            // Make the game type object
            result.GameType = GetEnumReferenceByValue<GameType>(locator, ((EnumDto<GameType>)dto.GameType).Value);

            // Copies the dto onto the entity after the game type is set, so saving the result
            // stores both.
            result.Update(dto);
            locator.SaveOrUpdate(result);


            // Maps the saved entity back, so the caller gets the stored state and not its own dto
            // echoed.
            return (AutoMapper.Mapper.Map<Mission, MissionDto>(result));
        }
        #endregion // Service Contract Method(s)
    } // MissionService

} // LORVIVIO.Statistics.Server.Services
