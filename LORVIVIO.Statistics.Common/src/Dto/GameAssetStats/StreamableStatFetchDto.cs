/*
 * Carries a fetch request that pairs numeric asset identifiers with the streamable stats wanted
 * for them. The constructor is private, so outside code can only build a request by passing both
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    [DataContract]
    public class StreamableStatFetchDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// These are unsigned numbers, unlike the string Identifier on game asset DTOs.
        /// </summary>
        [DataMember]
        public List<UInt32> AssetIdentifiers
        {
            get;
            set;
        }

        [DataMember]
        public List<StreamableStat> RequestedStats
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        private StreamableStatFetchDto()
            : base()
        {
        }

        /// <summary>
        /// Constructor which sets up the basic properties
        /// </summary>
        public StreamableStatFetchDto(List<UInt32> identifiers, List<StreamableStat> stats)
            : base()
        {
            // Both lists are kept by reference, so later changes the caller makes to them show up
            // in the request. Null arguments are stored as null.
            this.AssetIdentifiers = identifiers;
            this.RequestedStats = stats;
        }
        #endregion // Constructor(s)
    } // StreamableStatFetchDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
