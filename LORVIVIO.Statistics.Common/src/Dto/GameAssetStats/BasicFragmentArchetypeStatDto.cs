using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// The name of a fragment archetype.
    /// </summary>
    [DataContract]
    public class BasicFragmentArchetypeStatDto : BasicArchetypeStatDto
    {
        #region Constructor(s)
        /// <summary>
        /// Serializers create the object with this constructor before they set its members.
        /// </summary>
        public BasicFragmentArchetypeStatDto()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BasicFragmentArchetypeStatDto(String name)
            : base(name)
        {
        }
        #endregion // Constructor(s)
    } // BasicFragmentArchetypeStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
