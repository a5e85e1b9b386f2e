using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.ExportStats
{
    /// <summary>
    /// The map check step of a map export.
    /// </summary>
    [DataContract]
    public class MapCheckStatDto : DtoBase
    {
        #region Properties
        /// <summary>
        /// Id the server gave the record; null until it is created.
        /// </summary>
        [DataMember]
        public Int64? Id { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime? End { get; set; }

        [DataMember]
        public Boolean Success { get; set; }
        #endregion // Properties
    } // MapCheckStatDto
} // LORVIVIO.Statistics.Common.Dto.ExportStats namespace
