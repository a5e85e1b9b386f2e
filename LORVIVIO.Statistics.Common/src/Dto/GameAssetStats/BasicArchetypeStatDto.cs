using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// The name of an archetype; the derived classes tell its kind.
    /// </summary>
    [DataContract]
    [KnownType(typeof(BasicDrawableArchetypeStatDto))]
    [KnownType(typeof(BasicFragmentArchetypeStatDto))]
    [KnownType(typeof(BasicInteriorArchetypeStatDto))]
    [KnownType(typeof(BasicStatedAnimArchetypeStatDto))]
    public abstract class BasicArchetypeStatDto : DtoBase
    {
        #region Properties
        [DataMember]
        public String Name { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Serializers create the object with this constructor before they set its members.
        /// </summary>
        protected BasicArchetypeStatDto()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        protected BasicArchetypeStatDto(String name)
        {
            this.Name = name;
        }
        #endregion // Constructor(s)
    } // BasicArchetypeStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
