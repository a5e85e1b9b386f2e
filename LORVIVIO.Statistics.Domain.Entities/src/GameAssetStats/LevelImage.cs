/*
 * Stores one background image for a level as raw bytes alongside a long identifier; LevelStat
 * refers to it through BackgroundImage. ImageData is an array held by reference, so changing its
 * contents after assignment also changes the stored image.
 */
namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    #region Namespace Imports
    #endregion // Namespace Imports

    /// <summary>
    /// 
    /// </summary>
    public class LevelImage : DomainEntityBase
    {
        #region Constructor
        /// <summary>
        /// 
        /// </summary>
        public LevelImage()
            : base()
        {
        }
        #endregion // Constructor

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public virtual long BugstarId
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual byte[] ImageData
        {
            get;
            set;
        }
        #endregion // Properties
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats
