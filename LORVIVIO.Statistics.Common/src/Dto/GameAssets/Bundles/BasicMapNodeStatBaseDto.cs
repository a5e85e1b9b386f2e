using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{
    /// <summary>
    /// An abstract class that acts as a base class for all basic map node stat DTO's.
    /// </summary>
    [KnownType(typeof(BasicMapSectionStatDto))]
    [KnownType(typeof(BasicMapAreaStatDto))]
    [DataContract]
    public abstract class BasicMapNodeStatBaseDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of this item.
        /// </summary>
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for this item.
        /// </summary>
        [DataMember]
        public UInt32 Identifier { get; set; }

        /// <summary>
        /// Gets or sets the string version of the unique identifier for this item.
        /// </summary>
        [XmlIgnore]
        public String IdentifierString
        {
            // Round-trips Identifier as text. Parse throws on null, empty, negative or non-numeric
            // input, and on values above UInt32.MaxValue. For example "42" sets 42, while "-1"
            // throws OverflowException.
            get { return this.Identifier.ToString(); }
            set { this.Identifier = UInt32.Parse(value); }
        }

        /// <summary>
        /// Gets or sets the unique id for this item.
        /// </summary>
        [XmlIgnore]
        public Int64 Id { get; set; }

        /// <summary>
        /// Gets or sets the id of this items parent.
        /// </summary>
        [XmlIgnore]
        public Nullable<Int64> ParentId { get; set; }

        #endregion
    }
}
