using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Enums
{
    /// <summary>
    /// GameType value with its display name.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GameTypeDto : EnumDto<GameType>
    {
        #region Constructor(s)
        /// <summary>
        /// Serializers create the object with this constructor before they set its members.
        /// </summary>
        public GameTypeDto()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public GameTypeDto(GameType gameType, String name)
            : base(gameType, name)
        {
        }
        #endregion // Constructor(s)
    } // GameTypeDto
} // LORVIVIO.Statistics.Common.Dto.Enums namespace
