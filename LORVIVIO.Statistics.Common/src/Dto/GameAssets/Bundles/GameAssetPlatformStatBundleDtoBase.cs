/*
 * Base class for per-platform stat bundles: a platform with its physical and virtual memory sizes.
 */
using System;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Dto.Enums;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{
    /// <summary>
    /// DTO base class for a GameAssetPlatformStatBundle
    /// </summary>
    [DataContract]
    public abstract class GameAssetPlatformStatBundleDtoBase : DtoBase
    {
        #region Constructor(s)
        protected GameAssetPlatformStatBundleDtoBase()
            : base()
        {
        }
        #endregion

        #region Properties

        [DataMember]
        public PlatformDto Platform { get; set; }

        /// <summary>
        /// The size is an unsigned 32-bit value, so it cannot be negative and tops out at
        /// 4,294,967,295 bytes.
        /// </summary>
        [DataMember]
        public UInt32 PhysicalSize { get; set; }

        [DataMember]
        public UInt32 VirtualSize { get; set; }
        #endregion
    } // GameAssetPlatformStatBundleDtoBase
} // LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
