using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// The name of a interior archetype.
    /// </summary>
    [DataContract]
    public class BasicInteriorArchetypeStatDto : BasicArchetypeStatDto
    {
        #region Constructor(s)
        /// <summary>
        /// Serializers create the object with this constructor before they set its members.
        /// </summary>
        public BasicInteriorArchetypeStatDto()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BasicInteriorArchetypeStatDto(String name)
            : base(name)
        {
        }
        #endregion // Constructor(s)
    } // BasicInteriorArchetypeStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
