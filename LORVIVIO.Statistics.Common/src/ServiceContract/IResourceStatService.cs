using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Model.Statistics.Platform;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's ResourceStat service.
    /// </summary>
    [ServiceContract]
    public interface IResourceStatService
    {
        #region Methods
        /// <summary>
        /// Create an array of resource stats.
        /// </summary>
        [OperationContract]
        void CreateResourceStats(List<ResourceStat> stats);
        #endregion // Methods
    } // IResourceStatService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
