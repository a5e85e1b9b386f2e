using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO base class for the stats of an archetype.
    /// </summary>
    [DataContract]
    [KnownType(typeof(DrawableArchetypeStatDto))]
    [KnownType(typeof(FragmentArchetypeStatDto))]
    [KnownType(typeof(InteriorArchetypeStatDto))]
    [KnownType(typeof(StatedAnimArchetypeStatDto))]
    public abstract class ArchetypeStatDto : EntityDtoBase
    {
        #region Properties
        /// <summary>
        /// Identifier of the archetype the stats are for.
        /// </summary>
        [DataMember]
        public String IdentifierString { get; set; }

        /// <summary>
        /// The identifier as a number (its text form is IdentifierString).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public uint Identifier
        {
            get { return uint.Parse(this.IdentifierString); }
            set { this.IdentifierString = value.ToString(); }
        }
        #endregion // Properties
    } // ArchetypeStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
