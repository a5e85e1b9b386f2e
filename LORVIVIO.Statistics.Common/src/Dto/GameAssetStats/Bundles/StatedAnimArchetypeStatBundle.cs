/*
 * Adds to the archetype stat bundle the identifiers of the archetypes that a stated anim archetype
 * is built from. These are carried as plain strings through data-contract serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    /// <summary>
    /// DTO object that represents a stated anim archetypes stats
    /// </summary>
    [DataContract]
    public class StatedAnimArchetypeStatBundle : ArchetypeStatBundle
    {
        #region Properties

        /// <summary>
        /// No constructor creates this list, so it stays null until a caller assigns it.
        /// </summary>
        [DataMember]
        public List<String> ComponentArchetypeIdentifiers { get; set; }
        #endregion
    } // StatedAnimArchetypeStatBundle
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
