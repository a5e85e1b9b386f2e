/*
 * Handles a put of one game asset. It first checks that the identifier in the Uri matches the dto,
 * then loads the stored entity or creates a new one. It copies the dto onto the entity, stamps the
 * modification time in UTC and saves it through the repository locator. It returns the saved
 * entity mapped back to a dto.
 */
using System;
using System.Net;
using System.ServiceModel.Web;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Services
{
    public abstract partial class GameAssetServiceBase<TEntity, TDto, TDtos>
    {
        #region Methods
        /// <summary>
        /// Adds or updates the asset with the specified identifier from the dto.
        /// </summary>
        protected virtual TDto PutAssetCommand(IRepositoryLocator locator, String identifier, TDto dto)
        {
            if (identifier != dto.Identifier)
            {
                throw new WebFaultException<String>(
                    "Asset identifier specified in the Uri doesn't match the dto.", HttpStatusCode.BadRequest);
            }

            TEntity entity = GetAssetByIdentifier<TEntity>(locator, identifier, false);
            // A null entity means no asset with this identifier was found, so the put creates a
            // new one instead of failing.
            if (entity == null)
            {
                entity = new TEntity();
            }

            entity.Update(dto);
            entity.ModifiedOn = DateTime.UtcNow;
            locator.SaveOrUpdate(entity);
            return AutoMapper.Mapper.Map<TEntity, TDto>(entity);
        }
        #endregion // Methods
    } // GameAssetServiceBase<TEntity, TDto, TDtos>
} // LORVIVIO.Statistics.Server.Services namespace
