namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// Base class for the stats of a game asset on one platform.
    /// </summary>
    public abstract class GameAssetPlatformStatBase : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Protected default constructor
        /// </summary>
        protected GameAssetPlatformStatBase()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual EnumReference<LORVIVIO.Platform.Platform> Platform
        {
            get;
            set;
        }

        public virtual uint PhysicalSize
        {
            get;
            set;
        }

        public virtual uint VirtualSize
        {
            get;
            set;
        }
        #endregion // Properties
    } // GameAssetPlatformStatBase
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
