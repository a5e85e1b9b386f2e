using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// The name of an entity and of its archetype.
    /// </summary>
    [DataContract]
    public class BasicEntityStatDto : DtoBase
    {
        #region Properties
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Null when the archetype is not asked for.
        /// </summary>
        [DataMember]
        public String ArchetypeName { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Serializers create the object with this constructor before they set its members.
        /// </summary>
        public BasicEntityStatDto()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BasicEntityStatDto(String name, String archetypeName)
        {
            this.Name = name;
            this.ArchetypeName = archetypeName;
        }
        #endregion // Constructor(s)
    } // BasicEntityStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
