using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.Telemetry;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's DrawList service.
    /// </summary>
    [ServiceContract]
    public interface IDrawListService
    {
        #region Methods
        /// <summary>
        /// Retrieves all draw lists.
        /// </summary>
        /// <returns>
        /// A collection of all draw lists.
        /// </returns>
        [OperationContract]
        DrawListDtos GetAll();

        /// <summary>
        /// Retrieves a single draw list specified by its hash.
        /// </summary>
        /// <param name="hash">
        /// The hash of the draw list to retrieve.
        /// </param>
        /// <returns>
        /// A dto object containing the requested draw list.
        /// </returns>
        [OperationContract]
        DrawListDto GetByHash(string hash);

        /// <summary>
        /// Updates the data for a single draw list.
        /// </summary>
        /// <param name="hash">
        /// The hash that identifies the draw list to be updated.
        /// </param>
        /// <param name="dto">
        /// The dto object containing the data that is to be used to update the entity.
        /// </param>
        /// <returns>
        /// The updated draw list object.
        /// </returns>
        [OperationContract]
        DrawListDto PutAsset(string hash, DrawListDto dto);
        #endregion // Methods
    } // IDrawListService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
