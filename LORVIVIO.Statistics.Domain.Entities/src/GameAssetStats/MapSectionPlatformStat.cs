namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// Stats of a map section on one platform.
    /// </summary>
    public class MapSectionPlatformStat : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public MapSectionPlatformStat()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The map section stat the platform stat belongs to.
        /// </summary>
        public virtual MapSectionStat MapSectionStat
        {
            get;
            set;
        }

        public virtual EnumReference<LORVIVIO.Platform.Platform> Platform
        {
            get;
            set;
        }

        public virtual EnumReference<LORVIVIO.Platform.FileType> FileType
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
    } // MapSectionPlatformStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
