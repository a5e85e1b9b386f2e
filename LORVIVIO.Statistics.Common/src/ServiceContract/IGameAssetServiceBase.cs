using System;
using System.ServiceModel;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Operations every game asset service offers over its assets: list, fetch, store and delete.
    /// </summary>
    /// <typeparam name="TDto">The DTO of one asset.</typeparam>
    /// <typeparam name="TDtos">The DTO collection of many assets.</typeparam>
    [ServiceContract]
    public interface IGameAssetServiceBase<TDto, TDtos>
    {
        #region Methods
        /// <summary>
        /// Retrieves all of the assets held by the statistics database.
        /// </summary>
        [OperationContract]
        TDtos GetAll();

        /// <summary>
        /// Retrieves the asset with the given identifier.
        /// </summary>
        [OperationContract]
        TDto GetByIdentifier(String identifier);

        /// <summary>
        /// Creates or updates all of the given assets.
        /// </summary>
        [OperationContract]
        void PutAssets(TDtos dtos);

        /// <summary>
        /// Creates or updates the asset with the given identifier.
        /// </summary>
        [OperationContract]
        TDto PutAsset(String identifier, TDto dto);

        /// <summary>
        /// Deletes the asset with the given identifier.
        /// </summary>
        [OperationContract]
        void DeleteAsset(String identifier);
        #endregion // Methods
    } // IGameAssetServiceBase<TDto, TDtos>
} // LORVIVIO.Statistics.Common.ServiceContract namespace
