using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A room of an interior.
    /// </summary>
    public class Room : GameAssetBase<RoomDto>
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public Room()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        #endregion // Properties
    } // Room
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
