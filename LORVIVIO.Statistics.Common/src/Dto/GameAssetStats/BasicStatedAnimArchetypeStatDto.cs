using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// The name of a stated anim archetype.
    /// </summary>
    [DataContract]
    public class BasicStatedAnimArchetypeStatDto : BasicArchetypeStatDto
    {
        #region Constructor(s)
        /// <summary>
        /// Serializers create the object with this constructor before they set its members.
        /// </summary>
        public BasicStatedAnimArchetypeStatDto()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BasicStatedAnimArchetypeStatDto(String name)
            : base(name)
        {
        }
        #endregion // Constructor(s)
    } // BasicStatedAnimArchetypeStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
