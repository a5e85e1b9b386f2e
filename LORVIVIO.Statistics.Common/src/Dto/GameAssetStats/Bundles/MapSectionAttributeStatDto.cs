using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    /// <summary>
    /// An attribute of a map section's container, with its value as text and the name of the
    /// value's type so that the receiver can tell how to read the text.
    /// </summary>
    [DataContract]
    public class MapSectionAttributeStatDto : DtoBase
    {
        #region Properties
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Name of the value's runtime type (e.g. "Boolean").
        /// </summary>
        [DataMember]
        public String Type { get; set; }

        [DataMember]
        public String Value { get; set; }
        #endregion // Properties
    } // MapSectionAttributeStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
