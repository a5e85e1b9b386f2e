/*
 * Holds the physical and virtual sizes of one asset as a serializable pair;
 * HistoricalSectionAssetStat keeps one of these for each build of a map section.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.GameAssets
{
    /// <summary>
    /// The physical and virtual memory sizes of an asset.
    /// </summary>
    [DataContract]
    [Serializable]
    public class AssetStat
    {
        #region Properties
        [DataMember]
        public long PhysicalSize { get; set; }

        [DataMember]
        public long VirtualSize { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Leaves both sizes at zero until they are set, for code that fills the properties one by
        /// one.
        /// </summary>
        public AssetStat()
        {
        }

        public AssetStat(long physicalSize, long virtualSize)
        {
            this.PhysicalSize = physicalSize;
            this.VirtualSize = virtualSize;
        }
        #endregion // Constructor(s)
    } // AssetStat
} // LORVIVIO.Statistics.Common.Model.GameAssets namespace
