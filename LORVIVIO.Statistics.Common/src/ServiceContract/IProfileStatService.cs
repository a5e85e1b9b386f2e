using System;
using System.Collections.Generic;
using LORVIVIO.Statistics.Common.Dto.ProfileStats;
using System.ServiceModel;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's ProfileStat service.
    /// </summary>
    [ServiceContract]
    public interface IProfileStatService
    {
        #region Methods
        /// <summary>
        /// Updates the master list of stat definitions.
        /// </summary>
        /// <param name="definitions"></param>
        [OperationContract]
        void UpdateDefinitions(IList<ProfileStatDefinitionDto> definitions);

        /// <summary>
        /// Gets the active stat definitions.
        /// </summary>
        /// <returns>A list of the active definitions.</returns>
        [OperationContract]
        IList<ProfileStatDefinitionDto> GetActiveDefinitions();
        #endregion // Methods
    } // IProfileStatService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
