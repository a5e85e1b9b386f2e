/*
 * Wraps a list of spawn point stat DTOs so that the whole collection can travel as one object
 * through data contract and binary serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    [DataContract, Serializable]
    public class SpawnPointStatDtos : IDtos<SpawnPointStatDto>
    {
        #region Properties
        [DataMember]
        public List<SpawnPointStatDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public SpawnPointStatDtos()
        {
            // A new instance starts with an empty list, so callers can add items straight away
            // without a null check.
            this.Items = new List<SpawnPointStatDto>();
        }
        #endregion // Constructor(s)
    } // SpawnPointStatDtos
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
