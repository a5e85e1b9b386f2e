using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using NHibernate.Criterion;
using AutoMapper;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using System.ServiceModel.Web;
using System.Net;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// A base service contract used for the game asset exchange between client and server.
    /// </summary>
    public abstract partial class GameAssetServiceBase<TEntity, TDto, TDtos> : ServiceBase, IGameAssetServiceBase<TDto, TDtos>
        where TEntity : GameAssetBase<TDto>, new()
        where TDto : GameAssetDtoBase
        where TDtos : class, IDtos<TDto>, new()
    {

        #region Constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="GameAssetServiceBase{TEntity, TDto, TDtos}"/> class.
        /// </summary>
        /// <param name="server">
        /// The server configuration node to create this service from.
        /// </param>
        public GameAssetServiceBase( IServer server )
            : base(server)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the existing assets available from the server that have been exported as a dto
        /// collection.
        /// </summary>
        /// <returns></returns>
        public TDtos GetAll()
        {
            // Every public operation runs its command through ExecuteCommand, which supplies the
            // repository locator; the command bodies never create their own.
            return ExecuteCommand(
                (locator) =>
                {
                    return GetAllCommand(locator);
                }
            );
        }

        /// <summary>
        /// Gets a single asset available from the server referenced by the supplied identifier.
        /// </summary>
        /// <param name="identifier">
        /// The asset identifier that is going to be returned.
        /// </param>
        /// <returns></returns>
        public TDto GetByIdentifier(String identifier)
        {
            return ExecuteCommand(
                (locator) =>
                {
                    return GetByIdentifierCommand(locator, identifier);
                }
            );
        }

        /// <summary>
        /// Puts the supplied assets as a dto collection to the server. Where they're inserted or
        /// updated as they need to be.
        /// </summary>
        /// <param name="dtos"></param>
        public void PutAssets(TDtos dtos)
        {
            ExecuteCommand(
                (locator) =>
                {
                    PutAssetsCommand(locator, dtos);
                }
            );
        }

        /// <summary>
        /// Puts a single asset represented by the supplied dto to the server, inserting it if it
        /// doesn't exist, otherwise updating it with the supplied information.
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="dto"></param>
        public TDto PutAsset(String identifier, TDto dto)
        {
            return ExecuteCommand(
                (locator) =>
                {
                    return PutAssetCommand(locator, identifier, dto);
                }
            );
        }

        /// <summary>
        /// Deletes an existing asset from the server.
        /// </summary>
        /// <param name="identifier"></param>
        public void DeleteAsset(String identifier)
        {
            ExecuteCommand(
                (locator) =>
                {
                    DeleteAssetCommand(locator, identifier);
                }
            );
        }

        /// <summary>
        /// Returns all the assets from the server.
        /// </summary>
        /// <param name="locator"></param>
        /// <returns>
        /// A dto collection of the dto representation of the server assets.
        /// </returns>
        protected virtual TDtos GetAllCommand(IRepositoryLocator locator)
        {
            // The criteria carries no restrictions, so every stored record of TEntity is loaded.
            DetachedCriteria criteria = DetachedCriteria.For<TEntity>();

            TDtos returnvalue = new TDtos();
            // An empty table yields a collection whose Items is an empty list, not null. The
            // mapper needs an IList of TEntity to List of TDto mapping configured for each
            // concrete asset type.
            returnvalue.Items = Mapper.Map<IList<TEntity>, List<TDto>>(
                locator.FindAll<TEntity>(criteria)
            );

            return returnvalue;
        }

        /// <summary>
        /// Gets a single server asset with the supplied identifier.
        /// </summary>
        /// <param name="locator"></param>
        /// <param name="identifier"></param>
        /// <returns></returns>
        private TDto GetByIdentifierCommand(IRepositoryLocator locator, String identifier)
        {
            // Check to make sure that the supplied identifier is valid.
            DetachedCriteria criteria = DetachedCriteria.For<TEntity>();
            // Matches on the mapped "Identifier" property by name, so the entity mapping must
            // expose a property with exactly that name or the query fails at run time.
            criteria.Add(Restrictions.Eq("Identifier", identifier));

            // Only the first match is used; if several records share an identifier, the rest are
            // ignored.
            TEntity entity = locator.FindFirst<TEntity>(criteria);
            if (entity == null)
            {
                // A missing identifier is reported to the client as HTTP 400 Bad Request rather
                // than 404, with the message string as the fault body.
                throw new WebFaultException<String>(
                    "Asset identifier doesn't exist in the database.",
                    HttpStatusCode.BadRequest
                );
            }

            return Mapper.Map<TEntity, TDto>(entity);
        }

        /// <summary>
        /// Puts all the assets in the supplied dto collection to the server, inserting or updating
        /// as they need to be.
        /// </summary>
        /// <param name="locator"></param>
        /// <param name="dtos"></param>
        private void PutAssetsCommand(IRepositoryLocator locator, TDtos dtos)
        {
            // Each item is stored in turn through the single-asset path, so an item is keyed by
            // its own Identifier and no separate identifier argument is checked against it. An
            // empty Items list stores nothing.
            foreach (TDto dto in dtos.Items)
            {
                // The result of each single put is discarded; the caller of PutAssets receives
                // nothing back about the stored items.
                PutAssetCommand(locator, dto.Identifier, dto);
            }
        }

        /// <summary>
        /// Deletes an asset with the supplied identifier from the server database.
        /// </summary>
        /// <param name="locator"></param>
        /// <param name="identifier"></param>
        private void DeleteAssetCommand(IRepositoryLocator locator, String identifier)
        {
            // The third argument is passed as true to the shared lookup before the delete, so the
            // entity handed to Delete comes from that lookup rather than from the local criteria
            // query used for reads.
            TEntity entity = GetAssetByIdentifier<TEntity>(locator, identifier, true);
            locator.Delete(entity);
        }

        #endregion
    }
} // LORVIVIO.Statistics.Server.Services namespace
