using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// The name of a drawable archetype.
    /// </summary>
    [DataContract]
    public class BasicDrawableArchetypeStatDto : BasicArchetypeStatDto
    {
        #region Constructor(s)
        /// <summary>
        /// Serializers create the object with this constructor before they set its members.
        /// </summary>
        public BasicDrawableArchetypeStatDto()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BasicDrawableArchetypeStatDto(String name)
            : base(name)
        {
        }
        #endregion // Constructor(s)
    } // BasicDrawableArchetypeStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
