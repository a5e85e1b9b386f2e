using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Platform;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// Platform stats for a map section; hold info like file sizes etc.
    /// </summary>
    public class MapSectionPlatformStat : IMapSectionPlatformStat
    {
        #region Properties

        /// <summary>
        /// Platform
        /// </summary>
        public Platform.Platform Platform { get; set; }

        /// <summary>
        /// Map of fileType -> memory size
        /// </summary>
        public IDictionary<FileType, IMemoryStat> FileTypeSizes { get; private set; }

        /// <summary>
        /// The sum of stats for all file types
        /// </summary>
        public long TotalPhysicalSize
        {
            get
            {
                // Sums every file type's physical size; an empty map gives 0. With sizes 100 and
                // 250 the total is 350.
                return FileTypeSizes.Select(item => item.Value).Select(item => (long)item.PhysicalSize).Sum();
            }
        }

        /// <summary>
        /// The sum of virtual stats for all file types
        /// </summary>
        public long TotalVirtualSize
        {
            get
            {
                // Same sum over virtual sizes, so it is 0 until a file type is added.
                return FileTypeSizes.Select(item => item.Value).Select(item => (long)item.VirtualSize).Sum();
            }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public MapSectionPlatformStat()
        {
            // Always created here so the totals never see a null map; the setter is private, so
            // callers fill this instance.
            FileTypeSizes = new Dictionary<FileType, IMemoryStat>();
        }

        /// <summary>
        /// Constructor with platform
        /// </summary>
        public MapSectionPlatformStat(Platform.Platform platform)
            : this()
        {
            // Runs after the default constructor, so the map already exists.
            this.Platform = platform;
        }
        #endregion Constructors
    } // MapSectionPlatformStat
} // LORVIVIO.Model.Map3
