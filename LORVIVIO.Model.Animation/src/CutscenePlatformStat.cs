/*
 * Carries one platform's physical and virtual size for a cutscene, marked for both data-contract
 * and binary serialisation.
 */
using System;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common.Animation;

namespace LORVIVIO.Model.Animation
{
    /// <summary>
    /// A cutscene's resource sizes on one platform.
    /// </summary>
    [DataContract]
    [Serializable()]
    public class CutscenePlatformStat : ICutscenePlatformStat
    {
        #region Properties
        /// <summary>
        /// Only DataMember properties travel through a data contract. DataContractSerializer does
        /// not run the constructor, so deserialised instances get their values from these setters
        /// alone.
        /// </summary>
        [DataMember]
        public LORVIVIO.Platform.Platform Platform { get; set; }

        [DataMember]
        public uint PhysicalSize { get; set; }

        [DataMember]
        public uint VirtualSize { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public CutscenePlatformStat(LORVIVIO.Platform.Platform platform, uint physicalSize, uint virtualSize)
        {
            this.Platform = platform;
            this.PhysicalSize = physicalSize;
            this.VirtualSize = virtualSize;
        }
        #endregion // Constructor(s)
    } // CutscenePlatformStat
}
