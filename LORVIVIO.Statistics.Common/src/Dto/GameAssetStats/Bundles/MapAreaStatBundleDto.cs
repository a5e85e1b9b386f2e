using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    /// <summary>
    /// Bundle of the stats of a map area that a client sends to the server.
    /// </summary>
    [DataContract]
    public class MapAreaStatBundleDto : DtoBase
    {
        #region Properties
        /// <summary>
        /// Path of the area's exported data.
        /// </summary>
        [DataMember]
        public String ExportDataPath { get; set; }

        /// <summary>
        /// Path of the area's processed data.
        /// </summary>
        [DataMember]
        public String ProcessedDataPath { get; set; }
        #endregion // Properties
    } // MapAreaStatBundleDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
